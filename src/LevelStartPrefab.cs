/*
 * Fills a level popup and runs its buttons, both before a level starts and after it is won.
 * SetParameters must be called once ThisGame, Number and the serialized references are set. It
 * shows the stars, the leaderboard rows and either the inventory slots or the score, and it
 * toggles the Start or Complete groups on ThisGame.Victory. After a victory it updates records and
 * coins through Player.Instance. TopPlayer draws one leaderboard row.
 */
using UnityEngine;
using UnityEngine.UI;
using DaldeVan.Localization;
using UnityEngine.SceneManagement;

public class LevelStartPrefab : MonoBehaviour {

	public Text lbl_Stars;
	public GameObject img_Star1;
	public GameObject img_Star2;
	public GameObject img_Star3;
	
	public Text Lbl_Name;
	public Text Lbl_Task;
	public Text Lbl_Complete;
	public Text Lbl_TopFr_act;
	public Text Lbl_TopFr;
	public Text Lbl_TopGl_act;
	public Text Lbl_TopGl;
	public Text txt_Score;
	public Text txt_Prize;

	public Button Btn_Start;
	public Button Btn_Lang;
	public Button Btn_Complete;

	public GameObject[] Start;
	public GameObject[] Complete;

	public TopPlayer[] TopPlayeers = new TopPlayer[5];
	public Image[] Img_Inventory = new Image[5];

	public TopPlayer[] TopFriends = new TopPlayer[3];
	public int Number;
	public Game ThisGame;

	public Button Btn_TopFr;
	public Button Btn_TopGl;
	public Sprite img_Btn;
	public Sprite img_BtnSel;

	public Sprite img_InvPlus;
	public Sprite img_InvLock;

	public GameObject BackVictory;
	public GameObject BackFriendsRecord;
	public GameObject TubeFriendsRecord;

	public Sprite IconGame;
	public Image Img_IconGame;

	// Use this for initialization
	public void SetParameters () {			
		// Listeners are added on each call, so calling SetParameters twice makes each click run
		// its handler twice.
		Btn_Start.onClick.AddListener (Btn_Start_OnClick);
		Btn_Complete.onClick.AddListener (Btn_Complete_OnClick);

		Btn_TopFr.onClick.AddListener(Btn_TopFr_OnClick);
		Btn_TopGl.onClick.AddListener(Btn_TopGl_OnClick);
		Btn_Lang.onClick.AddListener (Btn_Lang_OnClick);

		SetTexts ();

		// After a victory the count is Player.Instance.CurrentStars, otherwise ThisGame.Stars;
		// with 2, iterations 0 and 1 turn on the first two stars, and counts above 3 turn on
		// nothing more.
		for(int i = 0; i < (ThisGame.Victory ? Player.Instance.CurrentStars : ThisGame.Stars); i++){
			if(i == 0) img_Star1.SetActive(true);
			if(i == 1) img_Star2.SetActive(true);
			if(i == 2) img_Star3.SetActive(true);
		}

		// The stars label shows only when that same count is zero.
		lbl_Stars.gameObject.SetActive (ThisGame.Victory ? Player.Instance.CurrentStars == 0 : ThisGame.Stars == 0);

		if (ThisGame.Victory) {
			// посмотреть, нет ли рекорда - обновить рекорд в игре
			Player.Instance.NewGlobalRecord();

			// A beaten friend record swaps in the friends-record background, and the three friend
			// rows are first given a blank Player.TopPl before the loop below refills those that
			// have an entry.
			if(Player.Instance.IsNewFriendRecord){
			BackVictory.SetActive(false);
			BackFriendsRecord.SetActive(true);
			TubeFriendsRecord.SetActive(true);

				for(int i=0; i< 3; i++){
				TopFriends[i].SetParameterFrom(new Player.TopPl());
				}

			} else {
				txt_Prize.text = Player.Instance.GetGameCoins();
				Player.Instance.UpdateGameStars();
			}
			// Saving happens after every victory, whichever branch ran.
			Player.Instance.SrvConnect.SaveGame(ThisGame);
		}	

		// At most TopPlayeers.Length rows are filled; with 7 friend entries and 5 rows, the loop
		// stops when i reaches 5.
		for (int i = 0; i< ThisGame.TopPlFr.Length; i++) {			
			if(i == TopPlayeers.Length) break;
			TopPlayeers[i].SetParameterFrom(ThisGame.TopPlFr[i]);

			if(Player.Instance.IsNewFriendRecord && i < TopFriends.Length) TopFriends[i].SetParameterFrom(ThisGame.TopPlFr[i]);
		}

				// The friends tab starts marked active, matching the table just loaded.
				Lbl_TopGl_act.gameObject.SetActive(false);
				Lbl_TopGl.gameObject.SetActive(true);
				Lbl_TopFr_act.gameObject.SetActive(true);
				Lbl_TopFr.gameObject.SetActive(false);

		Img_IconGame.sprite = this.IconGame;

		if (ThisGame.Victory) {
			txt_Score.text = ThisGame.Score.ToString();
		} else {
			// A slot shows its item's sprite, else a lock when its LevelOpen is above the player's
			// level (LevelOpen 5 at level 3 locks), else a plus; InventorysMenu needs at least
			// Img_Inventory.Length entries.
			for(int i = 0; i< Img_Inventory.Length; i++){
				if(Player.Instance.InventorysMenu[i].GetInventory () != null){
					Img_Inventory[i].sprite = Player.Instance.InventorysMenu[i].GetInventory ().Sprite;
				} else if ( Player.Instance.InventorysMenu[i].LevelOpen > Player.Instance.Level) {
					Img_Inventory[i].sprite = img_InvLock;
				} else {
					Img_Inventory[i].sprite = img_InvPlus;
				}
			}	
		}

		for (int i = 0; i< Start.Length; i++) {
			Start[i].SetActive(!ThisGame.Victory);
		}
		for (int i = 0; i< Complete.Length; i++) {
			Complete[i].SetActive(ThisGame.Victory);
		}
	}

	void SetTexts(){
		Lbl_Complete.text = LocalizationManager.Instance.GetValue (ThisGame.Victory ? "complete" : "targets");
		// Number is zero-based, so Number 0 shows the localized level word followed by 1.
		Lbl_Name.text = string.Format("{0} {1}", LocalizationManager.Instance.GetValue ("level"), Number+1);
		Lbl_Task.text = ThisGame.GetStringTask ();
	}

	// Switches ru/en as the loading screen's language button does; the open popup follows.
	void Btn_Lang_OnClick(){
		// Any locale other than "ru" switches to "ru".
		LocalizationManager.Instance.CurrentLocale = LocalizationManager.Instance.CurrentLocale == "ru" ? "en" : "ru";
		SetTexts ();
	}

	void Btn_TopFr_OnClick(){
		// Every row is rewritten: with 3 friend entries, rows 3 and 4 get a blank Player.TopPl;
		// Btn_TopGl_OnClick mirrors this for TopPlGl.
		for (int i = 0; i< TopPlayeers.Length; i++) {
			TopPlayeers[i].SetParameterFrom(i < ThisGame.TopPlFr.Length ? ThisGame.TopPlFr [i] : new Player.TopPl ());
		}	

		Btn_TopFr.image.sprite = img_BtnSel;
		Lbl_TopFr_act.gameObject.SetActive(true);
		Lbl_TopFr.gameObject.SetActive(false);

		Btn_TopGl.image.sprite = img_Btn;
		Lbl_TopGl_act.gameObject.SetActive(false);
		Lbl_TopGl.gameObject.SetActive(true);
	}



	void Btn_TopGl_OnClick(){

			for (int i = 0; i< TopPlayeers.Length; i++) {
			TopPlayeers[i].SetParameterFrom(i < ThisGame.TopPlGl.Length ? ThisGame.TopPlGl [i] : new Player.TopPl ());
			}		

		Btn_TopFr.image.sprite = img_Btn;
		Lbl_TopFr_act.gameObject.SetActive(false);
		Lbl_TopFr.gameObject.SetActive(true);

		Btn_TopGl.image.sprite = img_BtnSel;
		Lbl_TopGl_act.gameObject.SetActive(true);
		Lbl_TopGl.gameObject.SetActive(false);
	}

	void Btn_Start_OnClick(){
		//начинается уровень
		if(Player.Instance.Health == 0){
			Popup popup = GetComponentInParent<Popup>();
			if(popup != null) Messenger<Popup>.Broadcast(Const.EventType.ClosePopup.ToString(), popup);
			Messenger<Const.PopupType>.Broadcast(Const.EventType.ShowPopupFromButton.ToString(), Const.PopupType.Health);
		} else {		
			//запустить уровень
			Player.Instance.CurrentGame = ThisGame;
			// Stars are reset to the level's stored value and the map scroll position is kept
			// before the scene Const.Levels.Level_ plus Number + 1 loads.
			Player.Instance.CurrentStars = ThisGame.Stars;
			Player.Instance.MapXPosition = StartGame.Swipe_map.transform.localPosition.x;
			SceneManager.LoadScene (Const.Levels.Level_ + (Number + 1));
		}
	}
	void Btn_Complete_OnClick(){
		if (Player.Instance.IsNewFriendRecord) {
			switch (Player.Instance.SocialType) {
			case Const.PlType.vk:
				Player.Instance.VKManager.Post (string.Format("Я побил рекорд друга в игре FableRush и получил {0} очков", Player.Instance.ExperienceFromGame), "photo135356031_456239608,https://vk.com/fablerush");
				break;
			case Const.PlType.ok:
				Player.Instance.OKManager.Post (string.Format("Я побил рекорд друга в игре FableRush и получил {0} очков", Player.Instance.ExperienceFromGame), "photo135356031_456239608,http://www.studio.example/apps/");
				break;
			case Const.PlType.gplay:
				break;
			}
			
			// Clearing the flag sends the next Complete press to the else branch, after the level
			// popup for CurrentGame is requested again.
			Player.Instance.IsNewFriendRecord = false;

			Messenger<Popup>.Broadcast(Const.EventType.ClosePopup.ToString(), gameObject.GetComponent<Popup>());
			Messenger<Game>.Broadcast(Const.EventType.ShowLevel.ToString(), Player.Instance.CurrentGame);

		} else {
			switch (Player.Instance.SocialType) {
			case Const.PlType.vk:
				Player.Instance.VKManager.Post (string.Format("Я победил и получил {0} очков в игре FableRush", Player.Instance.ExperienceFromGame), "photo135356031_456239608,https://vk.com/fablerush");
				break;
			case Const.PlType.ok:
				Player.Instance.OKManager.Post (string.Format("Я победил и получил {0} очков в игре FableRush", Player.Instance.ExperienceFromGame), "photo135356031_456239608,http://www.studio.example/apps/");
				break;
			case Const.PlType.gplay:
				break;
			}

			// The posts read ExperienceFromGame, so they must run before it is zeroed below.
			UnityAndroidExtras.instance.makeToast(LocalizationManager.Instance.GetValue ("message_posted"), 1);

			// перейти в меню - обновить все окна
			Player.Instance.CurrentGame = null;
			// Leaving the result adds one coin, drops AmuletGame by one and clears Victory before
			// the player is saved.
			Player.Instance.Coins ++;
			Player.Instance.ExperienceFromGame = 0;
			Player.Instance.AmuletGame--;
			ThisGame.Victory = false;
			Player.Instance.UpdateGameIcons();
			Player.Instance.SrvConnect.SavePlayer();
			Messenger<Popup>.Broadcast(Const.EventType.ClosePopup.ToString(), gameObject.GetComponent<Popup>());
			Messenger.Broadcast (Const.EventType.UpdateForNPC.ToString ());
		}
	}
}

public class TopPlayer : MonoBehaviour {

	public Sprite Icon = new Sprite();
	public string VKId;
	public int GameNumber;
	public string Name;
	public int Score;

	public Text lbl_Name;
	public Text lbl_Score;
	public Image img_Icon;
	public Image img_Border;

	public void SetParameterFrom(Player.TopPl tPl){

		// A null entry, or one with a null or empty VkId, hides the whole row.
		if (tPl == null || tPl.VkId == null || tPl.VkId.Length == 0) {
			gameObject.SetActive(false);
			return;
		} else 
			gameObject.SetActive(true);

		// The border marks the current player's own row.
		img_Border.gameObject.SetActive( tPl.VkId == Player.Instance.VKId);

		lbl_Name.text = tPl.First_Name;
		lbl_Score.text = tPl.Score.ToString();
		img_Icon.sprite = tPl.Icon;
	}
}
