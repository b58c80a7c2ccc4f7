/*
 * Purchase button bound to the shop key in Item. Start, rerun on each enable, finds the price
 * label and handles Hearth and FreeAds specially. For other keys it shows the store price from
 * IAPSystem and registers this button in IAPSystem.ButtonsPurchase. ClickAds plays a rewarded
 * video unless NoAds is set and routes the result to SuccessBuy. ClickBuy picks the purchase path
 * by social type and platform.
 */
using UnityEngine;
using UnityEngine.UI;
using DaldeVan.IAP;

public class ButtonBuy : MonoBehaviour {
	public string Item;
	public Text TextPrice;
	MarketItem _marketItem;
	// Use this for initialization
	void Start () {
		if (TextPrice == null) {
			Transform img = transform.FindChild ("Text");
			if (img != null) {
				TextPrice = img.GetComponent<Text>();
			}
		}
		switch(Item)
		{
		case "Hearth":
			// The health item stays clickable only while maximum health is below 15.
			GetComponent<Button> ().interactable = (Player.Instance.HealthMaxValue < 15);
			return;
		case "FreeAds":
			return;
		}
		if (Item == null)
			return;
		_marketItem = IAPSystem.SearchMarketItem (Item);

		if(_marketItem!=null && TextPrice != null)
			TextPrice.text = ((int)_marketItem.MarketPrice).ToString();
		else
			Debug.LogError("ButtonBuy market item not found by "+ this.name);
		try{
			// The key check stops repeated enables from adding the same key twice.
			if(!IAPSystem.ButtonsPurchase.ContainsKey(Item))
				IAPSystem.ButtonsPurchase.Add(Item,this);
		}
		catch(System.Exception ex){
			Debug.Log ("Exception ButtonBuy: " + ex.Message);
		}
	}
	void OnEnable(){
		Start ();
	}
	 public void ClickAds(){
		// GetInt returns 0 when NoAds was never saved, so ads show by default.
		if (PlayerPrefs.GetInt ("NoAds") == 0) {
		
			if (UnityEngine.Advertisements.Advertisement.IsReady ()) {
				UnityEngine.Advertisements.ShowOptions options = new UnityEngine.Advertisements.ShowOptions { 
					gamerSid = Player.Instance.VKId, 
					resultCallback = HandleShowResult 
				};
				UnityEngine.Advertisements.Advertisement.Show ("rewardedVideo", options);
			} else {
				Debug.LogWarning ("Advertisemen is not ready!");
			}
		}
	}

	public void ClickBuy(){
		// On a web page the page's own order box takes the order; a device build asks the store.
		if (Player.Instance.SocialType == Const.PlType.ok)
			Player.Instance.OKManager.ShowOrderBox (Player.Instance.GetItemShopping (Item));
		else if (Application.platform == RuntimePlatform.WebGLPlayer)
			Singleton<VKManager>.Instance.ShowOrderBox (Item);
		else
			Singleton<VKManager>.Instance.IAP.Buy (Item);
	}
	private void HandleShowResult (UnityEngine.Advertisements.ShowResult result)
	{
		switch (result) {
		case UnityEngine.Advertisements.ShowResult.Finished:
			SuccessBuy ();
			break;
		case UnityEngine.Advertisements.ShowResult.Skipped:
			Debug.Log ("The ad was skipped before reaching the end.");
			break;
		case UnityEngine.Advertisements.ShowResult.Failed:
			Debug.LogError ("The ad failed to be shown.");
			break;
		}
	}

	public void SuccessBuy(){
		// Only the FreeAds key adds coins, 15 per finished video.
		if (Item.Equals ("FreeAds")) {
			Player.Instance.Coins += 15;
		}
			GetComponent<Button> ().interactable = (Player.Instance.HealthMaxValue < 15 );
		Debug.Log ("Покупка совершена!");
	}
	public void FailedBuy(){
		Debug.Log ("Ошибка покупки!");
	}
}
