// Plays the Unity editor's part: the placeholder scenes and prefabs the scripts expect, each built
// from blank objects (see Placeholder), with only the scene data the scripts read set by hand.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using GAF.Core;
using TouchScript.Gestures;
using UnityStandardAssets.ImageEffects;
using static Host.Placeholder;

namespace Host
{
    /// <summary>
    /// Each builder sets by hand the values and references that a blank can't supply, then fills
    /// the rest. Fields must be set before Fill, which is why New is used wherever fields are
    /// assigned.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Products and Prices pair by index, so gold300, at index 3, costs 199.
        /// </summary>
        static readonly string[] Products = { "healthmax", "gold2k", "gold750", "gold300", "gold135", "gold45", "gold15" };
        static readonly decimal[] Prices = { 149, 990, 399, 199, 99, 39, 15 };
        /// <summary>
        /// These are the coin window's items: every product except healthmax, plus FreeAds, seven
        /// in all.
        /// </summary>
        static readonly string[] CoinPacks = Products.Skip(1).Append("FreeAds").ToArray();
        /// <summary>
        /// Each entry is a map x offset for one group of three levels, and it is negated when used.
        /// </summary>
        static readonly float[] LocationX = { 1900, 1000, 100, -1000, -2000 };
        public const int LevelCount = 15;

        /// <summary>Registers the prefabs and scene builders for a platform word: none, vk, vkweb, gplay or ok.</summary>
        public static void Register(string platform)
        {
            // vkweb runs as the vk platform type but on WebGL. Any other word must be a PlType
            // name, or parsing throws.
            Const.PlType plType = platform == "vkweb" ? Const.PlType.vk : System.Enum.Parse<Const.PlType>(platform);
            Application.platform = platform == "gplay" ? RuntimePlatform.Android
                : platform == "vkweb" || platform == "ok" ? RuntimePlatform.WebGLPlayer : RuntimePlatform.LinuxPlayer;
            // Prices are registered with the purchasing layer before any scene is built.
            for (int i = 0; i < Products.Length; i++) UnityPurchasing.Prices[Products[i]] = Prices[i];

            Engine.RegisterPrefab("Prefabs/GO", Engine.Prefab("GO", go => Add<SCTimer>(go)));
            Engine.RegisterScene(Const.Scenes.Loading, () => PreLoad(plType));
            Engine.RegisterScene(Const.Scenes.Map, Map);
            // All level scenes share one builder, which reads the player's current game when the
            // scene loads.
            for (int n = 1; n <= LevelCount; n++) Engine.RegisterScene(Const.Levels.Level_ + n, Level);
            // One scene per tween test behaviour (TestingMaxTweens stops time, so none shares a scene).
            foreach (var test in new[] { typeof(Testing243), typeof(TestingColorTweening), typeof(TestingIssue), typeof(TestingIssue2), typeof(TestingMaxTweens) })
                Engine.RegisterScene(test.Name, () => Fill((MonoBehaviour)new GameObject(test.Name).AddComponent(test)));
        }

        static void PreLoad(Const.PlType plType)
        {
            var load = New<StartLoad>("StartLoad");
            load.gameObject.tag = "StartLoad";
            load.PlType = plType;
            load.OKAPI = Make<OKAPI>("OKAPI");
            load.GAnalytics = Make<GoogleAnalyticsV4>("GoogleAnalytics");
            // Fill runs last, so the platform type, OKAPI and analytics set above are kept and
            // only the remaining references get blanks.
            Fill(load);
        }

        static void Map()
        {
            var cameras = Make<Camera>("Main Camera");
            cameras.tag = "MainCamera";
            Add<MainCamera>(cameras.gameObject);
            var game = New<StartGame>("StartGame");
            game.mainCamera = cameras;
            // In the level start prefab, the three stars begin hidden and its popup type is None.
            game.levelStartPrefab = Engine.Prefab("LevelStart", go =>
            {
                var start = Add<LevelStartPrefab>(go);
                foreach (var star in new[] { start.img_Star1, start.img_Star2, start.img_Star3 }) star.SetActive(false);
                PopupOf(go, Const.PopupType.None);
            });
            game.levelLosePrefab = Engine.Prefab("LevelLose", go => { Add<LevelLosePrefab>(go); PopupOf(go, Const.PopupType.None); });
            game.questPrefab = Engine.Prefab("Quest", go => { Add<QuestPrefab>(go); PopupOf(go, Const.PopupType.Quest).DestroyAfterHide = true; });
            game.questBayPrefab = Engine.Prefab("QuestBay", go => { Add<QuestBayPrefab>(go); PopupOf(go, Const.PopupType.None).DestroyAfterHide = true; });
            game.dialogPrefab = Engine.Prefab("Dialog", go => Add<DialogPrefab>(go));
            game.achievement_Panel = Engine.Prefab("Achievement_Panel", go => Add<Achievement_Panel>(go));
            game.canvasDialog = Make<Canvas>("CanvasDialog").gameObject;
            game.fadeUI = Make<Hide_Show_UI>("FadeUI").gameObject;

            // The map's range and colours are set before Fill, which only adds references. The
            // four location buttons that Fill creates are then hidden.
            var map = game.swipe_map = New<Swipe_map>("Map");
            map.gameObject.AddComponent<PanGesture>();
            map.maxXPosition = 2000;
            map.clr_Active = Color.yellow;
            map.clr_NotAct = Color.white;
            Fill(map);
            foreach (var b in new[] { map.btn_Forest, map.btn_Elfgrad, map.btn_Beach, map.btn_Sea }) b.gameObject.SetActive(false);

            // The fifteen icons sit in five locations of three. Location is i/3+1, and x is
            // -LocationX[i/3] plus -250, 0 or 250. For i = 4 that gives location 2 at x = -1000;
            // for i = 14 it gives location 5 at x = 2250.
            game.LevelIcons = new LevelIconPrefab[LevelCount];
            for (int i = 0; i < LevelCount; i++)
            {
                var icon = New<LevelIconPrefab>("LevelIcon_" + (i + 1), map);
                icon.gameObject.AddComponent<TapGesture>();
                icon.Location = i / 3 + 1;
                float x = -LocationX[i / 3] + (i % 3 - 1) * 250;
                icon.transform.localPosition = new Vector3(x, 0, 0);
                icon.hero_Position = new Vector2(x, 60);
                // The stars are set before Fill so they are kept, and they start hidden.
                icon.Stars = new[] { Child("Star1", icon), Child("Star2", icon), Child("Star3", icon) };
                foreach (var star in icon.Stars) star.SetActive(false);
                game.LevelIcons[i] = Fill(icon);
            }
            // There is one NPC per type except None, placed 300 apart leftward from x = 1900 in
            // enum order.
            var types = System.Enum.GetValues<Player.NPCType>().Where(t => t != Player.NPCType.None).ToArray();
            game.NPCs = types.Select((t, i) =>
            {
                var npc = Make<NPCPrefab>("NPC_" + t, map);
                npc.NpcType = t;
                npc.gameObject.AddComponent<GAFBakedMovieClip>();
                npc.gameObject.AddComponent<TapGesture>();
                npc.transform.localPosition = new Vector3(1900 - i * 300, -120, 0);
                return npc;
            }).ToArray();
            game.Hero = Make<Hero>("Hero", map);

            for (int i = 0; i < 3; i++)
            {
                // Quest icons start inactive. Btn is set to the object's own Button before Fill,
                // so no blank Button replaces it.
                var qi = New<Button>("QuestIcon_" + i, null, false).gameObject.AddComponent<QuestIconPrefab>();
                qi.gameObject.AddComponent<Image>();
                qi.Btn = qi.GetComponent<Button>();
                game.QuestIcons[i] = Fill(qi);
            }

            var inventory = MapPopup(game, Const.PopupType.Inventory, "btn_Inventory");
            inventory.gameObject.AddComponent<Canvas>();
            // One draggable item is made per inventory type except Coin and None. The Image is
            // where InventoryObjectPrefab puts its sprite.
            foreach (var type in System.Enum.GetValues<Player.InventoryType>().Where(t => t != Player.InventoryType.Coin && t != Player.InventoryType.None))
            {
                var item = Make<InventoryObjectPrefab>("Item_" + type, inventory);
                item.InventoryType = type;
                item.gameObject.AddComponent<Image>();
                item.gameObject.AddComponent<DragMe>();
            }
            // Seven slots are numbered 1-7, each with a DropMe on a child. Commands' drag reaches
            // it because drop handlers are looked up in children.
            for (int n = 1; n <= 7; n++)
            {
                var slot = Make<InventoryMenuPrefab>("Slot_" + n, inventory);
                slot.Number = n;
                slot.Img_Border.SetActive(false);
                Make<DropMe>("Drop", slot);
            }
            var fortune = MapPopup(game, Const.PopupType.Fortune, "btn_Fortune");
            fortune.gameObject.AddComponent<Image>();
            Add<Fortune>(fortune.gameObject);
            Make<FlickerText>("lbl_Flicker").gameObject.AddComponent<Text>();
            // Every direct child of the fortune popup that has an Image and no Button, inactive
            // ones included, becomes a FortuneIcon with its border hidden.
            foreach (var img in fortune.GetComponentsInChildren<Image>(true).Where(i => i.gameObject != fortune.gameObject && i.transform.parent == fortune.transform && i.GetComponent<Button>() == null))
                Add<FortuneIcon>(img.gameObject).border.SetActive(false);
            Add<Achievements_Popup>(MapPopup(game, Const.PopupType.Achievements, "btn_Achievements").gameObject);
            var offer = Add<ActionPopup>(MapPopup(game, Const.PopupType.Bonus, "btn_Action").gameObject);
            offer.btn_Ok.gameObject.AddComponent<ButtonBuy>();
            Child("Text", offer.btn_Ok).AddComponent<Text>();
            var coins = MapPopup(game, Const.PopupType.BayCoin, "btn_BayCoin");
            foreach (var item in CoinPacks) BuyButton(coins, item);
            var health = MapPopup(game, Const.PopupType.Health, "btn_Health");
            // WebGL platforms sell the Hearth item; the others sell healthmax.
            BuyButton(health, Application.platform == RuntimePlatform.WebGLPlayer ? "Hearth" : "healthmax");
            MapPopup(game, Const.PopupType.Options, "btn_Options");

            Make<UIMenu>("PlayerPanel");
            Make<Health>("HealthMax");
            Make<ActionPrefab>("ActionTimer");
            Make<StarsLine>("StarsLine").gameObject.AddComponent<Image>();
            Make<BtnForSocials>("btn_Socials");
            Fill(game);
        }

        static Popup MapPopup(StartGame game, Const.PopupType type, string button)
        {
            // Popups start inactive and are appended to StartGame's list, which is created if it
            // is empty. A root button with the given name shows the popup.
            var popup = Make<Popup>("Popup_" + type, null, false);
            popup.Type = type;
            game.Popups = (game.Popups ?? new Popup[0]).Append(popup).ToArray();
            Make<Button>(button).onClick.AddListener(popup.Show);
            return popup;
        }

        static Popup PopupOf(GameObject go, Const.PopupType type)
        {
            var popup = Add<Popup>(go);
            popup.Type = type;
            return popup;
        }

        /// <summary>
        /// This adds a child button with a text child and a ButtonBuy for the item. FreeAds is
        /// wired to ClickAds, and every other item to ClickBuy.
        /// </summary>
        static void BuyButton(Component parent, string item)
        {
            var go = Child("btn_" + item, parent);
            Add<Button>(go);
            Child("Text", go.transform).AddComponent<Text>();
            var buy = go.AddComponent<ButtonBuy>();
            buy.Item = item;
            go.GetComponent<Button>().onClick.AddListener(item == "FreeAds" ? buy.ClickAds : buy.ClickBuy);
        }

        static void Level()
        {
            var camera = Make<Camera>("Main Camera");
            camera.tag = "MainCamera";
            camera.orthographicSize = 40;
            var tonemapping = camera.gameObject.AddComponent<Tonemapping>();
            // The Tonemapping starts disabled and is shared with the options and coin panels
            // below.
            tonemapping.enabled = false;
            Game current = Player.Instance.CurrentGame;
            var gm = Make<GameManager>("GameManager");
            gm.animScript.dragon_anim = Engine.Prefab("Dragon", go => Add<Dragon_anim>(go).fire.gameObject.SetActive(false));
            var wc = Make<WinningConditions>("WinningConditions");
            // Game types up to and including ClearTime count as timed, by enum order. Both
            // counters take the game's In value, and Commands.Show prints only the one that
            // matches isTimerGame.
            wc.isTimerGame = current.GType <= Game.GameType.ClearTime;
            wc.timeLeft = current.In;
            wc.movesLeft = current.In;

            var match = New<StartMatch>("StartMatch");
            // There are five skill slots, each with its border hidden and a Skill component. They
            // are set before Fill so that StartMatch keeps them.
            match.Skills = new InventoryMenuPrefab[5];
            for (int i = 0; i < 5; i++)
            {
                match.Skills[i] = Make<InventoryMenuPrefab>("Skill_" + (i + 1));
                match.Skills[i].Img_Border.SetActive(false);
                match.Skills[i].gameObject.AddComponent<Skill>();
            }
            Fill(match);
            var fade = Make<Hide_Show_UI>("Fade");
            var options = New<Button>("btn_Options").gameObject.AddComponent<ShowOptions>();
            options.TMapping = tonemapping;
            options.FadePnl = fade;
            options.PopupOptions = Make<Popup>("Popup_Options", null, false);
            // This reuses the options popup's own close button, so both references point at one
            // blank.
            options.Btn_Close = options.PopupOptions.Btn_Close;
            Fill(options);
            var bay = New<PanelBay>("PanelBay");
            bay.tMapping = tonemapping;
            bay.fadePnl = fade;
            bay.popupBay = Make<Popup>("Popup_BayCoin", null, false);
            // The level's coin popup sells the same items as the map's.
            foreach (var item in CoinPacks) BuyButton(bay.popupBay, item);
            bay.btn_Close = bay.popupBay.Btn_Close;
            Fill(bay);
            var glowworm = Make<Glowworm_anim>("Glowworm");
            glowworm.glowworm_pref = Engine.Prefab("Glowworm_pref", go => { });
            // There is one end point per glowworm object, spaced 2 apart on x. With three objects
            // the points are (0,0,0), (2,0,0) and (4,0,0).
            glowworm.endPoints = Enumerable.Range(0, glowworm.numberOfObjects).Select(i => new Vector3(i * 2, 0, 0)).ToList();
            Make<Hand_anim>("Hand");
            Make<Gems>("Gem");
        }
    }
}
