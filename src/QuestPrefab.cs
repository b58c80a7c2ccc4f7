using UnityEngine;
using UnityEngine.UI;
using DaldeVan.Localization;

/// <summary>
/// Quest popup: the NPC, the task and the prize. OK claims a completed quest, skip offers to buy it.
/// </summary>
public class QuestPrefab : MonoBehaviour {

	public Quest Quest;
	public bool InCoroutine;
	public bool Complete;
	public bool ShowBtnSkip = true;

	public Text Lbl_Name, Lbl_Content, Lbl_Task, Lbl_Prize;
	public Image Img_Prize;
	public Image Img_NPC;
	public Button Btn_Ok, Btn_Skip;

	// Set once the NPC coroutine has been released, so CloseQuest runs once per popup.
	bool _questClosed;

	void Start () {
		LocalizationManager loc = LocalizationManager.Instance;
		Lbl_Name.text = loc.GetValue (Quest.Name);
		Lbl_Content.text = loc.GetValue (Quest.Content);
		Lbl_Task.text = loc.GetValue (Quest.TaskContent);
		Lbl_Prize.text = Quest.Prize.Amount.ToString ();
		Img_Prize.sprite = Player.Instance.GetInventoryObject (Quest.Prize.Type)?.Sprite;
		Img_NPC.sprite = Quest.Npc.SpriteNPC;

		Btn_Skip.gameObject.SetActive (ShowBtnSkip && !Complete);
		Btn_Ok.onClick.AddListener (Btn_Ok_OnClick);
		Btn_Skip.onClick.AddListener (Btn_Skip_OnClick);
	}

	void Btn_Ok_OnClick () {
		if (Complete) {
			// GetPrize releases the quest itself.
			Quest.GetPrize ();
			_questClosed = true;
		}
		Close ();
	}

	void Btn_Skip_OnClick () {
		Close ();
		Quest.ShowBay ();
	}

	void Close () {
		Messenger<Popup>.Broadcast (Const.EventType.ClosePopup.ToString (), GetComponent<Popup> ());
	}

	// Every way of closing hides the popup, the Popup's own close button included.
	void OnDisable () {
		if (InCoroutine && !_questClosed) {
			_questClosed = true;
			Quest.CloseQuest ();
		}
	}
}
