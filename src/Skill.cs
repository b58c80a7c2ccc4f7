using UnityEngine;
using UnityEngine.EventSystems;


///<summary>
/// Класс для выбора и использования оружие игроком
/// </summary>
public class Skill : MonoBehaviour, IPointerClickHandler {
    /// <summary>
    /// Префаб с классом
    /// </summary>
    private InventoryMenuPrefab  InvMenuPref;
    /// <summary>
    /// Оружие игрока
    /// </summary>
    private Player.InventoryMenu InvMenu;

    private void Start()
    {
        InvMenuPref = gameObject.GetComponent<InventoryMenuPrefab>();
        // Cached at Start; OnPointerClick reads it again if it was still null then.
        InvMenu = InvMenuPref.InventoryMenu;
    }

    /// <summary>
    /// Метод устанавливает оружие игрока
    /// </summary>
    private void Update()
    {
        // Hides this slot's border whenever no weapon is picked, including after another slot
        // cleared the pick.
        if (!StartMatch.IsClickMenuSkill)
        {
            InvMenuPref.Img_Border.SetActive(false);            
        }
    }

    /// <summary>
    /// Метод обрабатывает нажатие кнопки выбора оружия
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        // A second click on any slot drops the current pick, even if it came from another slot.
        if (StartMatch.InvObjct != null) //Если существует игровой объект оружия
        {
            StartMatch.IsClickMenuSkill = false; //Оружие не выбрано
            
            // A picked dragon has its own spawned animation object, which must be destroyed with
            // the pick.
            if (StartMatch.InvObjct.Type == Player.InventoryType.Dragon)
            {
                Destroy(StartMatch.Dragon_anim.gameObject);
            }
            StartMatch.InvObjct = null; //Объект обнуляем
            InvMenuPref.Img_Border.SetActive(false); //Границу выбора объекта отключаем
        }
        else
        {
            if (InvMenu == null) InvMenu = InvMenuPref.InventoryMenu;
            // The border shows only when the slot holds an item, but the pick flag below is set
            // either way.
            if (InvMenuPref.InventoryMenu != null && InvMenuPref.InventoryMenu.GetInventory() != null)
                InvMenuPref.Img_Border.SetActive(true);
            // May store null for an empty or unassigned slot, so the next click takes the pick branch again.
            StartMatch.InvObjct = InvMenu != null ? InvMenu.GetInventory() : null; //Иначе объект задаем
            StartMatch.IsClickMenuSkill = true; //И оружие выбрано
            if (StartMatch.InvObjct != null && StartMatch.InvObjct.Type == Player.InventoryType.Dragon)
            {
                // Spawns the dragon animation as soon as it is picked, so it is visible before
                // being used.
                var Dragon = Instantiate(StartMatch.GM.animScript.dragon_anim);
                StartMatch.Dragon_anim = Dragon.GetComponent<Dragon_anim>();
            }
        }
    }

    /// <summary>
    /// Метод узнает какой объект нам доступен и задает нужную точку для пальца
    /// </summary>    
    /// <returns> Вектор точки опоры</returns>
    private Vector2 GetPivot()
    {
        // Touch pivot for each weapon type; an unlisted type falls back to 0, 0.
        switch (InvMenu.GetInventory().Type)
        {
            case Player.InventoryType.Bow:
                return new Vector2(0f, 0.23f);
            case Player.InventoryType.Hand:
                return new Vector2(0.2f, 0.58f);
            case Player.InventoryType.Club:
                return new Vector2(0f, 0.5f);
            case Player.InventoryType.Stick:
                return new Vector2(0.14f, 0.84f);
            case Player.InventoryType.Bomb:
                return new Vector2(-0.2f, 1.2f);
            case Player.InventoryType.Dragon:
                return new Vector2(0f, 0.35f);
            case Player.InventoryType.Glowworm:
                return new Vector2(0.5f, 1f);
        }
        return Vector2.zero;
    }

    //Метод для поиска компонента
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        // Starts with the object itself, then walks up the parents; returns null if none has T.
        if (go == null) return null;

        var comp = go.GetComponent<T>();

        if (comp != null)
            return comp;

        var t = go.transform.parent;
        while (t != null && comp == null)
        {
            comp = t.gameObject.GetComponent<T>();
            t = t.parent;
        }

        return comp;
    }
}
