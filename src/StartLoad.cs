using UnityEngine;
using UnityEngine.UI;
using DaldeVan.Localization;

/// <summary>
/// The PreLoad scene's start: hands the scene's widgets on and loads the player by platform.
/// </summary>
public class StartLoad : MonoBehaviour {

	public static StartLoad Instance;

	public Button btnStart;
	public Button btnLang;
	public Image imgLoad;
	public Text txtReady;

	public Const.PlType PlType;
	public GoogleAnalyticsV4 GAnalytics;
	public OKAPI OKAPI;

	public string PlTypeFirstParam {
		get { return "?platform=" + Player.Instance.SocialType; }
	}

	public string PlTypeSecondParam {
		get { return "&platform=" + Player.Instance.SocialType; }
	}

	void Awake () {
		Instance = this;
	}

	void Start () {
		Player.Instance.SocialType = PlType;
		Player.Instance.VKManager.GAnalytics = GAnalytics;
		Player.Instance.LoadUIManager.StartLoadData ();
		btnLang.onClick.AddListener (BtnLangOnClick);
		Player.Instance.VKManager.InitAds ();

		// Off a web page (device, Google Play, the VK app) purchases go through the store.
		if (Application.platform != RuntimePlatform.WebGLPlayer)
			Player.Instance.VKManager.InitIAP ();

		switch (PlType) {
		case Const.PlType.none:
			Player.Instance.VKManager.StartLoadDataDevice ();
			break;
		case Const.PlType.gplay:
			Player.Instance.VKManager.StartLoadDataGPlay ();
			break;
		case Const.PlType.vk:
			// On the web page the page itself sends ReceiveUserId to VKManager.
			if (Application.platform != RuntimePlatform.WebGLPlayer)
				Player.Instance.VKManager.StartLoadDataVK (this);
			break;
		case Const.PlType.ok:
			Player.Instance.OKManager = OKAPI;
			OKAPI.StartLoadData ();
			break;
		}
	}

	/// <summary>
	/// The VK login did not happen: the player is loaded as a device player instead.
	/// </summary>
	public void Prepare () {
		Player.Instance.SocialType = Const.PlType.none;
		Player.Instance.VKManager.StartLoadDataDevice ();
	}

	void BtnLangOnClick () {
		LocalizationManager.Instance.CurrentLocale = LocalizationManager.Instance.CurrentLocale == "ru" ? "en" : "ru";
	}
}
