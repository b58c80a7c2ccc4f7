using UnityEngine;

/// <summary>
/// Класс отвечает за связь квеста и графического отображения
/// </summary>
public class NPC
{
    /// <summary>
    /// Тип нпс
    /// </summary>
    public Player.NPCType NpcType;
    /// <summary>
    /// Местоположение на карте
    /// </summary>
    public float MapXPos;
    /// <summary>
    /// Массив квестов связанных с данным ннпс
    /// </summary>
    public Quest[] QuestsArray;    
    /// <summary>
    /// Спрайт для экрана диалогов
    /// </summary>
    public Sprite SpriteNPC;

    /// <summary>
    /// Конструктор по умолчанию
    /// </summary>
    public NPC() { }
    /// <summary>
    /// Конструктор через базу
    /// </summary>
    /// <param name="type">Тип нпс</param>
    /// <param name="mapXPos">Положение на карте</param>
    public NPC(string type,float mapXPos)
    {
        NpcType = GetNPCType(type);
        MapXPos = mapXPos;
    }
    /// <summary>
    /// Конструктор через код
    /// </summary>
    /// <param name="NpcType">Тип нпс </param>
    /// <param name="MapXPos">Положение на карте</param>
    /// <param name="SpriteNPC">Спрайт для экрана диалогов</param>
    public NPC(Player.NPCType NpcType,float MapXPos,Sprite SpriteNPC)
    {
        this.NpcType = NpcType;
        this.MapXPos = MapXPos;
        this.SpriteNPC = SpriteNPC;             
    }

    /// <summary>
    /// Свойство для проверки разрешена ли игра связанная с данным нпс
    /// </summary>
    public bool IsActive
    {
        get
        {
            // An NPC with no quests is never active.
            if (QuestsArray == null)
                return false;
            for (int i = 0; i < QuestsArray.Length; i++)
            {
                // Active when any quest is done, or its opening game is enabled.
                if ((QuestsArray[i].GameComplete != null && QuestsArray[i].Complete) ||
                    (QuestsArray[i].GameOpen != null && QuestsArray[i].GameOpen.Enable))
                    return true;
            }
            return false;

        }
    }
    
    /// <summary>
    /// Метод возвращает тип нпс
    /// </summary>
    /// <param name="type">Нпс строкой</param>
    /// <returns>Тип нпс</returns>
    private Player.NPCType GetNPCType(string type)
    {
        // Names must match exactly and are case-sensitive; an unknown name gives NPCType.None.
        switch (type)
        {
            case "Gendalf": return Player.NPCType.Gendalf;
            case "Cat": return Player.NPCType.Cat;
            case "Ent": return Player.NPCType.Ent;
            case "Bear": return Player.NPCType.Bear;
            case "Robin": return Player.NPCType.Robin;
            case "Sova": return Player.NPCType.Sova;
            case "Starichok": return Player.NPCType.Starichok;
            case "Man": return Player.NPCType.Man;
            case "Krab": return Player.NPCType.Krab;
            case "KrabKing": return Player.NPCType.KrabKing;
            case "Cubic": return Player.NPCType.Cubic;
            case "Pirat": return Player.NPCType.Pirat;                        
            case "Maid": return Player.NPCType.Maid;
        }
        return Player.NPCType.None;
    }

    /// <summary>
    /// Метод проверяет последний ли квест из списка для данного нпс
    /// </summary>
    /// <param name="qst">Квест</param>
    /// <returns></returns>
    public bool IsLastQuest(Quest qst)
    {
        // Throws on a null or empty QuestsArray.
        return QuestsArray[QuestsArray.Length - 1] == qst;
    }
    /// <summary>
    /// Метод возвращает следующий квест из списка
    /// </summary>
    /// <param name="qst"></param>
    /// <returns></returns>
    public Quest GetNextQuest(Quest qst)
    {
        // Returns null for the last quest and for a quest not in the array.
        for (int i = 0; i < QuestsArray.Length; i++)
        {
            if (i == QuestsArray.Length - 1) return null;
            if(qst == QuestsArray[i])
            {
                return QuestsArray[i + 1];
            }
        }
        return null;
    }

    /// <summary>
    /// Переопределяем ToString для красивого отображения в редакторе
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        return NpcType.ToString();
    }
}
