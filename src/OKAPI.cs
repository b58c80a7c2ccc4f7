/*
 * Runs the game's social-network loading chain and its page bridge for payments, invites, posts
 * and alerts. Loading goes from StartLoadData to APIMethodCallback for the current uid, then
 * through page script to GetAppUsers for session keys and app friends, then OnGetAppUsers for the
 * game-server player, WaitForRequest for server time, stats and users.getInfo, and finally
 * Crtn_OnGetPlayersProfile for names and pictures, each step advancing the loading UI. Session
 * keys set in GetAppUsers sign the later API calls, and Item_Id carries the bought item from
 * ShowOrderBox to the payment callback. A failed API or game-server request is logged and the
 * chain stops there.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;
using System.Collections.Generic;
using System;
using System.Text;

public class OKAPI : OdnoklassnikiWebplayerAPI {
	
	/// <summary>
	/// Cached by Instance after its first scene lookup.
	/// </summary>
	static OKAPI _instance;
	
	protected OKAPI() {
	}
	
	// The one on the scene: the page's callbacks reach it, and it runs the coroutines.
	public static OKAPI Instance
	{
		get {
			if (_instance == null)
				_instance = FindObjectOfType<OKAPI> ();
			return _instance;
		}
	}

	/// <summary>
	/// Both session fields are empty until GetAppUsers fills them from the page; they sign the
	/// friends.getAppUsers and users.getInfo requests.
	/// </summary>
	string session_key = string.Empty;
	string session_secret_key = string.Empty;
	string application_key = "YOUR_APPLICATION_KEY";
	string  app_secret_key = "YOUR_APP_SECRET_KEY";
	string  secret_session_key_token = "YOUR_SECRET_SESSION_KEY";
	string  access_token = "YOUR_ACCESS_TOKEN";
	/// <summary>
	/// The OK_API_URL environment variable overrides the endpoint; the value is used as a prefix
	/// with the query string appended directly after it.
	/// </summary>
	string ok_api = Environment.GetEnvironmentVariable ("OK_API_URL") ?? "https://api.ok.ru/fb.do?";
	/// <summary>
	/// Set by ShowOrderBox and cleared once the payment callback is handled, so it names the item
	/// whose payment is pending.
	/// </summary>
	public string Item_Id;
	private Texture2D Img_OK;
	Vector2 pivot = new Vector2(.5f, .5f);
	void Start () {
		// Keeps this object across scene loads so page callbacks addressed to it still arrive.
		DontDestroyOnLoad (gameObject);
		// Fallback picture used in place of GIF avatars, which are never decoded into textures
		// here.
		Img_OK = Resources.Load<Texture2D>("Textures/OK_icon");
	}
	
	/// <summary>
	/// Starts the loading chain by asking for the current user, and resets the loading bar before
	/// its fill coroutine starts.
	/// </summary>
	public void StartLoadData() {
		Debug.Log ("---Loading...");
		Dictionary<string, string> param = new Dictionary<string, string>(){
			{ "method", "users.getCurrentUser" },
			{ "format", "json" },
			{ "fields", "uid" }
		};
		CallApiMethod (param);
		Player.Instance.LoadUIManager.imgLoad.fillAmount = 0;
		StartCoroutine (Player.Instance.LoadUIManager.StartImgLoad ());
	}

	string UpStringResponse (string response)
	{
		// Wraps a bare JSON value so MiniJSON yields a dictionary whose response entry holds it;
		// e.g. [{"uid":"1"}] becomes {"response":[{"uid":"1"}]}.
		return "{\"response\":" + response + "}";
	}

	protected override void JSMethodCallback(string param) {
		Debug.Log("*** JSMethodCallback: " + param);
		var N = SimpleJSON.JSON.Parse(param);
		// Only showPayment results are handled; any result other than ok drops the pending item so
		// nothing is granted.
		if (N ["method"].Value == "showPayment") {
			if (N ["result"].Value == "ok") {
				UpdatePayment ();
			} else {
				Item_Id = string.Empty;
			}
		} 
	}

	void UpdatePayment ()
	{
		Player.ItemShopping cb = Player.Instance.GetItemShopping (Item_Id);
		// Hearth sets maximum and current health to 10 and saves the player; any other item adds
		// its quantities to up to two inventory objects and signals the chest button.
		if (cb.Item == "Hearth") {
			Player.Instance.HealthMaxValue = 10;
			Player.Instance.Health = 10;
			Player.Instance.SrvConnect.SavePlayer ();
		} else {
			if (cb.InventoryObject != null) {
				cb.InventoryObject.Quantity += cb.Quantity;
			}
			if (cb.InventoryObjectSecond != null) {
				cb.InventoryObjectSecond.Quantity += cb.QuantitySecond;
			}
			Messenger.Broadcast (Const.EventType.FlashBtnChest.ToString ());
		}
		Item_Id = string.Empty;
	}
	
	protected override void APIMethodCallback(string param) {
		Debug.Log ("Load OnGetUser");
		Debug.Log("*** APIMethodCallback: " + param);
		Player.Instance.LoadUIManager.UpStep ();
		// Bracketing makes a single user object parse as a one-element list; the loop keeps the
		// uid of the last entry.
		string response = UpStringResponse ("[" + param + "]");
		IDictionary jsonObj = (IDictionary)Json.Deserialize (response);
		IList results = (IList)jsonObj ["response"];
		foreach(IDictionary result in results){
			Player.Instance.VKId = result["uid"].ToString ();
		}
		// Page script reads the session key and secret from the request parameters and sends them,
		// joined by a comma, to GetAppUsers on the object named OKAPI, so the scene object must
		// keep that name.
		Application.ExternalEval ("var rParams = FAPI.Util.getRequestParameters();" +
		                          "unity = u.getUnity();" +
		                          "unity.SendMessage('OKAPI', 'GetAppUsers', " +
		                          "rParams[\"session_key\"]+\",\"+rParams[\"session_secret_key\"]);");
	}

	public void GetAppUsers(string parametr)
	{
		Debug.Log ("Load AppUsers");
		// Expects "key,secret"; a value without a comma leaves one entry and values[1] throws.
		string[] values = parametr.Split(',');
		session_key = values[0];
		session_secret_key = values[1];
		Player.Instance.LoadUIManager.UpStep ();
		Dictionary<string, string> par = new Dictionary<string, string>(){
			{ "application_key", application_key},
			{ "method", "friends.getAppUsers" },
			{ "format", "json" },
			{ "session_key",  session_key}
		};
		// The signature covers the four entries above, sorted by key with the session secret
		// appended; sig is added afterwards and is not hashed, and the order of parameters in the
		// URL does not affect it.
		par.Add ("sig", MD5Hash.GetMD5FromParams (par, session_secret_key));
		string prms = StringDictionaryToHTML (par);
		WWW www = new WWW (ok_api + prms);
		StartCoroutine (OnGetAppUsers(www));
	}

	IEnumerator OnGetAppUsers(WWW www) {
		yield return www;
		
		Debug.Log ("OnGetAppUsers");	
		if(www.error == null)
		{
			Debug.Log(www.text);
			IDictionary jsonObj = (IDictionary)Json.Deserialize(www.text);
			// Each listed uid becomes a friend entry, and these ids are requested again later in
			// users.getInfo.
			IList uids = (IList)jsonObj["uids"];
			foreach (object obj in uids)
			{
				Player.Instance.FriendsApp.Add (new Player.TopPl(){ VkId = obj.ToString(), Friend = true });
			}
			
			// Asks the game server for this user's stored player; the uid set in APIMethodCallback
			// must already be present.
			WWW www_post = new WWW (Const.Web.UrlServer + "/GetOrCreatePlayer/" + Player.Instance.VKId + StartLoad.Instance.PlTypeFirstParam);
			StartCoroutine (WaitForRequest (www_post));
		} else {
			Debug.LogError(www.error+"\n"+www.url);
		}
	}

	public void ShowOrderBox (Player.ItemShopping cb)
	{
		Item_Id = cb.Item;
		Debug.Log ("*** ShowOrderBox: " + cb.Item);
		// Item_Id is recorded first because JSMethodCallback reads only the method and result, not
		// which item was bought.
		JSshowPayment (cb.Title, "Payment", cb.Item, cb.Price, null,null, "ok", "true");
	}

	public void Invite ()
	{
		JSshowInvite("Поиграй в Fable Rush!", "arg1=val1", null);
	}

	public void Post (string mssg, string attach)
	{
		Debug.Log ("*** Post: " + mssg);
		// Backslashes are escaped before quotes and line breaks so the escapes added later are not
		// doubled; e.g. a"b becomes a\"b inside the script string. A null message leaves text
		// null, which concatenates as an empty string.
		string text = mssg == null ? null : mssg.Replace ("\\", "\\\\").Replace ("\"", "\\\"").Replace ("\n", "\\n").Replace ("\r", "\\r");
		string fapi = "FAPI.UI.postMediatopic("+
			"{\"media\": ["+
				"{\"type\": \"app\","+
					"\"text\": \""+text+"\","+
					"\"images\": ["+
						"{\"url\": \"http://media.example/fbtest/fablerush_promo_492x364.jpg\","+
						"\"mark\": \"invite\","+
						"\"title\": \"Fable Rush\"}"+
					"]"+
				"}"+
			"]}, false);";
			Application.ExternalEval(fapi);
	}
	
	IEnumerator WaitForRequest(WWW www)  {
		Debug.Log ("WaitForRequest");
		Player.Instance.LoadUIManager.UpStep ();
		// Server time is requested alongside the player request, and both are awaited before
		// either is read.
		WWW wwwST = new WWW (Const.Web.UrlServer + "/GetServerTime");
		yield return www;
		yield return wwwST;

		if (www.error == null && wwwST.error == null) {
			// Server time is stored and LoadPlayer completes before the player record from the
			// first request is applied.
			Player.Instance.ServerSeconds = Convert.ToDouble (wwwST.text);
			yield return StartCoroutine (Player.Instance.SrvConnect.LoadPlayer ());
			Debug.Log("LoadPlayer");
			Player.Instance.LoadUIManager.UpStep ();
			SimpleJSON.JSONNode jsonData = SimpleJSON.JSON.Parse (www.text);
			Player.Instance.ExperienceScore = jsonData ["ExperienceScore"].AsInt;
			Player.Instance.Level = jsonData ["Level"].AsInt;
			Player.Instance.HealthLoad = jsonData ["Health"].AsInt;
			Player.Instance.HealthMaxValue = jsonData ["HealthMax"].AsInt;
			// FortuneDate arrives as a date string, while GameDate and CurrentServerDate arrive as
			// OLE Automation numbers.
			Player.Instance.FortuneDate = DateTime.Parse (jsonData ["FortuneDate"].Value);
			Player.Instance.GameDate = DateTime.FromOADate (jsonData ["GameDate"].AsDouble);
			Player.Instance.CurrentServerDate = DateTime.FromOADate (jsonData ["CurrentServerDate"].AsDouble);
			Player.Instance.VolumeMusic = jsonData ["VolumeMusic"].AsFloat;
			Player.Instance.VolumeSound = jsonData ["VolumeSound"].AsFloat;
			Player.Instance.MapXPosition = jsonData ["MapXPosition"].AsFloat;
			Player.Instance.FirstLoad = jsonData ["FirstLoad"].AsBool;

			string topPl = Player.Instance.GetTopPlayersIds ();
			// A comma follows the top-player ids only when there are some; e.g. VKId 1, top
			// players "2,3" and friends "4" give uids "1,2,3,4", and with no top players "1,4".
			topPl += topPl.Length > 0 ? "," : string.Empty;
			string frApp = Player.Instance.GetFriendsAppIds ();
			Dictionary<string, string> par = new Dictionary<string, string>(){{ "application_key", application_key}, 
				{ "method", "users.getInfo" },
				{ "format", "json" },
				{ "fields", "uid,first_name,last_name,pic50x50,pic128x128" },
				{ "session_key",  session_key},
				{ "uids",  String.Concat(Player.Instance.VKId, ",",topPl, frApp)}
			};
			par.Add ("sig", MD5Hash.GetMD5FromParams (par, session_secret_key));
			string prms = StringDictionaryToHTML (par);
			WWW wwwUG = new WWW (ok_api + prms);
			StartCoroutine (WaitForUsersGetInfo (wwwUG));
		} else {
			Debug.LogError (www.error + "\n" + www.url + "\n" + wwwST.error + "\n" + wwwST.url);
		}

	}

	

	IEnumerator WaitForUsersGetInfo(WWW www)  {
		yield return www;
		if(www.error == null)
		{
		StartCoroutine (Crtn_OnGetPlayersProfile (www.text));
		} else {
			Debug.LogError(www.error+"\n"+www.url);
		}
	}
	IEnumerator Crtn_OnGetPlayersProfile(string resp)
	{
		string response = UpStringResponse (resp);
		IDictionary jsonObj = (IDictionary)Json.Deserialize(response);
		IList results = (IList)jsonObj["response"];
		List<Player.TopPl> lstTp;
		Player.TopPl frApp;
		foreach(IDictionary result in results)
		{
			// The current user gets both avatar sizes and a name and is added to FriendsApp, so
			// the friend lookup below finds an entry for this uid.
			if (result ["uid"].ToString () == Player.Instance.VKId) {
				CoroutineExtension.ParallelCoroutinesGroup(GetTexture_128(result ["pic128x128"].ToString()),this, "OnGetPlayersProfile");
				//get pic_50
				CoroutineExtension.ParallelCoroutinesGroup(GetTexture_50(result ["pic50x50"].ToString()),this, "OnGetPlayersProfile");
				Player.Instance.Name = result ["first_name"].ToString ();
				Player.Instance.FriendsApp.Add(new Player.TopPl(){ VkId = Player.Instance.VKId });
			}

			// Several top-player entries may share a uid; all of them get the names, a friend flag
			// taken from FriendsApp, and one shared icon.
			lstTp = Player.Instance.TopPlayers.FindAll (f => f.VkId == result ["uid"].ToString ());
			if (lstTp.Count != 0) {
				foreach (Player.TopPl tp in lstTp) {
					tp.First_Name = result ["first_name"].ToString ();
					tp.Last_Name = result ["last_name"].ToString ();
					tp.Friend = Player.Instance.FriendsApp.Exists(ex => ex.VkId == tp.VkId);
				}
				CoroutineExtension.ParallelCoroutinesGroup (GetTextureForTopPlayers (lstTp, result ["pic128x128"].ToString ()), this, "OnGetPlayersProfile");
			}
			frApp = Player.Instance.FriendsApp.Find (f => f.VkId == result ["uid"].ToString ());
			if (frApp != null) {
				frApp.First_Name = result ["first_name"].ToString ();
				frApp.Last_Name = result ["last_name"].ToString ();
				frApp.Friend = true;
				CoroutineExtension.ParallelCoroutinesGroup (GetTextureForFriend (frApp, result ["pic128x128"].ToString ()), this, "OnGetPlayersProfile");
			}
		}
		
		// All picture downloads joined the OnGetPlayersProfile group; this loop waits a frame at a
		// time until the group is done, then finishes loading and enables the button.
		while(CoroutineExtension.GroupProcessing("OnGetPlayersProfile")){ yield return null; }
		Debug.Log ("---Complete...");
		Player.Instance.LoadUIManager.StepLoad = 1;
		Player.Instance.LoadUIManager.SetActiveBtn (true);
	}

	/// <summary>
	/// Joins entries as key=value separated by '&amp;', in dictionary enumeration order, with
	/// values appended as they are.
	/// </summary>
	string StringDictionaryToHTML(Dictionary<string,string> parameters)
	{
		StringBuilder html = new StringBuilder();
		bool first = true;
		foreach (KeyValuePair<string,string> kp in parameters)
		{
			if (first) {first=false;}
			else {html.Append("&");}
			html.Append(kp.Key);html.Append("=");html.Append(kp.Value);			
		}
		return html.ToString ();
	}
	
	IEnumerator GetTextureForTopPlayers (List<Player.TopPl> lstTp, string url)
	{
		WWW www = new WWW(url);
		yield return www;
		
		// GIF avatars are not loaded and the fallback icon is used instead; on a failed download
		// the entries keep their current icon.
		bool isGif = url.EndsWith(".gif");
		if(www.error == null)
		{
			Texture2D img = new Texture2D(128, 128);
			if (!isGif) {www.LoadImageIntoTexture (img);}
			Sprite sprt = Sprite.Create(isGif?Img_OK:img, new Rect(0, 0, 128, 128), pivot);
			lstTp.ForEach(fe => fe.Icon = sprt);
		}
		yield break;
	}

	IEnumerator GetTextureForFriend (Player.TopPl frApp, string url)
	{
		WWW www = new WWW(url);
		yield return www;
		
		bool isGif = url.EndsWith(".gif");
		if(www.error == null)
		{
			Texture2D img = new Texture2D(128, 128);
			if (!isGif) {www.LoadImageIntoTexture (img);}
			// A GIF gives the friend a 100x100 region of the fallback icon; other pictures use the
			// full 128x128 texture.
			frApp.Icon = isGif ? Sprite.Create(Img_OK, new Rect (0, 0, 100, 100), pivot) : Sprite.Create(img, new Rect(0, 0, 128, 128), pivot);
		}
		yield break;
	}

	IEnumerator GetTexture_128(string url)
	{
		WWW www = new WWW(url);
		yield return www;
		
		bool isGif = url.EndsWith(".gif");
		if(www.error == null)
		{
			Texture2D img = new Texture2D(128, 128);
			if (!isGif) {www.LoadImageIntoTexture (img);}
			// Fills Sprite_100 from the 128-pixel picture; a GIF gives a 100x100 region of the
			// fallback icon instead.
			Player.Instance.Sprite_100 = isGif? Sprite.Create(Img_OK, new Rect (0, 0, 100, 100), pivot): Sprite.Create(img, new Rect(0, 0, 128, 128), pivot);
		}
		yield break;
	}

	IEnumerator GetTexture_50(string url)
	{
		WWW www = new WWW(url);
		yield return www;
		
		bool isGif = url.EndsWith(".gif");
		if(www.error == null)
		{
			Texture2D img = new Texture2D(50, 50);
			if (!isGif) {www.LoadImageIntoTexture (img);}
			Player.Instance.Sprite_50 = Sprite.Create(isGif ? Img_OK : img, new Rect(0, 0, 50, 50), pivot);
		}
		yield break;
	}

	public void HideUnity()
	{
		// Hides the host page element with id unityPlayer; ShowUnity makes it visible again.
		Application.ExternalEval("document.getElementById('unityPlayer').style.visibility = 'hidden';");
	}
	
	public void ShowUnity()
	{
		Application.ExternalEval("document.getElementById('unityPlayer').style.visibility = 'visible';");
	}
	
	public void Alert(string msg)
	{
		// The msg placeholder in the script text is replaced by what sqs returns for the prefixed
		// message.
		Application.ExternalEval("alert(msg);".Replace("msg", sqs("Unity say:" + msg)));
	}
}
