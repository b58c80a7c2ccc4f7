using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Offers to complete a quest for coins.
/// </summary>
public class QuestBayPrefab : MonoBehaviour {

	public Quest Quest;
	public Text Lbl_Cost;
	public Button Btn_Bay;

	void Start () {
		Lbl_Cost.text = Quest.Cost.ToString ();
		Btn_Bay.onClick.AddListener (Btn_Bay_OnClick);
	}

	void Btn_Bay_OnClick () {
		Messenger<Popup>.Broadcast (Const.EventType.ClosePopup.ToString (), GetComponent<Popup> ());
		if (Player.Instance.Coins >= Quest.Cost) {
			Player.Instance.Coins -= Quest.Cost;
			Quest.IsBay = true;
			// Shown again, now complete, so its prize can be claimed.
			Quest.ShowQuest (false);
		} else {
			Messenger<Const.PopupType>.Broadcast (Const.EventType.ShowPopupFromButton.ToString (), Const.PopupType.BayCoin);
		}
	}
}
