/*
 * Holds one NPC quest's data and state flags, and drives its UI. The GameOpen and GameComplete
 * properties look games up by id through Player.Instance on every access. ShowPopup combines the
 * flags with GameOpen to decide whether the quest should be offered. ShowQuest and ShowBay create
 * popup prefabs and hand them out through the ShowPopup event. GetPrize and CloseDialog finish the
 * quest and save it through SrvConnect. CloseDialog destroys the object that ShowDialog created,
 * so ShowDialog must run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class Quest
{
    #region Поля и св-ва
    public int Id;
    public string Name;
    public string Content;
    public string TaskContent;
    public int Cost;
    public bool IsBay;
    public int GameOpen_Id;
    public int GameComplete_Id;
    public NPC Npc;    
    public QuestPrize Prize;
    public bool Complete = false;
    public bool IsActive = false;
    /// <summary>
    /// CloseQuest and CloseDialog set this to true.
    /// </summary>
    public bool Next = false;
    public bool IsDialog = false;
    public bool IsTraining = false;

    /// <summary>
    /// Resolved anew on each read, so Player.Instance must already be set up.
    /// </summary>
    public Game GameOpen
    {
        get { return Player.Instance.GetGameFromId(GameOpen_Id); }
    }
    public Game GameComplete
    {
        get { return Player.Instance.GetGameFromId(GameComplete_Id); }
    }
    /// <summary>
    /// The checks run in order, and Complete wins over everything. Dialog quests follow only
    /// GameOpen.Enable and ignore IsActive. Example: an unfinished non-dialog quest with IsActive
    /// false and an enabled open game returns true.
    /// </summary>
    public bool ShowPopup
    {
        get
        {
            if (Complete) return false;
            if (IsDialog)
            {
                if (GameOpen_Id == 999) return false;//нужно для плана перед боем с горгулом
                return GameOpen.Enable;
            }
            if (IsActive) return true;
            if (GameOpen.Enable) return true;
            return false;
        }
    }

    #endregion

    #region Конструкторы

    


    /// <summary>
    /// Describes the reward that Player.AddPrize grants in GetPrize.
    /// </summary>
    public class QuestPrize
    {
        public int Id;
        public int Experience;
        public int Amount;
        public Player.InventoryType Type;

        public QuestPrize() { }

        public QuestPrize(int Experience, int Amount, Player.InventoryType Type)
        {

            this.Experience = Experience;
            this.Amount = Amount;
            this.Type = Type;
        }
        public QuestPrize(int Experience, int Amount, string Type, int Id)
        {
            this.Experience = Experience;
            this.Amount = Amount;
            this.Type = GetInvtype(Type);
            this.Id = Id;
        }
        /// <summary>
        /// The match is case-sensitive, so "coin" or any unlisted name gives InventoryType.None.
        /// </summary>
        private Player.InventoryType GetInvtype(string type)
        {
            switch (type)
            {
                case "Coin": return Player.InventoryType.Coin;
                case "Bow": return Player.InventoryType.Bow;
                case "Hand": return Player.InventoryType.Hand;
                case "Club": return Player.InventoryType.Club;
                case "Stick": return Player.InventoryType.Stick;
                case "Bomb": return Player.InventoryType.Bomb;
                case "Dragon": return Player.InventoryType.Dragon;
                case "Glowworm": return Player.InventoryType.Glowworm;
                default: return Player.InventoryType.None;
            }
        }

    }
    #endregion

    #region Методы
    public void ShowQuest(bool inCoroutine)
    {
        GameObject g = GameObject.Instantiate(StartGame.QuestPrefab);
        g.GetComponent<QuestPrefab>().Quest = this;
        g.GetComponent<QuestPrefab>().InCoroutine = inCoroutine;
        // The prefab treats the quest as finished if it was bought or its completion game is done.
        g.GetComponent<QuestPrefab>().Complete = IsBay || GameComplete.Done;
        g.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 600);
        // Hides the skip button only for the Maid's second quest while it is unfinished. This
        // assumes the Maid's QuestsArray has at least two entries.
        if (Npc.NpcType == Player.NPCType.Maid && Npc.QuestsArray[1] == this && !Complete) g.GetComponent<QuestPrefab>().ShowBtnSkip = false;
        Messenger<Popup>.Broadcast(Const.EventType.ShowPopup.ToString(), g.GetComponent<Popup>());
    }
    public void CloseQuest()
    {
        Next = true;
    }
    /// <summary>
    /// Grants the prize, then sets the flags, then saves. The icon refresh is broadcast last so
    /// that listeners see the completed state.
    /// </summary>
    public void GetPrize()
    {
        Player.Instance.AddPrize(Prize);
        Complete = true;
        IsActive = false;
        CloseQuest();
        Player.Instance.SrvConnect.SaveQuest(this);
        Messenger.Broadcast(Const.EventType.UpdateQuestIcons.ToString());
    }
    public void ShowBay()
    {
        GameObject g = GameObject.Instantiate<GameObject>(StartGame.QuestBayPrefab);
        g.GetComponent<QuestBayPrefab>().Quest = this;
        g.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 600);
        Messenger<Popup>.Broadcast(Const.EventType.ShowPopup.ToString(), g.GetComponent<Popup>());
    }
    /// <summary>
    /// Set by ShowDialog and destroyed by CloseDialog.
    /// </summary>
    GameObject DialogObject;
    public void ShowDialog()
    {
        DialogObject = GameObject.Instantiate(StartGame.DialogPrefab);
        DialogObject.transform.SetParent(StartGame.CanvasDialog.transform);
        DialogObject.GetComponent<DialogPrefab>().quest = this;
        DialogObject.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
        DialogObject.GetComponent<DialogPrefab>().Show();
    }
    /// <summary>
    /// Marks the quest complete without granting a prize. It then tells the NPC's prefab to close
    /// the dialog, saves, and removes the dialog object.
    /// </summary>
    public void CloseDialog()
    {
        Complete = true;
        Next = true;
        var npc = StartGame.GetNPCPref(Npc.NpcType);
        npc.ShowCloseDialog();
        Player.Instance.SrvConnect.SaveQuest(this);
        GameObject.Destroy(DialogObject);
    }
    #endregion

    public override string ToString()
    {
        // The placeholders are out of order: {3} is GameComplete_Id and {2} is IsDialog. This
        // gives, for example, "Maid-Name game:5 IsDialog:False".
        return string.Format("{0}-{1} game:{3} IsDialog:{2}", Npc.NpcType.ToString(), Name, IsDialog, GameComplete_Id);
    }
}
