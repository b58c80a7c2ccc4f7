/*
 * The Map scene depends on Unity calling Awake before Start. Awake fills the static fields and
 * _instance and registers the Messenger handlers, and OnDestroy removes the same handlers. Start
 * then uses those statics to bind the scene to Player, restore the map and hero, and choose
 * between starting the NPCs and showing the last level's result. The static lookups at the end
 * read _instance, so they work only after some StartGame has run Awake.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Map scene's start: copies its inspector references into the statics the game reads, binds
/// the level icons, NPCs and quest icons to the player, and routes the map's Messenger events.
/// </summary>
public class StartGame : MonoBehaviour {

	/// <summary>
	/// These statics are set in Awake and not cleared in OnDestroy, so they keep the last Map
	/// scene's objects until the next Awake overwrites them.
	/// </summary>
	public static GameObject LevelStartPrefab, LevelLosePrefab, QuestPrefab, QuestBayPrefab, DialogPrefab, Achievement_Panel;
	public static GameObject CanvasDialog, FadeUI;
	public static Swipe_map Swipe_map;
	public static Slider Sld_ExpLine;
	public static Texture2D Img_NPC_Icon, Img_Achievments_Icon;
	public static AudioClip acCoin, acLevelUp;
	public static AudioSource as_Sound;
	public static Camera UICamera, MainCamera;

	/// <summary>
	/// Set in Awake and never reset, so the static helpers always use the latest StartGame.
	/// Update_ExpPlayer treats null as meaning no Map has loaded yet.
	/// </summary>
	static StartGame _instance;

	public GameObject levelStartPrefab, levelLosePrefab, questPrefab, questBayPrefab, dialogPrefab, achievement_Panel;
	public GameObject canvasDialog, fadeUI;
	public Swipe_map swipe_map;
	public Slider sld_ExpLine;
	public Texture2D img_NPC_Icon, img_Achievments_Icon;
	public AudioClip ac_Coin, ac_LevelUp;
	public AudioSource sound;
	public Camera uiCamera, mainCamera;

	/// <summary>
	/// One icon per game, in the order of Player.Games.
	/// </summary>
	public LevelIconPrefab[] LevelIcons;
	public NPCPrefab[] NPCs;
	/// <summary>
	/// Start hands this array to Player, which fills these icons.
	/// </summary>
	public QuestIconPrefab[] QuestIcons = new QuestIconPrefab[3];
	public Popup[] Popups;
	public Hero Hero;
	public Text Lbl_Exp;

	void Awake () {
		_instance = this;
		LevelStartPrefab = levelStartPrefab;
		LevelLosePrefab = levelLosePrefab;
		QuestPrefab = questPrefab;
		QuestBayPrefab = questBayPrefab;
		DialogPrefab = dialogPrefab;
		Achievement_Panel = achievement_Panel;
		CanvasDialog = canvasDialog;
		FadeUI = fadeUI;
		Swipe_map = swipe_map;
		Sld_ExpLine = sld_ExpLine;
		Img_NPC_Icon = img_NPC_Icon;
		Img_Achievments_Icon = img_Achievments_Icon;
		acCoin = ac_Coin;
		acLevelUp = ac_LevelUp;
		as_Sound = sound;
		UICamera = uiCamera;
		MainCamera = mainCamera;

		// Each AddListener here has a matching RemoveListener in OnDestroy with the same event
		// name and type arguments. Adding or changing one means changing both.
		Messenger<Popup>.AddListener (Const.EventType.ShowPopup.ToString (), OnShowPopup);
		Messenger<Popup>.AddListener (Const.EventType.ClosePopup.ToString (), OnClosePopup);
		Messenger<Const.PopupType>.AddListener (Const.EventType.ShowPopupFromButton.ToString (), OnShowPopupFromButton);
		Messenger<Quest, bool>.AddListener (Const.EventType.ShowQuest.ToString (), OnShowQuest);
		Messenger<Quest>.AddListener (Const.EventType.ShowDialog.ToString (), OnShowDialog);
		Messenger<Quest>.AddListener (Const.EventType.CloseDialog.ToString (), OnCloseDialog);
		Messenger<Game>.AddListener (Const.EventType.ShowLevel.ToString (), OnShowLevel);
		Messenger<Quest>.AddListener (Const.EventType.AdQuestIcon.ToString (), OnAdQuestIcon);
		Messenger.AddListener (Const.EventType.UpdateQuestIcons.ToString (), OnUpdateQuestIcons);
		Messenger<Game>.AddListener (Const.EventType.UpdateLevelIcons.ToString (), OnUpdateLevelIcons);
		Messenger.AddListener (Const.EventType.UpdateForNPC.ToString (), OnUpdateForNPC);
	}

	void Start () {
		Player pl = Player.Instance;
		pl.QuestIcons = QuestIcons;
		// The loop stops at the shorter array. With 10 icons and 12 games, games 10 and 11 get no
		// icon, and GetLvlPrefab returns null for them.
		for (int i = 0; i < LevelIcons.Length && i < pl.Games.Length; i++)
			LevelIcons [i].Game = pl.Games [i];
		foreach (NPCPrefab npc in NPCs)
			npc.Npc = pl.GetNPC (npc.NpcType);

		// Only the first Map load creates the other objects and starts Player's coroutines.
		// Clearing the flag sends every later return to the ChangeActionTime broadcast instead.
		if (pl.IsFirstLoad) {
			pl.CreateOther ();
			pl.StartCoroutines ();
			pl.IsFirstLoad = false;
		} else
			Messenger.Broadcast (Const.EventType.ChangeActionTime.ToString ());
		// The hero stands where it was before the icons open the next level, then walks there.
		if (!pl.IsFirstLoadHero)
			Hero.UpdatePrevPosition ();
		// This runs after the hero has taken its previous position and before Up_Sky, which reads
		// the icon of the last enabled game.
		pl.UpdateGameIcons ();

		// Only x comes from the saved MapXPosition. The map's y and z stay as the scene placed
		// them.
		Vector3 mapPos = swipe_map.transform.localPosition;
		swipe_map.transform.localPosition = new Vector3 (pl.MapXPosition, mapPos.y, mapPos.z);
		swipe_map.Up_Sky (GetLast_LvlPrefabActive ().Location);
		swipe_map.UpdatePosition ();

		// On its first load the hero is put straight at its position. On later loads it walks
		// there from the previous position set above.
		if (pl.IsFirstLoadHero) {
			Hero.UpdatePosition ();
			pl.IsFirstLoadHero = false;
		} else {
			Hero.GoToNewPosition ();
		}

		// Back from a victory, the NPCs start when its popup broadcasts UpdateForNPC.
		Game game = pl.CurrentGame;
		// Cases: no current game starts the NPCs and shows nothing. A victory shows the level
		// popup, which starts the NPCs later. A loss starts the NPCs and shows the lose popup
		// unless IsBack is set (StartMatch clears IsBack when a level starts).
		if (game == null || !game.Victory)
			StartNPCs ();
		if (game != null) {
			if (game.Victory)
				game.ShowLevel ();
			else if (!game.IsBack)
				game.ShowLevelLose ();
		}
		Update_ExpPlayer ();
	}

	void OnDestroy () {
		Messenger<Popup>.RemoveListener (Const.EventType.ShowPopup.ToString (), OnShowPopup);
		Messenger<Popup>.RemoveListener (Const.EventType.ClosePopup.ToString (), OnClosePopup);
		Messenger<Const.PopupType>.RemoveListener (Const.EventType.ShowPopupFromButton.ToString (), OnShowPopupFromButton);
		Messenger<Quest, bool>.RemoveListener (Const.EventType.ShowQuest.ToString (), OnShowQuest);
		Messenger<Quest>.RemoveListener (Const.EventType.ShowDialog.ToString (), OnShowDialog);
		Messenger<Quest>.RemoveListener (Const.EventType.CloseDialog.ToString (), OnCloseDialog);
		Messenger<Game>.RemoveListener (Const.EventType.ShowLevel.ToString (), OnShowLevel);
		Messenger<Quest>.RemoveListener (Const.EventType.AdQuestIcon.ToString (), OnAdQuestIcon);
		Messenger.RemoveListener (Const.EventType.UpdateQuestIcons.ToString (), OnUpdateQuestIcons);
		Messenger<Game>.RemoveListener (Const.EventType.UpdateLevelIcons.ToString (), OnUpdateLevelIcons);
		Messenger.RemoveListener (Const.EventType.UpdateForNPC.ToString (), OnUpdateForNPC);
	}

	/// <summary>
	/// Each call starts one more Update_NPC coroutine on every NPC. Start skips this after a
	/// victory, so OnUpdateForNPC is then the only caller.
	/// </summary>
	void StartNPCs () {
		foreach (NPCPrefab npc in NPCs)
			npc.StartCoroutine (npc.Update_NPC ());
	}

	void OnShowPopup (Popup popup) { popup.Show (); }
	void OnClosePopup (Popup popup) { popup.Hide (); }
	void OnShowPopupFromButton (Const.PopupType type) {
		// Picks the first popup whose Type matches. With no match nothing happens, and with
		// duplicate types only the first is shown.
		Popup popup = Popups.FirstOrDefault (p => p.Type == type);
		if (popup != null)
			popup.Show ();
	}
	void OnShowQuest (Quest quest, bool inCoroutine) { quest.ShowQuest (inCoroutine); }
	void OnShowDialog (Quest quest) { quest.ShowDialog (); }
	void OnCloseDialog (Quest quest) { quest.CloseDialog (); }
	void OnShowLevel (Game game) { game.ShowLevel (); }
	void OnAdQuestIcon (Quest quest) { Player.Instance.AddIconQuest (quest); }
	void OnUpdateQuestIcons () { Player.Instance.UpdateQuestIcons (); }
	/// <summary>
	/// Refreshes only the icon bound to this game. A game without an icon is ignored.
	/// </summary>
	void OnUpdateLevelIcons (Game game) {
		LevelIconPrefab icon = GetLvlPrefab (game);
		if (icon != null)
			icon.UpdateStars ();
	}
	void OnUpdateForNPC () {
		StartNPCs ();
		Hero.GoToNewPosition ();
	}

	public static LevelIconPrefab GetLvlPrefab (Game game) {
		// Compares Game references and gives null when no icon holds this game.
		return _instance.LevelIcons.FirstOrDefault (l => l.Game == game);
	}

	public static LevelIconPrefab GetLast_LvlPrefabActive () {
		return GetLvlPrefab (Player.Instance.GetLastEnableGame ());
	}

	public static LevelIconPrefab GetPrev_LvlPrefabActive () {
		// IndexOf gives -1 when the icon is not in the array. Both -1 and 0 map to the first icon.
		// Example: last active icon at index 3 gives index 2.
		int i = System.Array.IndexOf (_instance.LevelIcons, GetLast_LvlPrefabActive ());
		return _instance.LevelIcons [i > 0 ? i - 1 : 0];
	}

	public static NPCPrefab GetNPCPref (Player.NPCType type) {
		return _instance.NPCs.FirstOrDefault (n => n.NpcType == type);
	}

	/// <summary>
	/// Refreshes the icons from the first game up to the given one.
	/// </summary>
	public static void UpdateLevelPrefs (Game game, bool updateStars) {
		// Walks the icons in array order and stops after the one holding the game. If no icon
		// holds it, every icon is refreshed.
		foreach (LevelIconPrefab icon in _instance.LevelIcons) {
			icon.UpdateStars ();
			if (icon.Game == game)
				break;
		}
	}

	/// <summary>
	/// Also called while loading, before any Map exists; then it does nothing.
	/// </summary>
	public static void Update_ExpPlayer () {
		if (_instance == null)
			return;
		// The label shows Player's GetExp text, and the slider is the static Sld_ExpLine copied in
		// Awake.
		_instance.Lbl_Exp.text = Player.Instance.GetExp ();
		Player.Instance.UpdateScrollExp (Sld_ExpLine);
	}
}
