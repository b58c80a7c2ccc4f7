/*
 * Shows the current sale offer from Player.ActionCrrnt each time the popup is enabled: localized
 * name, item icon, quantity, cost on the buy button, and the shop key handed to its ButtonBuy. A
 * coroutine then rewrites the remaining time every second. OK broadcasts ClosePopup with this
 * popup.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DaldeVan.Localization;

public class ActionPopup : MonoBehaviour {

	public Text lbl_Description;
	public Image img_Icon;
	public Text lbl_Quantity;
	public Button btn_Ok;


	//==========ActionPrefab============
	public Text lblTime;

	// Use this for initialization
	void Start () {
		btn_Ok.onClick.AddListener (OnClick_BtnOk);
	}
	
	void OnEnable () 
	{ 
		// Without a current offer the labels keep whatever they showed before and no timer starts.
		if (Player.Instance.ActionCrrnt == null)
			return;



		lbl_Description.text = Singleton<LocalizationManager>.Instance.GetValue (Player.Instance.ActionCrrnt.Name);
		img_Icon.sprite = Player.Instance.ActionCrrnt.InventoryObject.Sprite;
		lbl_Quantity.text = Player.Instance.ActionCrrnt.Quantity.ToString ();
		btn_Ok.GetComponentInChildren<Text> ().text = Player.Instance.ActionCrrnt.Cost.ToString ();
		btn_Ok.GetComponent<ButtonBuy> ().Item = Player.Instance.ActionCrrnt.ItemShoppingType;


		UpdateAction();

	}
			
	private void OnClick_BtnOk(){
		Messenger<Popup>.Broadcast(Const.EventType.ClosePopup.ToString(), gameObject.GetComponent<Popup>());
	}




	//==========ActionPrefab===========
	private void UpdateAction() {
		StopCoroutine ("UpdateActionTime");
		StartCoroutine (UpdateActionTime ());
	}

	private IEnumerator UpdateActionTime () {
		while (true) {
			// Passes true here, while the small banner passes false, to GetActionTime.
			lblTime.text = Player.Instance.GetActionTime (true);
			yield return new WaitForSeconds (1f);
		}
	}




}
