/*
 * Holds one player's game state as a single shared object: health, coins and other inventory,
 * equipped slots, games and stars, quests, achievements, top lists and friend requests. Setters
 * such as Health, Coins, AmuletGame and InventoryObject.Quantity do more than store. They save
 * through SrvConnect and broadcast Messenger events, and IsFirstLoad holds back inventory saves
 * while loaded data is being applied. Player does not derive from MonoBehaviour, so its countdowns
 * (health restore, potion, fortune, daily action, time in game) run as coroutines on an SCTimer
 * component created from a prefab. CreateOther applies offline health gain and computes the
 * countdowns, and StartCoroutines makes sure the timer host exists before starting every timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using DaldeVan.Localization;

[Serializable]
public class Player
{
    /// <summary>
    /// Protected, so code outside the class and its subclasses reaches the player through Instance,
    /// the one object built by the static field below.
    /// </summary>
    protected Player()
    {
    }
    /// <summary>
    /// Built eagerly when the type initializes. That also runs the instance field initializers,
    /// including the Singleton lookups for SrvConnect and the other managers.
    /// </summary>
    private static readonly Player _instance = new Player();
    /// <summary>
    /// Centre pivot shared by every sprite that LoadNPCIconImage and LoadInventoryImage cut from a
    /// texture.
    /// </summary>
    private static Vector2 pivot = new Vector2(0.5f, 0.5f);
    public static Player Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// InventoryObject.GetType maps stored strings onto these names exactly. A renamed member needs
    /// the matching string case changed too, or items load as None.
    /// </summary>
    public enum InventoryType
    {
        Coin,
        Bow,
        Hand,
        Club,
        Stick,
        Bomb,
        Dragon,
        Glowworm,
        StaminaPotion,
        PowerPotion,
        HonorPotion,
        MidasHandAmulet,
        TimeAmulet,
        MovieAmulet,
        None
    }
    /// <summary>
    /// LoadNPCIconImage has a texture cell for twelve of these; Maid and None get a null sprite.
    /// </summary>
    public enum NPCType
    {
        Gendalf,
        Cat,
        Ent,
        Bear,
        Robin,
        Sova,
        Starichok,
        Man,
        Krab,
        KrabKing,
        Cubic,
        Pirat,
        Maid,
        None
    }
    /// <summary>
    /// SavePlayerRequest stores these as type.ToString(), and PlayerRequest.Request parses them
    /// back by name. The names are therefore part of the saved data.
    /// </summary>
    public enum PlRequest
    {
        SendHealth,
        GiveHealth,
        SendSupport,
        GiveSupport,
        None
    }

    public Const.PlType SocialType;
    public string VKId;
    public string OKId;
    public float VolumeMusic;
    public float VolumeSound;
    public bool Fullscreen;
    /// <summary>
    /// Level table from Experience.CreateExperience. ChangeExperience scans it for the entry whose
    /// Level equals the current Level.
    /// </summary>
    public Experience[] Exp;
    public NPC[] NPCs;

    /// <summary>
    /// Three quest slots kept in step with Quests by index through AddIconQuest and
    /// UpdateQuestIcons. The array starts with null elements, so all three prefabs must be assigned
    /// before either method runs.
    /// </summary>
    public QuestIconPrefab[] QuestIcons = new QuestIconPrefab[3];
    public Quest[] Quests = new Quest[3];
    public bool IsFirstLoadHero = true;
    /// <summary>
    /// While true, InventoryObject.Quantity and InventoryMenu.SetInventory broadcast but skip their
    /// server save. Loaded values are then not written straight back.
    /// </summary>
    public bool IsFirstLoad = true;
    /// <summary>
    /// Looked up by Type or by Id with a linear scan that returns the first match. A Coin entry
    /// must exist for the Coins property to work.
    /// </summary>
    public InventoryObject[] InventoryAll;
    /// <summary>
    /// Slots are addressed by 1-based number through GetInventoryMenu. Code below reads slot 6 as
    /// the potion slot and slot 7 as the amulet slot, so the array needs at least seven entries
    /// when those paths run.
    /// </summary>
    public InventoryMenu[] InventorysMenu;
    public Game[] Games;
    public Game CurrentGame;
    /// <summary>
    /// Stars earned in the game just played. UpdateGameStars and GetGameCoins compare it with
    /// CurrentGame.Stars.
    /// </summary>
    public int CurrentStars;

    public int ExperienceFromGame;
    public int CoinsFromGame;
    /// <summary>
    /// Health value as loaded. CreateOther assigns it through the Health setter before adding
    /// offline regeneration.
    /// </summary>
    public int HealthLoad;

    public DateTime FortuneDate;
    /// <summary>
    /// Seconds left until FortuneDate, set by Update_FortuneTime and counted down by
    /// Change_FortuneTime. It can be negative when the date has passed.
    /// </summary>
    private double _fortuneTime;

    public DateTime PotionDate;
    /// <summary>
    /// Seconds left until PotionDate, set by Update_PotionTime and counted down by
    /// ChangePotionTime. RestoreHealth reads it to decide the tick length.
    /// </summary>
    public double _potionTime;

    public DateTime GameDate;
    /// <summary>
    /// CreateOther takes CurrentServerDate minus GameDate and grants one health per hour of that
    /// gap.
    /// </summary>
    public DateTime CurrentServerDate;

    /// <summary>
    /// Used as the icon of the player's own TopPl entry when NewGlobalRecord creates it.
    /// </summary>
    public Sprite Sprite_100 = new Sprite();
    public Sprite Sprite_50 = new Sprite();
    /// <summary>
    /// One TopPl per player and game score, so the same VkId can appear several times.
    /// GetTopPlayersIds removes those repeats.
    /// </summary>
    public List<TopPl> TopPlayers = new List<TopPl>();
    public List<TopPl> FriendsApp = new List<TopPl>();
    /// <summary>
    /// Builds a new list on each read: FriendsApp without the entry whose VkId equals the player's
    /// own VKId.
    /// </summary>
    public List<TopPl> Friends
    {
        get
        {
            return FriendsApp.FindAll(fa => fa.VkId != VKId);
        }
    }
    public List<PlayerRequest> PlayersRequest = new List<PlayerRequest>();

    public int HealthMaxValue;
    /// <summary>
    /// Countdown of restore ticks to the next health point. RestoreHealth subtracts one per tick,
    /// and at zero it resets to 3600 and adds one health.
    /// </summary>
    public int RestoreHealthValue = 3600;
    /// <summary>
    /// Set by NewGlobalRecord when the player's score moves up among friends for the current game.
    /// Other code leaves it unchanged.
    /// </summary>
    public bool IsNewFriendRecord;

    public string Name
    {
        get
        {
            return _name;
        }
        set
        {
            if (_name == value)
                return;
            _name = value;
        }
    }
    /// <summary>
    /// Clamps to the range 0..HealthMaxValue and keeps the regeneration coroutine in step. Below
    /// the maximum it restarts RestoreHealth; at or above the maximum it clamps and stops it. Each
    /// assignment saves the player and broadcasts the clamped value. With HealthMaxValue 5:
    /// assigning 9 stores 5 and stops regeneration, and assigning -2 stores 0 and starts it. The
    /// restart keeps RestoreHealthValue, so the countdown already under way carries on.
    /// </summary>
    public int Health
    {
        get
        {
            return _health;
        }
        set
        {
            if (value <= 0)
                value = 0;
            if (value < HealthMaxValue)
            {
                Start_RestoreHealth();
            }
            if (value >= HealthMaxValue)
            {
                value = HealthMaxValue;
                Start_RestoreHealth(true);
            }
            _health = value;
            SrvConnect.SavePlayer();
            Messenger<string>.Broadcast(Const.EventType.OnChangeHealth.ToString(), value.ToString());
        }
    }
    /// <summary>
    /// The getter recomputes the level from Games on every read through GetLevel and caches it in
    /// _lvl. The setter also recomputes it and uses the assigned value only in the OnChangeLevel
    /// broadcast. It then plays the level-up clip when one is set, refreshes quest icons and calls
    /// Start_Actions so an action can be picked for the new level.
    /// </summary>
    public int Level
    {
        get
        {
            return _lvl = GetLevel();
        }
        set
        {
            _lvl = GetLevel();
            if(StartGame.acLevelUp != null)
            {
                StartGame.as_Sound.PlayOneShot(StartGame.acLevelUp);
            }
            Messenger<string>.Broadcast(Const.EventType.OnChangeLevel.ToString(), value.ToString());
            Messenger.Broadcast(Const.EventType.UpdateQuestIcons.ToString());

            Start_Actions();
        }
    }
    public int ExperienceScore
    {
        get
        {
            return _exp;
        }
        // Stores the raw value, then refreshes the experience slider and StartGame's display.
        // UpdateScrollExp draws from stars, not from this score.
        set
        {
            _exp = value;
            UpdateScrollExp(StartGame.Sld_ExpLine);
            StartGame.Update_ExpPlayer();
        }
    }
    /// <summary>
    /// Backed by the Coin InventoryObject's Quantity. Assigning goes through that setter first:
    /// negatives become 0, a save runs unless IsFirstLoad, and two quantity events fire. After that
    /// the coin clip plays and OnChangeCoin carries the value as assigned.
    /// </summary>
    public int Coins
    {
        get
        {
            return GetInventoryObject(InventoryType.Coin).Quantity;
        }
        set
        {
            if ((StartGame.acCoin != null) && (StartGame.as_Sound != null))
            {
                StartGame.as_Sound.PlayOneShot(StartGame.acCoin);
            }
            GetInventoryObject(InventoryType.Coin).Quantity = value;
            Messenger<string>.Broadcast(Const.EventType.OnChangeCoin.ToString(), value.ToString());
        }
    }
    /// <summary>
    /// Negative values are ignored. After storing, SaveAmuletGame saves slot 7 unless the count is
    /// 0. Reaching 0 uses up the equipped item: with slot 7 holding an amulet of quantity 2,
    /// setting 0 leaves quantity 1 and empties the slot. An empty slot 7 stops the setter there.
    /// </summary>
    public int AmuletGame
    {
        get { return _amuletGame; }
        set
        {
            if (value < 0)
                return;
            _amuletGame = value;
            SaveAmuletGame();

            if (_amuletGame == 0)
            {
                InventoryMenu menu = GetInventoryMenu(7);
                if (menu.GetInventory() == null)
                    return;
                menu.GetInventory().Quantity -= 1;
                menu.SetInventory(null);
            }
        }
    }

    [Serializable]
    public class InventoryMenuPlayer
    {
        public int InventoryMenuId;
        public int InventoryId;
        public string PotionDate;
        public float Value;
    }

    /// <summary>
    /// Cuts a 290x208 cell from StartGame.Img_NPC_Icon on a three-column grid. Columns start at x
    /// 0, 290 and 580, and rows at y 624, 416, 208 and 0, with Unity rects measured from the
    /// bottom-left, so y 624 is the top row. Cat, for example, is column 1 of the top row. Each
    /// call creates a new Sprite, and types without a case return null.
    /// </summary>
    public static UnityEngine.Sprite LoadNPCIconImage(Player.NPCType NpcType)
    {
        switch (NpcType)
        {
            case NPCType.Gendalf:
                return Sprite.Create(StartGame.Img_NPC_Icon,
                           new Rect(0, 624, 290, 208),
                           pivot);

            case NPCType.Cat:
                return Sprite.Create(StartGame.Img_NPC_Icon,
                           new Rect(290, 624, 290, 208),
                           pivot);
                
            case NPCType.Ent:
                return Sprite.Create(StartGame.Img_NPC_Icon,
                           new Rect(580, 624, 290, 208),
                           pivot);

            case NPCType.Bear:
                return Sprite.Create(StartGame.Img_NPC_Icon,
                           new Rect(0, 416, 290, 208),
                           pivot);

            case NPCType.Robin:
                return Sprite.Create(StartGame.Img_NPC_Icon,
                           new Rect(290, 416, 290, 208),
                           pivot);

            case NPCType.Starichok:
                return Sprite.Create(StartGame.Img_NPC_Icon,
                           new Rect(580, 416, 290, 208),
                           pivot);

            case NPCType.Man:
                return Sprite.Create(StartGame.Img_NPC_Icon,
                           new Rect(0, 208, 290, 208),
                           pivot);

            case NPCType.Sova:
                return Sprite.Create(StartGame.Img_NPC_Icon,
                           new Rect(290, 208, 290, 208),
                           pivot);
                
            case NPCType.Krab:
                return Sprite.Create(StartGame.Img_NPC_Icon,
                           new Rect(580, 208, 290, 208),
                           pivot);

            case NPCType.KrabKing:
                return Sprite.Create(StartGame.Img_NPC_Icon,
                           new Rect(0, 0, 290, 208),
                           pivot);

            case NPCType.Pirat:
                return Sprite.Create(StartGame.Img_NPC_Icon,
                           new Rect(290, 0, 290, 208),
                           pivot);

            case NPCType.Cubic:
                return Sprite.Create(StartGame.Img_NPC_Icon,
                           new Rect(580, 0, 290, 208),
                           pivot);
        }
        return null;
    }


    /// <summary>
    /// An equipment slot that holds at most one InventoryObject reference. Changes go through
    /// SetInventory, so each change is broadcast and, after first load, saved.
    /// </summary>
    public class InventoryMenu
    {
        public int Id;
        private InventoryObject _inventory;
        public int LevelOpen;

        public InventoryMenu() { }

        /// <summary>
        /// SetInventory(null) on a fresh slot hits the equality guard because _inventory is already
        /// null. Building empty slots therefore neither broadcasts nor saves.
        /// </summary>
        public InventoryMenu(int Id, int LevelOpen)
        {
            this.Id = Id;
            SetInventory(null);
            this.LevelOpen = LevelOpen;
        }

        /// <summary>
        /// A non-null Inventory passes the guard. Building such a slot broadcasts
        /// OnChangeInventoryMenu and saves it unless IsFirstLoad.
        /// </summary>
        public InventoryMenu(int Id, InventoryObject Inventory, int LevelOpen)
        {
            this.Id = Id;
            SetInventory(Inventory);
            this.LevelOpen = LevelOpen;
        }

        public InventoryObject GetInventory()
        {
            return _inventory;
        }
        /// <summary>
        /// Compares by reference, so assigning the object already held does nothing. Otherwise it
        /// broadcasts first and then saves, with the save skipped during first load.
        /// </summary>
        public void SetInventory(InventoryObject value)
        {
            if (_inventory == value)
                return;
            _inventory = value;
            Messenger<InventoryMenu>.Broadcast(Const.EventType.OnChangeInventoryMenu.ToString(), this);
            if (!Player.Instance.IsFirstLoad)
                Player.Instance.SrvConnect.SaveInventoryMenu(this);
        }
    }
    [Serializable]
    public class InventoryMenuLoad
    {
        public int Id;
        public int LevelOpen;
    }

    [Serializable]
    public class InventoryObjectPlayer
    {
        public int InventoryId;
        public int Quantity;
    }
    /// <summary>
    /// The default constructor serves deserialization and leaves Type, Sprite and SkillTexture
    /// unset until Init runs. The string constructor derives them at once.
    /// </summary>
    [Serializable]
    public class InventoryObject
    {
        public int Id;
        private int _quantity;
        public Sprite Sprite;
        public Sprite SkillTexture;
        public bool ButtonInteractable = true;

        public string InvType;
        public Player.InventoryType Type;

        public int Price;

        public InventoryObject()
        {
        }

        public InventoryObject(string invType, int Price, int Id)
        {
            this.Id = Id;
            this.InvType = invType;
            this.Type = GetType(invType);
            this.Price = Price;
            this.Sprite = Player.InventoryObject.LoadInventoryImage(this.Type);
            this.SkillTexture = Player.InventoryObject.LoadSkillImage(this.Type);
        }

        /// <summary>
        /// Quantity is assigned through its property, so this constructor can save and always
        /// broadcasts. Id is not set here and stays 0.
        /// </summary>
        public InventoryObject(Player.InventoryType Type, int Quantity, int Price, Sprite Sprite, Sprite SkillTexture)
        {
            this.Type = Type;
            this.Quantity = Quantity;
            this.Price = Price;
            this.Sprite = Sprite;
            this.SkillTexture = SkillTexture;
        }
        /// <summary>
        /// Negatives store 0; for example, 2 minus 3 gives -1, which stores 0. The setter saves
        /// unless IsFirstLoad, then fires both quantity events with this object even when the value
        /// is unchanged.
        /// </summary>
        public int Quantity
        {
            get
            {
                return _quantity;
            }
            set
            {
                if (value < 0)
                    _quantity = 0;
                else
                    _quantity = value;
                if (!Player.Instance.IsFirstLoad)
                    Player.Instance.SrvConnect.SaveInventory(this);
                Messenger<Player.InventoryObject>.Broadcast(Const.EventType.OnChangeInventoryQuantity.ToString(), this);
                Messenger<Player.InventoryObject>.Broadcast(Const.EventType.OnChangeInventoryQuantity_Menu.ToString(), this);
            }
        }
        /// <summary>
        /// Maps the type to a localization key and looks it up. None returns an empty string. Coin
        /// has no case and, like any value outside the enum, falls to default and returns null.
        /// </summary>
        public string Name
        {
            get
            {
                string name = string.Empty;
                switch (Type)
                {
                    case Player.InventoryType.Bow:
                        name = "key_magic_bow";
                        break;
                    case Player.InventoryType.Hand:
                        name = "key_magic_glove";
                        break;
                    case Player.InventoryType.Stick:
                        name = "key_magic_wand";
                        break;
                    case Player.InventoryType.Club:
                        name = "key_cudgel";
                        break;
                    case Player.InventoryType.Bomb:
                        name = "key_bomb";
                        break;
                    case Player.InventoryType.Dragon:
                        name = "key_summon_the_dragon";
                        break;
                    case Player.InventoryType.Glowworm:
                        name = "key_magic fireflies";
                        break;
                    case Player.InventoryType.StaminaPotion:
                        name = "key_potion_of_stamina";
                        break;
                    case Player.InventoryType.PowerPotion:
                        name = "key_potion_of_power";
                        break;
                    case Player.InventoryType.HonorPotion:
                        name = "key_potion_of_valor";
                        break;
                    case Player.InventoryType.MidasHandAmulet:
                        name = "key_hand_of_midas";
                        break;
                    case Player.InventoryType.TimeAmulet:
                        name = "key_amulet_of_time";
                        break;
                    case Player.InventoryType.MovieAmulet:
                        name = "key_amulet_of_motion";
                        break;
                    case Player.InventoryType.None:
                        return string.Empty;
                    default:
                        return null;
                }
                if (!string.IsNullOrEmpty(name))
                    return Singleton<LocalizationManager>.Instance.GetValue(name);
                return string.Empty;
            }
        }

        /// <summary>
        /// Same mapping as Name but with description keys: None gives an empty string, and Coin or
        /// unknown values give null.
        /// </summary>
        public string Description
        {
            get
            {
                string message = string.Empty;
                switch (Type)
                {
                    case Player.InventoryType.Bow:
                        message = "descr_magic_bow";
                        break;
                    case Player.InventoryType.Hand:
                        message = "descr_magic_glove";
                        break;
                    case Player.InventoryType.Stick:
                        message = "descr_magic_wand";
                        break;
                    case Player.InventoryType.Club:
                        message = "descr_cudgel";
                        break;
                    case Player.InventoryType.Bomb:
                        message = "descr_bomb";
                        break;
                    case Player.InventoryType.Dragon:
                        message = "descr_summon_the_dragon";
                        break;
                    case Player.InventoryType.Glowworm:
                        message = "descr_magic_fireflies";
                        break;
                    case Player.InventoryType.StaminaPotion:
                        message = "descr_potion_of_stamina";
                        break;
                    case Player.InventoryType.PowerPotion:
                        message = "descr_potion_of_power";
                        break;
                    case Player.InventoryType.HonorPotion:
                        message = "descr_potion_of_valor";
                        break;
                    case Player.InventoryType.MidasHandAmulet:
                        message = "descr_hand_of_midas";
                        break;
                    case Player.InventoryType.TimeAmulet:
                        message = "descr_amulet_of_time";
                        break;
                    case Player.InventoryType.MovieAmulet:
                        message = "descr_amulet_of_motion";
                        break;
                    case Player.InventoryType.None:
                        return string.Empty;
                    default:
                        return null;
                }
                if (!string.IsNullOrEmpty(message))
                    return Singleton<LocalizationManager>.Instance.GetValue(message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Must run on objects filled through the default constructor before Type or the sprites
        /// are read. It rebuilds all three from InvType.
        /// </summary>
        public void Init()
        {
            this.Type = GetType(this.InvType);
            this.Sprite = Player.InventoryObject.LoadInventoryImage(this.Type);
            this.SkillTexture = Player.InventoryObject.LoadSkillImage(this.Type);
        }
        /// <summary>
        /// A private overload taking a string, not object.GetType. Matching is exact and
        /// case-sensitive, so "coin" or an unknown string yields None.
        /// </summary>
        private Player.InventoryType GetType(string type)
        {
            switch (type)
            {
                case "Coin":
                    return Player.InventoryType.Coin;
                case "Bow":
                    return Player.InventoryType.Bow;
                case "Hand":
                    return Player.InventoryType.Hand;
                case "Club":
                    return Player.InventoryType.Club;
                case "Stick":
                    return Player.InventoryType.Stick;
                case "Bomb":
                    return Player.InventoryType.Bomb;
                case "Dragon":
                    return Player.InventoryType.Dragon;
                case "Glowworm":
                    return Player.InventoryType.Glowworm;
                case "StaminaPotion":
                    return Player.InventoryType.StaminaPotion;
                case "PowerPotion":
                    return Player.InventoryType.PowerPotion;
                case "HonorPotion":
                    return Player.InventoryType.HonorPotion;
                case "MidasHandAmulet":
                    return Player.InventoryType.MidasHandAmulet;
                case "TimeAmulet":
                    return Player.InventoryType.TimeAmulet;
                case "MovieAmulet":
                    return Player.InventoryType.MovieAmulet;
            }
            return Player.InventoryType.None;
        }
        /// <summary>
        /// Loads both atlas textures on every call, whatever the type. Coin comes from a 64-pixel
        /// cell at (0,64) of the coin texture. Other items come from 128-pixel cells whose rows sit
        /// at y 384, 256, 128 and 0. Each call creates a new Sprite, and None returns null.
        /// </summary>
        public static UnityEngine.Sprite LoadInventoryImage(Player.InventoryType invType)
        {
            Texture2D textureCoin = Resources.Load<Texture2D>("Textures/Icons coins");
            Texture2D iconsSkillsPotionsAmulets = Resources.Load<Texture2D>("Textures/Icons skills potions amulets");

            switch (invType)
            {
                case Player.InventoryType.Coin:
                    return Sprite.Create(textureCoin,
                           new Rect(0, 64, 64, 64),
                           pivot);

                case Player.InventoryType.Bow:
                    return Sprite.Create(iconsSkillsPotionsAmulets,
                           new Rect(0, 384, 128, 128),
                           pivot);

                case Player.InventoryType.Hand:
                    return Sprite.Create(iconsSkillsPotionsAmulets,
                           new Rect(128, 384, 128, 128),
                           pivot);

                case Player.InventoryType.Club:
                    return Sprite.Create(iconsSkillsPotionsAmulets,
                           new Rect(256, 384, 128, 128),
                           pivot);

                case Player.InventoryType.Stick:
                    return Sprite.Create(iconsSkillsPotionsAmulets,
                           new Rect(384, 384, 128, 128),
                           pivot);

                case Player.InventoryType.Bomb:
                    return Sprite.Create(iconsSkillsPotionsAmulets,
                           new Rect(0, 256, 128, 128),
                           pivot);

                case Player.InventoryType.Dragon:
                    return Sprite.Create(iconsSkillsPotionsAmulets,
                           new Rect(128, 256, 128, 128),
                           pivot);

                case Player.InventoryType.Glowworm:
                    return Sprite.Create(iconsSkillsPotionsAmulets,
                           new Rect(384, 256, 128, 128),
                           pivot);

                case Player.InventoryType.StaminaPotion:
                    return Sprite.Create(iconsSkillsPotionsAmulets,
                           new Rect(256, 128, 128, 128),
                           pivot);

                case Player.InventoryType.PowerPotion:
                    return Sprite.Create(iconsSkillsPotionsAmulets,
                           new Rect(384, 128, 128, 128),
                           pivot);

                case Player.InventoryType.HonorPotion:
                    return Sprite.Create(iconsSkillsPotionsAmulets,
                           new Rect(384, 0, 128, 128),
                           pivot);

                case Player.InventoryType.MidasHandAmulet:
                    return Sprite.Create(iconsSkillsPotionsAmulets,
                           new Rect(512, 384, 128, 128),
                           pivot);

                case Player.InventoryType.TimeAmulet:
                    return Sprite.Create(iconsSkillsPotionsAmulets,
                           new Rect(128, 128, 128, 128),
                           pivot);

                case Player.InventoryType.MovieAmulet:
                    return Sprite.Create(iconsSkillsPotionsAmulets,
                           new Rect(0, 128, 128, 128),
                           pivot);
            }
            return null;
        }
        /// <summary>
        /// Only the seven skill types have a skill sprite. Coin, potions, amulets and None return
        /// null.
        /// </summary>
        public static Sprite LoadSkillImage(InventoryType invType)
        {
            switch (invType)
            {
                case InventoryType.Bow:
                    return Resources.Load<Sprite>("Textures/Match_Textures/Skills/arrow");
                case InventoryType.Hand:
                    return Resources.Load<Sprite>("Textures/Match_Textures/Skills/hand");
                case InventoryType.Club:
                    return Resources.Load<Sprite>("Textures/Match_Textures/Skills/club");
                case InventoryType.Stick:
                    return Resources.Load<Sprite>("Textures/Match_Textures/Skills/stick");
                case InventoryType.Bomb:
                    return Resources.Load<Sprite>("Textures/Match_Textures/Skills/bomb");
                case InventoryType.Dragon:
                    return Resources.Load<Sprite>("Textures/Match_Textures/Skills/dragon");
                case InventoryType.Glowworm:
                    return Resources.Load<Sprite>("Textures/Match_Textures/Skills/glowworm");
            }
            return null;
        }
    }
    [Serializable]
    public class Experience
    {
        public int Level;
        public int Total;
        public Experience()
        {

        }
        public Experience(int Level, int Total)
        {
            this.Level = Level;
            this.Total = Total;
        }
        /// <summary>
        /// Creates 51 entries for levels 0 to 50. Level 0 needs 0, and every later level i needs
        /// 1000 + 200*i, because total is raised once before level 1 is written. Tracing it: i=0
        /// stores 0 and total becomes 1200, so level 1 = 1200, level 2 = 1400 and level 50 = 11000.
        /// </summary>
        public static Experience[] CreateExperience()
        {
            Experience[] exp = new Experience[51];
            int total = 1000;
            for (int i = 0; i < 51; i++)
            {
                exp[i] = new Experience(i, i == 0 ? 0 : total);
                total += 200;
            }
            return exp;
        }
        /// <summary>
        /// Formats as Level-Total, for example "3-1600".
        /// </summary>
        public override string ToString()
        {
            return Level.ToString() + "-" + Total.ToString();
        }
    }

    /// <summary>
    /// PlayerId is the sender and PlayerRequestId the receiver; SavePlRqstFromMe puts the player's
    /// own VKId first.
    /// </summary>
    [Serializable]
    public class PlayerRequest
    {
        public int Id;
        public bool Done;

        public string PlayerId;
        public string PlayerRequestId;
        public string Type;

        /// <summary>
        /// Both lookups search Friends, which leaves out the player's own entry. The side holding
        /// the player's VKId resolves to null.
        /// </summary>
        public TopPl PlayerFirst
        {
            get
            {
                return Instance.Friends.Find(f => f.VkId == PlayerId);
            }
        }
        public TopPl PlayerSecond
        {
            get
            {
                return Instance.Friends.Find(f => f.VkId == PlayerRequestId);
            }
        }

        /// <summary>
        /// Parses the stored Type string by exact name; anything else is None.
        /// </summary>
        public PlRequest Request
        {
            get
            {
                switch (Type)
                {
                    case "SendHealth":
                        return PlRequest.SendHealth;
                    case "GiveHealth":
                        return PlRequest.GiveHealth;
                    case "SendSupport":
                        return PlRequest.SendSupport;
                    case "GiveSupport":
                        return PlRequest.GiveSupport;
                    default:
                        return PlRequest.None;
                }
            }
        }
    }

    public class TopPl
    {
        public string VkId;

        public string First_Name;
        public string Last_Name;
        public string Level;
        public Sprite Icon;

        public bool Friend;

        public int GameId;
        public int Score;

        /// <summary>
        /// Looked up by GameId on each read through GetGameFromId; null when no game has that Id.
        /// </summary>
        public Game Game
        {
            get
            {
                return Instance.GetGameFromId(GameId);
            }
        }

        public override string ToString()
        {
            // For example "Ann - 4:1200" for GameId 4 and Score 1200.
            return string.Format("{0} - {1}:{2}", First_Name, GameId, Score);
        }
    }
    public class GameTop
    {
        public int Id;
        public int Score;
    }

    public class EDayBon
    {
        public int Id;
        public int Day;
        public int InventoryObjectId;
        public int Quantity;

        /// <summary>
        /// Resolved by InventoryObjectId on each read; null when InventoryAll has no such Id.
        /// </summary>
        public InventoryObject InventoryObject
        {
            get
            {
                return Instance.GetInventoryObject(InventoryObjectId);
            }
        }
    }



    #region Shop
    /// <summary>
    /// A shop entry that can grant two items. Each item and its quantity are stored as an id pair
    /// and resolved against InventoryAll on each read.
    /// </summary>
    [Serializable]
    public class ItemShopping
    {
        public int Id;
        public string Item;
        public string Title;
        public int Cost;
        public int Price;

        public int InventoryObjectId;
        public int Quantity;

        public int InventoryObjectSecondId;
        public int QuantitySecond;

        public bool IsPicked;

        public InventoryObject InventoryObject
        {
            get
            {
                return Instance.GetInventoryObject(InventoryObjectId);
            }
        }
        public InventoryObject InventoryObjectSecond
        {
            get
            {
                return Instance.GetInventoryObject(InventoryObjectSecondId);
            }
        }
    }
    #endregion

    #region Achievements
    /// <summary>
    /// Progress on one achievement. Achievement is matched by reference in GetAchievementPlayer and
    /// by Id elsewhere. Records created locally start with Id 0.
    /// </summary>
    [Serializable]
    public class AchievementPlayer
    {
        public int Id;
        public int Quantity;
        public int AchievementId;
        public Achievement Achievement;
        public bool Done;
    } 
    #endregion

    /// <summary>
    /// Shop entries searched by Item string or by Id through GetItemShopping.
    /// </summary>
    public List<ItemShopping> CoinsBayList = new List<ItemShopping>();

    public float MapXPosition;

    public bool FirstLoad;
    
    /// <summary>
    /// Picked at random by UpdateAction from the actions whose Level is at most the player's level;
    /// null when none qualify.
    /// </summary>
    public ActionGame ActionCrrnt;
    public List<ActionGame> ActionList = new List<ActionGame>();
    public double ServerSeconds;
    /// <summary>
    /// Seconds left on the current action, set by UpdateAction and counted down once per second by
    /// Action_Time.
    /// </summary>
    private double ActionSeconds;

    public int OffsetHours;

    public List<Achievement> AchievementList = new List<Achievement>();
    public List<AchievementPlayer> AchievementPlayerList = new List<AchievementPlayer>();

    /// <summary>
    /// MonoBehaviour from the Prefabs/GO prefab that runs every coroutine. Start_Actions,
    /// Start_RestoreHealth and StartCoroutines create it when missing. Start_PotionTime,
    /// Start_FortuneTime and StartAchievement_TimeInGame do not, so one of the others must run
    /// first.
    /// </summary>
    private SCTimer SCTimer;
    /// <summary>
    /// Handles kept so each Start method stops the previous run before starting a new one, leaving
    /// at most one of each timer active.
    /// </summary>
    private Coroutine _crtnAction, _crtnTimeInGame, _crtnPotion, _crtnFortune, _crtnHealth;
    public SrvConnect SrvConnect = Singleton<SrvConnect>.Instance;
    public LocalizationManager LocalMan = Singleton<LocalizationManager>.Instance;
    public LoadUIManager LoadUIManager = Singleton<LoadUIManager>.Instance;
    public VKManager VKManager = Singleton<VKManager>.Instance;

    #region OKSDK
    public OKAPI OKManager;
    #endregion


    #region Action
    /// <summary>
    /// Ensures the timer host, picks an action, then broadcasts ChangeActionTime. When no action
    /// qualifies it returns before the stop-and-restart step, so a countdown already running is
    /// left as it is.
    /// </summary>
    private void Start_Actions()
    {
        if (SCTimer == null)
        {
            GameObject go = UnityEngine.MonoBehaviour.Instantiate(Resources.Load<GameObject>("Prefabs/GO"));
            SCTimer = go.GetComponent<SCTimer>();
        }
        UpdateAction();
        Messenger.Broadcast(Const.EventType.ChangeActionTime.ToString());
        if (ActionCrrnt == null)
            return;
        if (_crtnAction != null) SCTimer.StopCoroutine(_crtnAction);
        _crtnAction = SCTimer.StartCoroutine(Action_Time());
    }
    private void UpdateAction()
    {
        // DateTime.Now.Date plus one day minus one second always has a time of day of 23:59:59,
        // which is 86399 seconds. With ServerSeconds 3600 the countdown becomes 82799, shown as
        // "22:59". Random.Range over ints excludes its maximum, so the index runs from 0 to
        // Length-1.
        ActionSeconds = DateTime.Now.Date.AddDays(1).AddSeconds(-1).TimeOfDay.TotalSeconds - ServerSeconds;
        ActionGame[] acts = ActionList.Where(wh => wh.Level <= Level).ToArray();
        ActionCrrnt = acts.Length > 0 ? acts[UnityEngine.Random.Range(0, acts.Length)] : null;
    }
    /// <summary>
    /// Ticks once per second. When the count equals exactly zero, a new action is chosen and the
    /// count resets from the same ServerSeconds; the decrement still runs in that same tick.
    /// </summary>
    private IEnumerator Action_Time()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);
            if (ActionSeconds == 0)
                UpdateAction();
            ActionSeconds--;
        }
    }
    TimeSpan _tsAction;
    StringBuilder _sbAction;
    /// <summary>
    /// Formats the action countdown as zero-padded HH:MM, adding :SS when asked. TimeSpan.Hours
    /// drops whole days. For example, 82799 seconds gives "22:59", or "22:59:59" with seconds.
    /// </summary>
    public string GetActionTime(bool seconds = false)
    {
        _tsAction = TimeSpan.FromSeconds(ActionSeconds);
        _sbAction = new StringBuilder(10);
        _sbAction.Append(_tsAction.Hours > 9 ? _tsAction.Hours.ToString() : "0" + _tsAction.Hours.ToString());
        _sbAction.Append(":");
        _sbAction.Append(_tsAction.Minutes > 9 ? _tsAction.Minutes.ToString() : "0" + _tsAction.Minutes.ToString());
        if (seconds)
        {
            _sbAction.Append(":");
            _sbAction.Append(_tsAction.Seconds > 9 ? _tsAction.Seconds.ToString() : "0" + _tsAction.Seconds.ToString());
        }
        return _sbAction.ToString();
    }
    #endregion

    #region Achievement
    public AchievementPlayer GetAchievementPlayer(Achievement achv)
    {
        // Matches by reference to the same Achievement object; null when the player has no record
        // for it.
        return AchievementPlayerList.FirstOrDefault(fd => fd.Achievement == achv);
    }
    /// <summary>
    /// Walks AchievementList in order and skips achievements whose player record is done. For each
    /// Type it keeps the first one left. With states 1 (done), 2 and 3 of one type listed in order,
    /// only state 2 is returned. Every AchievementPlayer needs a non-null Achievement for the Id
    /// lookup.
    /// </summary>
    public List<Achievement> GetActualAchievementList()
    {
        List<Achievement> achvs = new List<Achievement>();
        foreach (Achievement achv in AchievementList)
        {
            AchievementPlayer achvPl = AchievementPlayerList.Find(f => f.Achievement.Id == achv.Id);
            if (achvPl != null && achvPl.Done)
                continue;
            if (!achvs.Any(an => an.Type == achv.Type))
                achvs.Add(achv);
        }
        return achvs;
    }

    public Achievement PlayerAchievement_AddPrice(Achievement achv)
    {
        // The Price goes into the reward's own item; a Coin reward goes through Coins.
        for (int i = 0; i < InventoryAll.Length; i++)
        {
            if (InventoryAll[i].Type == InventoryType.Coin && achv.InventoryObject.Type == InventoryType.Coin)
            {
                Coins += achv.Price;
                break;
            }
            else if (InventoryAll[i].Type == achv.InventoryObject.Type)
            {
                InventoryAll[i].Quantity += achv.Price;
                break;
            }
        }
        // From here the achievement must already have a player record; a missing one makes the
        // Done assignment throw.
        Messenger.Broadcast(Const.EventType.FlashBtnChest.ToString());

        AchievementPlayer achvPl = GetAchievementPlayer(achv);
        achvPl.Done = true;
        SrvConnect.SaveAchievementPlayer(achvPl);
        SrvConnect.SavePlayer();

        // For a non-final state the finished record is Done, so the call below appends a fresh
        // record for the next state. For the final state it hands back the same record, and that
        // is returned.
        AchievementPlayer achvPlNext = PlAchv_GetActualOrNext(achv.AchievementType);
        if (achvPl == achvPlNext)
            return achvPl.Achievement;
        // Carries surplus progress forward. Finishing a target of 10 with 12 starts the next state
        // at 2.
        achvPlNext.Quantity = achvPl.Quantity - achv.Quantity;

        SrvConnect.SaveAchievementPlayer(achvPlNext);
        return achvPlNext.Achievement;
    }
    /// <summary>
    /// Uses the type's last record in list order. It relies on this method appending records state
    /// by state. With no record it appends state 1. If the last record is below the highest state
    /// and done, it appends the next state with quantity 0. Otherwise the last record is returned.
    /// New records have Id 0 and are not saved here; callers save them.
    /// </summary>
    public AchievementPlayer PlAchv_GetActualOrNext(AchievementType type)
    {
        AchievementPlayer achvPl_Last = AchievementPlayerList.LastOrDefault(ld => ld.Achievement.AchievementType == type);
        // The highest State of this type. Throws when AchievementList has none of this type.
        int lastState = AchievementList.Where(w => w.AchievementType == type).Max(m => m.State);

        if (achvPl_Last == null)
        {
            achvPl_Last = new AchievementPlayer()
            {
                Id = 0,
                Achievement = AchievementList.FirstOrDefault(fd => fd.AchievementType == type && fd.State == 1),
                Quantity = 0,
                Done = false
            };
            AchievementPlayerList.Add(achvPl_Last);
        }
        else if (achvPl_Last.Achievement.State < lastState)
        {
            if (achvPl_Last.Done)
            {
                AchievementPlayer achvPl_New = new AchievementPlayer()
                {
                    Id = 0,
                    Achievement = AchievementList.FirstOrDefault(fd => fd.AchievementType == type && fd.State == achvPl_Last.Achievement.State + 1),
                    Quantity = 0,
                    Done = false
                };
                AchievementPlayerList.Add(achvPl_New);
                return achvPl_New;
            }
            else
                return achvPl_Last;
        }
        return achvPl_Last;
    }
    /// <summary>
    /// Restarts the minute counter. SCTimer must already exist.
    /// </summary>
    public void StartAchievement_TimeInGame()
    {
        if (_crtnTimeInGame != null) SCTimer.StopCoroutine(_crtnTimeInGame);
        _crtnTimeInGame = SCTimer.StartCoroutine(PlAchv_TimeInGame());
    }
    /// <summary>
    /// Seconds left in the current minute. It is a field, so a restart of the coroutine continues
    /// from where the count stood.
    /// </summary>
    int _minute = 60;
    /// <summary>
    /// Adds one minute to the TimeInGame achievement and saves it. Tracing from 60: ticks 1 to 60
    /// bring the counter to 0, tick 61 records a minute and resets, and from then on a minute is
    /// recorded every 60 ticks.
    /// </summary>
    private IEnumerator PlAchv_TimeInGame()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);
            if (_minute == 0)
            {
                _minute = 60;
                AchievementPlayer achvPlayer = PlAchv_GetActualOrNext(AchievementType.TimeInGame);
                achvPlayer.Quantity += 1;
                SrvConnect.SaveAchievementPlayer(achvPlayer);
            }
            _minute--;
        }
    }
    #endregion

    #region PlayerRequest

    public void SavePlRqstFromMe(string idSecond, PlRequest type, bool done = false)
    {
        SavePlayerRequest(VKId, idSecond, type, done);
    }
    public void SavePlRqstToMe(string idFirst, PlRequest type, bool done = false)
    {
        SavePlayerRequest(idFirst, VKId, type, done);
    }
    /// <summary>
    /// Keeps one request per sender, receiver and type. A repeat call finds the existing entry and
    /// only updates Done. The request is sent to SrvConnect whether it is new or updated.
    /// </summary>
    void SavePlayerRequest(string idFirst, string idSecond, PlRequest type, bool done)
    {
        PlayerRequest plReq = PlayersRequest.Find(f => f.PlayerId == idFirst && f.PlayerRequestId == idSecond && f.Request == type);
        if (plReq == null)
        {
            plReq = new PlayerRequest()
            {
                Id = 0,
                PlayerId = idFirst,
                PlayerRequestId = idSecond,
                Type = type.ToString(),
                Done = done,
            };
            PlayersRequest.Add(plReq);
        }
        plReq.Done = done;

        SrvConnect.SavePlayerRequest(plReq);
    }
    public void DeletePlRqstFromMe(string idSecond, PlRequest type)
    {
        DeletePlRqst(VKId, idSecond, type);
    }
    public void DeletePlRqstToMe(string idFirst, PlRequest type)
    {
        DeletePlRqst(idFirst, VKId, type);
    }
    /// <summary>
    /// Removes the local entry before asking the server to delete it. No entry means no call.
    /// </summary>
    void DeletePlRqst(string idFirst, string idSecond, PlRequest type)
    {
        PlayerRequest plReq = PlayersRequest.Find(f => f.PlayerId == idFirst && f.PlayerRequestId == idSecond && f.Request == type);
        if (plReq != null)
        {
            PlayersRequest.Remove(plReq);

            SrvConnect.DeletePlayerRequest(plReq);
        }
    }

    #endregion

    /// <summary>
    /// First shop entry with this Item string, or null.
    /// </summary>
    public ItemShopping GetItemShopping(string item)
    {
        return CoinsBayList.Find(f => f.Item == item);
    }
    public ItemShopping GetItemShopping(int id)
    {
        return CoinsBayList.Find(f => f.Id == id);
    }

    private void UpdateEDB()
    {

    }
    public void AddEDayBonus(EDayBon edb)
    {

    }


    /// <summary>
    /// Pays only when the stars now exceed the stored record for the game. Coins are CurrentStars
    /// times 3, plus 5 per star when slot 7 holds a Midas Hand amulet. That makes 3 stars 9 coins,
    /// or 24 with the amulet. CoinsFromGame is reset even when nothing is paid. The GetStars
    /// achievement gains CurrentStars, and the level icon is refreshed after Stars is updated.
    /// </summary>
    public void UpdateGameStars()
    {
        InventoryMenu midasHand = Instance.GetInventoryMenu(7);
        int midas = 0;
        CoinsFromGame = 0;
        if ((midasHand != null) && (midasHand.GetInventory() != null) && (midasHand.GetInventory().Type == InventoryType.MidasHandAmulet))
        {
            midas = 5;
        }
        if (CurrentGame.Stars < CurrentStars)
        {
            for (int i = 1; i <= CurrentStars; i++)
            {
                CoinsFromGame += 3 + midas;
            }
            Coins += CoinsFromGame;

            AchievementPlayer achvPl = PlAchv_GetActualOrNext(AchievementType.GetStars);
            achvPl.Quantity += CurrentStars;
            SrvConnect.SaveAchievementPlayer(achvPl);

            LevelIconPrefab lvlPrefab = StartGame.GetLvlPrefab(CurrentGame);
            CurrentGame.Stars = CurrentStars;
            lvlPrefab.UpdateStars();
        }
    }
    /// <summary>
    /// Builds the reward text for display: "1", then "+3" per star when the record improves, then a
    /// single "+5" with the Midas amulet. For example, 3 new stars with the amulet give
    /// "1+3+3+3+5".
    /// </summary>
    public string GetGameCoins()
    {
        string coins = "1";
        if (CurrentGame.Stars < CurrentStars)
        {
            for (int i = 1; i <= CurrentStars; i++)
                coins += "+3";
        }

        InventoryMenu midasHand = Instance.GetInventoryMenu(7);
        if ((midasHand != null) && (midasHand.GetInventory() != null) && (midasHand.GetInventory().Type == InventoryType.MidasHandAmulet))
        {
            coins += "+5";
        }

        return coins;
    }

    /// <summary>
    /// A count of 0 is skipped here because the AmuletGame setter then empties slot 7, and
    /// SetInventory saves that slot itself.
    /// </summary>
    public void SaveAmuletGame()
    {
        if (AmuletGame == 0)
            return;
        SrvConnect.SaveInventoryMenu(GetInventoryMenu(7));
    }

    /// <summary>
    /// Measured against the local clock; the result is negative once PotionDate has passed.
    /// </summary>
    public void Update_PotionTime()
    {
        TimeSpan ts = PotionDate - DateTime.Now;
        _potionTime = ts.TotalSeconds;
    }
    public void Update_FortuneTime()
    {
        TimeSpan ts = FortuneDate - DateTime.Now;
        _fortuneTime = ts.TotalSeconds;
    }
    
    public void Start_PotionTime()
    {
        // The countdown starts from the PotionDate just set.
        Update_PotionTime();
        if (_crtnPotion != null) SCTimer.StopCoroutine(_crtnPotion);
        _crtnPotion = SCTimer.StartCoroutine(ChangePotionTime());
    }
    /// <summary>
    /// Keeps the existing _fortuneTime, so Update_FortuneTime must have run since FortuneDate last
    /// changed.
    /// </summary>
    public void Start_FortuneTime()
    {
        if (_crtnFortune != null) SCTimer.StopCoroutine(_crtnFortune);
        _crtnFortune = SCTimer.StartCoroutine(Change_FortuneTime());
    }
    
    /// <summary>
    /// Always stops the current regeneration run. With stop set, nothing else starts; otherwise a
    /// new run starts. The Health setter calls this on every assignment.
    /// </summary>
    public void Start_RestoreHealth(bool stop = false)
    {
        if (SCTimer == null)
        {
            GameObject go = UnityEngine.MonoBehaviour.Instantiate(Resources.Load<GameObject>("Prefabs/GO"));
            SCTimer = go.GetComponent<SCTimer>();
        }
        if (_crtnHealth != null) SCTimer.StopCoroutine(_crtnHealth);
        if (stop)
            return;
        _crtnHealth = SCTimer.StartCoroutine(RestoreHealth());
    }

    /// <summary>
    /// Checks before decrementing, so a potion date already in the past is used up on the first
    /// tick. On expiry it takes one from slot 6's item through the Quantity setter, which floors at
    /// 0, and ends. The slot itself is not emptied here.
    /// </summary>
    private IEnumerator ChangePotionTime()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);
            if (_potionTime <= 0)
            {
                InventoryMenu menu = GetInventoryMenu(6);
                if (menu.GetInventory() != null)
                    menu.GetInventory().Quantity -= 1;
                yield break;
            }
            _potionTime--;
        }
    }

    /// <summary>
    /// Counts down to zero and then idles each second without ending; FortuneActive reads the
    /// result.
    /// </summary>
    private IEnumerator Change_FortuneTime()
    {
        while (true)
        {
            yield return new UnityEngine.WaitForSeconds(1);
            if (_fortuneTime <= 0)
            {
                continue;
            }
            _fortuneTime--;
        }
    }

    InventoryMenu _potStamina;
    /// <summary>
    /// Ticks every half second while slot 6 holds a stamina potion with more than one second left,
    /// and every second otherwise. With the 3600-tick countdown that is one health per hour
    /// normally and one per half hour with the potion. The first point arrives on tick 3601. Health
    /// += 1 goes through the setter, which saves, broadcasts and restarts this coroutine.
    /// </summary>
    private IEnumerator RestoreHealth()
    {
        while (true)
        {
            _potStamina = GetInventoryMenu(6);
            if (_potStamina.GetInventory() != null && _potStamina.GetInventory().Type == InventoryType.StaminaPotion
                && _potionTime > 1)
            {
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                yield return new WaitForSeconds(1);
            }
            
            if (RestoreHealthValue == 0)
            {
                RestoreHealthValue = 3600;
                if (Health < HealthMaxValue)
                    Health += 1;
            }

            RestoreHealthValue--;
        }
    }


    TimeSpan _tsPotion;
    StringBuilder _sbPotion;
    /// <summary>
    /// Zero-padded HH:MM:SS of the potion countdown with fractions dropped. For example, 5400.7
    /// seconds gives "01:30:00".
    /// </summary>
    public string GetPotionTime()
    {
        _tsPotion = TimeSpan.FromSeconds(_potionTime);
        _sbPotion = new StringBuilder(10);
        _sbPotion.Append(_tsPotion.Hours > 9 ? _tsPotion.Hours.ToString() : "0" + _tsPotion.Hours.ToString());
        _sbPotion.Append(":");
        _sbPotion.Append(_tsPotion.Minutes > 9 ? _tsPotion.Minutes.ToString() : "0" + _tsPotion.Minutes.ToString());
        _sbPotion.Append(":");
        _sbPotion.Append(_tsPotion.Seconds > 9 ? _tsPotion.Seconds.ToString() : "0" + _tsPotion.Seconds.ToString());
        return _sbPotion.ToString();
    }

    TimeSpan _tsFortune;
    StringBuilder _sbFortune;
    /// <summary>
    /// Same formatting for the fortune countdown.
    /// </summary>
    public string Get_FortuneTime()
    {
        _tsFortune = TimeSpan.FromSeconds(_fortuneTime);
        _sbFortune = new StringBuilder(10);
        _sbFortune.Append(_tsFortune.Hours > 9 ? _tsFortune.Hours.ToString() : "0" + _tsFortune.Hours.ToString());
        _sbFortune.Append(":");
        _sbFortune.Append(_tsFortune.Minutes > 9 ? _tsFortune.Minutes.ToString() : "0" + _tsFortune.Minutes.ToString());
        _sbFortune.Append(":");
        _sbFortune.Append(_tsFortune.Seconds > 9 ? _tsFortune.Seconds.ToString() : "0" + _tsFortune.Seconds.ToString());
        return _sbFortune.ToString();
    }

    /// <summary>
    /// True once the countdown reaches zero or goes below it. It is also true before
    /// Update_FortuneTime has run, since the field starts at 0.
    /// </summary>
    public bool FortuneActive()
    {
        return _fortuneTime <= 0;
    }

    /// <summary>
    /// Joins distinct VkIds with commas in first-seen order and trims the trailing comma. Entries
    /// a, b and a give "a,b"; an empty list gives an empty string.
    /// </summary>
    public string GetTopPlayersIds()
    {
        List<string> ids = new List<string>();
        StringBuilder sb = new StringBuilder();

        foreach (var item in TopPlayers)
        {
            if (ids.Contains(item.VkId))
            {
                continue;
            }

            ids.Add(item.VkId);
            sb.Append(item.VkId);
            sb.Append(",");
        }
        return sb.Length > 0 ? sb.Remove(sb.Length - 1, 1).ToString() : string.Empty;
    }

    /// <summary>
    /// Searches FriendsApp directly, so unlike Friends it can return the player's own entry.
    /// </summary>
    public TopPl GetFriend(string vkid)
    {
        foreach (var item in FriendsApp)
            if (item.VkId == vkid)
                return item;
        return null;
    }

    public string GetFriendsAppIds()
    {
        List<string> ids = new List<string>();
        StringBuilder sb = new StringBuilder();

        foreach (var item in FriendsApp)
        {
            if (ids.Contains(item.VkId))
            {
                continue;
            }

            ids.Add(item.VkId);
            sb.Append(item.VkId);
            sb.Append(",");
        }
        return sb.Length > 0 ? sb.Remove(sb.Length - 1, 1).ToString() : string.Empty;
    }

    /// <summary>
    /// Filters to the game, orders with SortExtension and keeps at most the first five.
    /// </summary>
    public List<TopPl> GetTopPlayersForGame(Game gm)
    {
        List<TopPl> tps = TopPlayers.FindAll(fa => fa.GameId == gm.Id);
        tps.SortExtension();
        return tps.Count > 5 ? tps.GetRange(0, 5) : tps;
    }
    public List<TopPl> GetTopFriendsForGame(Game gm)
    {
        List<TopPl> tps = TopPlayers.FindAll(fa => fa.Friend && fa.GameId == gm.Id);
        tps.SortExtension();
        return tps.Count > 5 ? tps.GetRange(0, 5) : tps;
    }
    /// <summary>
    /// If the player has no entry for the current game, one is added with the current score and
    /// marked Friend so it joins the friend ranking. If that sorted ranking ends with the new
    /// entry, the flag is cleared; any other place sets it and refreshes the game's top lists. An
    /// existing entry is updated only when the new score is higher, and the flag is set when its
    /// sorted index drops. A score that is not higher leaves everything, including the flag,
    /// unchanged.
    /// </summary>
    public void NewGlobalRecord()
    {
        TopPl tp = TopPlayers.Find(f => f.VkId == VKId && f.GameId == CurrentGame.Id);
        if (tp == null)
        {
            tp = new TopPl()
            {
                VkId = VKId,
                Score = CurrentGame.Score,
                GameId = CurrentGame.Id,
                First_Name = Instance.Name,
                Icon = Sprite_100,
                Friend = true
            };
            TopPlayers.Add(tp);

            var friends = TopPlayers.FindAll(fa => fa.Friend && fa.GameId == CurrentGame.Id);
            friends.SortExtension();
            if (friends[friends.Count - 1] == tp)
            {
                IsNewFriendRecord = false;
            }
            else
            {
                IsNewFriendRecord = true;
                CurrentGame.UpdateTopLists();
            }
        }
        else if (tp.Score < CurrentGame.Score)
        {
            var friends = TopPlayers.FindAll(fa => fa.Friend && fa.GameId == CurrentGame.Id);
            friends.SortExtension();
            int indexOld = friends.IndexOf(tp);
            tp.Score = CurrentGame.Score;
            friends.SortExtension();
            if (indexOld > friends.IndexOf(tp))
            {
                IsNewFriendRecord = true;
                CurrentGame.UpdateTopLists();
            }
        }
    }

    /// <summary>
    /// Ignores a quest already shown, then fills the first empty of the three slots. When all three
    /// are full the quest is not added, but the broadcast still fires.
    /// </summary>
    public void AddIconQuest(Quest quest)
    {
        if (QuestIcons[0].Quest == quest || QuestIcons[1].Quest == quest || QuestIcons[2].Quest == quest)
            return;
        if (QuestIcons[0].Quest == null)
        {
            QuestIcons[0].Quest = quest;
            Quests[0] = quest;
        }
        else if (QuestIcons[1].Quest == null)
        {
            QuestIcons[1].Quest = quest;
            Quests[1] = quest;
        }
        else if (QuestIcons[2].Quest == null)
        {
            QuestIcons[2].Quest = quest;
            Quests[2] = quest;
        }
        Messenger.Broadcast(Const.EventType.UpdateQuestIcons.ToString());
    }
    /// <summary>
    /// Clears completed quests and shifts the rest toward slot 0 in their order. Suppose slot 0 is
    /// complete, slot 1 holds A and slot 2 holds B. Slot 0 is cleared, A moves to slot 0 and B
    /// moves to slot 1. All three icons are redrawn afterwards.
    /// </summary>
    public void UpdateQuestIcons()
    {
        if (QuestIcons[0].Quest != null && QuestIcons[0].Quest.Complete)
        {
            QuestIcons[0].Quest = null;
            Quests[0] = null;
        }
        if (QuestIcons[1].Quest != null && QuestIcons[1].Quest.Complete)
        {
            QuestIcons[1].Quest = null;
            Quests[1] = null;
        }
        else if (QuestIcons[1].Quest != null && QuestIcons[0].Quest == null)
        {
            QuestIcons[0].Quest = QuestIcons[1].Quest;
            Quests[0] = Quests[1];
            QuestIcons[1].Quest = null;
            Quests[1] = null;
        }
        if (QuestIcons[2].Quest != null && QuestIcons[2].Quest.Complete)
        {
            QuestIcons[2].Quest = null;
            Quests[2] = null;
        }
        else if (QuestIcons[2].Quest != null)
        {
            if (QuestIcons[0].Quest == null)
            {
                QuestIcons[0].Quest = QuestIcons[2].Quest;
                Quests[0] = Quests[2];
                QuestIcons[2].Quest = null;
                Quests[2] = null;
            }
            if (QuestIcons[1].Quest == null)
            {
                QuestIcons[1].Quest = QuestIcons[2].Quest;
                Quests[1] = Quests[2];
                QuestIcons[2].Quest = null;
                Quests[2] = null;
            }
        }

        QuestIcons[0].UpdateIcon();
        QuestIcons[1].UpdateIcon();
        QuestIcons[2].UpdateIcon();
    }

    /// <summary>
    /// Single forward pass: each enabled and done game enables the next one and broadcasts it. A
    /// game unlocked this way that is already done unlocks its successor in the same pass. The
    /// broadcast repeats on every call for games already enabled.
    /// </summary>
    public void UpdateGameIcons()
    {
        for (int i = 0; i < Games.Length; i++)
        {
            if (Games[i].Enable && Games[i].Done)
                if (i != Games.Length - 1)
                {
                    Games[i + 1].Enable = true;
                    Messenger<Game>.Broadcast(Const.EventType.UpdateLevelIcons.ToString(), Games[i + 1]);
                }
        }
    }

    /// <summary>
    /// First NPC of this type, or null.
    /// </summary>
    public NPC GetNPC(NPCType NpcType)
    {
        for (int i = 0; i < NPCs.Length; i++)
        {
            if (NPCs[i].NpcType == NpcType)
                return NPCs[i];
        }
        return null;
    }
    public NPC GetFirstNotActiveNPC()
    {
        for (int i = 0; i < NPCs.Length; i++)
        {
            if (NPCs[i].IsActive == false)
                return NPCs[i];
        }
        return null;
    }

    public Game GetLastEnableGame()
    {
        return Games.LastOrDefault(ld => ld.Enable);
    }

    /// <summary>
    /// Id of the last done game in array order, or 0 when none is done. If the game with Id 7 is
    /// the last one done, the level is 7.
    /// </summary>
    private int GetLevel()
    {
        Game game = Games.LastOrDefault(ld => ld.Done);
        if (game != null)
            return game.Id;
        else
            return 0;
    }

    /// <summary>
    /// Indexes by position, not by Id; a position at or past the end returns null.
    /// </summary>
    public Game GetGame(int number)
    {
        if (number < Games.Length)
            return Games[number];
        return null;
    }
    public Game GetGameFromId(int id)
    {
        for (int i = 0; i < Games.Length; i++)
        {
            if (Games[i].Id == id)
                return Games[i];
        }
        return null;
    }
    /// <summary>
    /// Position of this exact object by reference, or -1.
    /// </summary>
    public int GetNumberGame(Game game)
    {
        for (int i = 0; i < Games.Length; i++)
        {
            if (Games[i] == game)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// The slider's maximum is 159 and its value is 159 minus the stars earned, so it shrinks as
    /// stars come in: 40 stars give 119. GetExp uses the same 159.
    /// </summary>
    public void UpdateScrollExp(UnityEngine.UI.Slider sldr)
    {
        if (sldr == null)
            return;
        sldr.maxValue = 159;
        sldr.value = 159 - GetStars();
    }

    /// <summary>
    /// Adds up Stars over done games only.
    /// </summary>
    public int GetStars()
    {
        int stars = 0;
        foreach (var item in Games)
        {
            if (item.Done)
                stars += item.Stars;
        }
        return stars;
    }
    /// <summary>
    /// For example, "40/159".
    /// </summary>
    public string GetExp()
    {
        int stars = Games.Where(wh => wh.Done).Sum(su => su.Stars);
        return string.Format("{0}/159", stars);
    }

    /// <summary>
    /// Adds the prize to the first InventoryAll entry of its type. Coins go through the Coins
    /// property for the sound and event, and other items through Quantity. With no matching entry
    /// nothing is added, but the broadcast and player save still happen.
    /// </summary>
    public void AddPrize(Quest.QuestPrize Prize)
    {
        for (int i = 0; i < InventoryAll.Length; i++)
        {
            if (InventoryAll[i].Type == Prize.Type)
            {
                if (InventoryAll[i].Type == InventoryType.Coin)
                {
                    Coins += Prize.Amount;
                    break;
                }
                InventoryAll[i].Quantity += Prize.Amount;
                break;
            }
        }
        Messenger.Broadcast(Const.EventType.FlashBtnChest.ToString());
        SrvConnect.SavePlayer();
    }

    public InventoryObject GetInventoryObject(InventoryType Type)
    {
        for (int i = 0; i < InventoryAll.Length; i++)
        {
            if (InventoryAll[i].Type == Type)
                return InventoryAll[i];
        }
        return null;
    }
    public InventoryObject GetInventoryObject(int id)
    {
        for (int i = 0; i < InventoryAll.Length; i++)
        {
            if (InventoryAll[i].Id == id)
                return InventoryAll[i];
        }
        return null;
    }

    /// <summary>
    /// First slot holding an item of this type, or null.
    /// </summary>
    public InventoryMenu FindInventoryInMenu(InventoryType Type)
    {
        for (int i = 0; i < InventorysMenu.Length; i++)
        {
            if (InventorysMenu[i].GetInventory() != null && InventorysMenu[i].GetInventory().Type == Type)
                return InventorysMenu[i];
        }
        return null;
    }
    /// <summary>
    /// For every type not excluded by the list below, clears the first slot that already holds that
    /// type. The excluded potions and amulets can stay in more than one slot. The clear goes
    /// through SetInventory, so it broadcasts and, after first load, saves.
    /// </summary>
    public void DeleteCloneInInventoryInMenu(InventoryType Type)
    {
        if (Type == InventoryType.TimeAmulet || Type == InventoryType.MovieAmulet ||
            Type == InventoryType.MidasHandAmulet || Type == InventoryType.HonorPotion ||
            Type == InventoryType.PowerPotion || Type == InventoryType.StaminaPotion)
            return;
        for (int i = 0; i < InventorysMenu.Length; i++)
        {
            if (InventorysMenu[i].GetInventory() != null && InventorysMenu[i].GetInventory().Type == Type)
            {
                InventorysMenu[i].SetInventory(null);
                return;
            }
        }
    }
    /// <summary>
    /// Numbers are 1-based: 1 reads index 0. Zero, negatives and numbers past the end return null.
    /// </summary>
    public InventoryMenu GetInventoryMenu(int Number)
    {
        if (Number <= 0 || Number > InventorysMenu.Length)
            return null;
        return InventorysMenu[Number - 1];
    }

    /// <summary>
    /// Five empty slots with Ids 1 to 5 that open at levels 0, 2, 5, 10 and 15. They are built
    /// empty, so no events or saves happen. The array is returned, not stored in InventorysMenu.
    /// </summary>
    public InventoryMenu[] CreateInventoryMenu()
    {
        InventoryMenu[] menus = new InventoryMenu[5];

        menus[0] = new InventoryMenu(1, 0);
        menus[1] = new InventoryMenu(2, 2);
        menus[2] = new InventoryMenu(3, 5);
        menus[3] = new InventoryMenu(4, 10);
        menus[4] = new InventoryMenu(5, 15);

        return menus;
    }

    /// <summary>
    /// Finds the table entry for the current level and, if the score reaches its total, subtracts
    /// it once. For example, at Level 1 with 1500 points the total is 1200, leaving 300. A score of
    /// 0 stops the scan at once.
    /// </summary>
    private void ChangeExperience()
    {
        for (int i = 0; i < Exp.Length; i++)
        {
            if (ExperienceScore == 0)
                break;
            if (Exp[i].Level == Level)
            {
                if (ExperienceScore >= Exp[i].Total)
                {
                    ExperienceScore -= Exp[i].Total;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Run after loading. It assigns NPC sprites, then health: HealthLoad goes through the clamping
    /// setter, and hours since GameDate by the server date are added. Convert.ToInt32 rounds half
    /// to even, so 2.6 hours add 3 and 2.5 add 2. Each Health assignment saves and can restart
    /// regeneration. The FriendsInGame achievement only rises to the friend count. Potion and
    /// fortune countdowns are then recomputed from their dates.
    /// </summary>
    public void CreateOther()
    {
        for (int i = 0; i < NPCs.Length; i++)
        {
            NPCs[i].SpriteNPC = LoadNPCIconImage(NPCs[i].NpcType);
        }
        Health = HealthLoad;
        TimeSpan delt = CurrentServerDate - GameDate;
        Health += Convert.ToInt32(delt.TotalHours);
        if (Health > HealthMaxValue)
            Health = HealthMaxValue;

        AchievementPlayer achvPlayer = PlAchv_GetActualOrNext(AchievementType.FriendsInGame);
        if (achvPlayer.Quantity < Friends.Count)
        {
            achvPlayer.Quantity = Friends.Count;
            SrvConnect.SaveAchievementPlayer(achvPlayer);
        }

        Update_FortuneTime();
        Update_PotionTime();
    }

    /// <summary>
    /// Creates the timer host first because the potion, time-in-game and fortune starters need it
    /// and do not create it.
    /// </summary>
    public void StartCoroutines()
    {
        if (SCTimer == null)
        {
            GameObject go = UnityEngine.MonoBehaviour.Instantiate(Resources.Load<GameObject>("Prefabs/GO"));
            SCTimer = go.GetComponent<SCTimer>();
        }

        Start_PotionTime();
        Start_RestoreHealth();
        StartAchievement_TimeInGame();
        Start_Actions();
        Start_FortuneTime();
    }
    

    private int _amuletGame;
    private string _name;
    private int _health;
    /// <summary>
    /// Written by the Level getter and setter only as a cache of GetLevel.
    /// </summary>
    private int _lvl;
    private int _exp;
}
