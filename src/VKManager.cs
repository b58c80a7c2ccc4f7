/*
 * Drives game startup for three sign-in paths: device id, VK (native plugin or the web page's JS
 * bridge) and Google Play Games. It also sets up in-app purchases and forwards web order and
 * wall-post callbacks. Every path picks a player id in InitUsers, then requests the player record
 * and server time from the game server. VK is the exception: OnGetUserComplete sends that request
 * after users.get answers. WaitForRequest copies the reply into Player.Instance and passes VK
 * profiles, or an empty list, to Crtn_OnGetPlayersProfile. That coroutine downloads avatars in the
 * "OnGetPlayersProfile" coroutine group and enables the start button once the group finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using VK.Core;
using com.playGenesis.VkUnityPlugin;
using DaldeVan.IAP;
using SimpleJSON;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;
using UnityEngine.Analytics;
using UnityEngine.Advertisements;

/// <summary>
/// Reached as VKManager.Instance; its three members below are the only state shared between the
/// login, loading and purchase paths.
/// </summary>
public class VKManager : Singleton<VKManager> {
    #region VARIABLE

    /// <summary>
    /// Stays null until InitIAP runs, and the null test there makes every later InitIAP call a
    /// no-op.
    /// </summary>
    public IAPSystem IAP { get; private set; }
    /// <summary>
    /// Never assigned in this class; InitUsers reads it through VKManager.Instance to log the
    /// StartGame event.
    /// </summary>
    public GoogleAnalyticsV4 GAnalytics;
    /// <summary>
    /// Set only by StartLoadDataVK; on the device, Google Play and web VK paths it stays null,
    /// which Post and WaitForRequest test to choose the JS bridge or skip VK calls.
    /// </summary>
    public VkApi api;

    #endregion

    #region AD

    /// <summary>
    /// A nonzero NoAds preference only logs and returns here; ShowAds tests the same preference on
    /// its own.
    /// </summary>
    public void InitAds() {
        if (PlayerPrefs.GetInt("NoAds") != 0)
        {
            Debug.Log("Реклама выключена!");
            return;
        }
    }

    #endregion

    #region INAPP

    /// <summary>
    /// Registers seven consumable products, each keyed by a short market id and mapped to a Google
    /// Play product id. Builds a receipt validator and hands both to IAPSystem, then attaches the
    /// success and failure handlers that grant rewards or reset buy buttons.
    /// </summary>
    public void InitIAP() {
        if (IAP != null) return;
        IPurchasingModule iapModule = DaldeVan.IAP.IAPSystem.GetDefaultModule();
        ConfigurationBuilder builder = IAPSystem.GetDefaultBuilder(iapModule);
        builder.Configure<IGooglePlayConfiguration>()
        .SetPublicKey("GOOGLE_PLAY_PUBLIC_KEY");
        builder
            .AddProduct("healthmax", ProductType.Consumable,
                new IDs {
                    { "ru.norlezo.fablerush.healthmax_2", GooglePlay.Name }
                }
            )
            .AddProduct("gold2k", ProductType.Consumable,
                new IDs {
                    { "ru.norlezo.fablerush.gold2k_2", GooglePlay.Name }
                }
            )
            .AddProduct("gold750", ProductType.Consumable,
                new IDs {
                    { "ru.norlezo.fablerush.gold750_2", GooglePlay.Name }
                }
            )
            .AddProduct("gold300", ProductType.Consumable,
                new IDs {
                    { "ru.norlezo.fablerush.gold300_2", GooglePlay.Name }
                }
            )
            .AddProduct("gold135", ProductType.Consumable,
                new IDs {
                    { "ru.norlezo.fablerush.gold135_2", GooglePlay.Name }
                }
            )
            .AddProduct("gold45", ProductType.Consumable,
                new IDs {
                    { "ru.norlezo.fablerush.gold45_2", GooglePlay.Name }
                }
            )
            .AddProduct("gold15", ProductType.Consumable,
                new IDs {
                    { "ru.norlezo.fablerush.gold15_2", GooglePlay.Name }
                }
            );

        // Built from the generated Google Play and Apple tangle data plus the bundle identifier,
        // and handed to IAPSystem together with the builder.
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);
        IAP = new IAPSystem(builder, validator);

        // The store product id is mapped back to a MarketItem, and rewards are chosen by its short
        // id. Some packs add a bonus: gold750 grants 1250, gold300 grants 300+150=450, gold135
        // grants 185 and gold45 grants 55. gold2k and gold15 grant their face value. healthmax
        // sets both maximum and current health to 10 rather than adding. A null MarketItem or an
        // unknown id grants nothing.
        IAP.EventSuccessPurchase += (object sender, PurchaseEvent productInfo) => {
            Debug.Log ("Success purchase");
            MarketItem marketItem = IAPSystem.SearchMarketItemBySpecificId (productInfo.ProductId);

            Debug.Log ("Success purchase: " + productInfo.ProductId);

            if (marketItem != null) 
            {
                Debug.Log("MarketItem found: " + marketItem.Id);
                switch (marketItem.Id) 
                {
                    case "gold2k":
                        Player.Instance.Coins += 2000;
                        break;
                    case "gold750":
                        Player.Instance.Coins += 1250;
                        break;
                    case "gold300":
                        Player.Instance.Coins += 300 + 150;
                        break;
                    case "gold135":
                        Player.Instance.Coins += 135 + 50;
                        break;
                    case "gold45":
                        Player.Instance.Coins += 45 + 10;
                        break;
                    case "gold15":
                        Player.Instance.Coins += 15;
                        break;
                    case "healthmax":
                        Player.Instance.HealthMaxValue = 10;
                        Player.Instance.Health = 10;
                        break;
                }
            }
        };
        // Looks up the buy button registered for the failed product id; the Unity truthiness test
        // also skips a button whose object was destroyed.
        IAP.EventFailedPurchase += (object sender, PurchaseEvent productInfo) => {
            ButtonBuy btnBuy = IAPSystem.ButtonsPurchase [productInfo.ProductId];
            if (btnBuy) {
                btnBuy.FailedBuy ();
            }
        };
    }

    #endregion

    #region PLATFORMS
        
    /// <summary>
    /// Device login: InitUsers runs synchronously and, for SocialType none, uses the device unique
    /// id before the loading bar is reset and animated.
    /// </summary>
    public void StartLoadDataDevice() {
        InitUsers();

        Player.Instance.LoadUIManager.imgLoad.fillAmount = 0.0f;
        StartCoroutine(Player.Instance.LoadUIManager.StartImgLoad());
    }

    /// <summary>
    /// The LoggedIn handler is attached before Login so it sees the result; a failed login sends
    /// control back to loadingManager.Prepare. When a session already exists, InitUsers runs at
    /// once and the loading bar is not restarted.
    /// </summary>
    public void StartLoadDataVK(StartLoad loadingManager) {
        Debug.Log("---Loading...");
        api = VkApi.VkApiInstance;
        api.LoggedIn += () => {
            Debug.Log("LoggedIn event!");
            if (api.IsUserLoggedIn) {
                InitUsers();

                Player.Instance.LoadUIManager.imgLoad.fillAmount = 0.0f;
                StartCoroutine(Player.Instance.LoadUIManager.StartImgLoad());
            }
            else {
                loadingManager.Prepare();
            }
        };
        if (!api.IsUserLoggedIn) {
            api.Login();
        }
        else {
            InitUsers();
        }
    }

    /// <summary>
    /// Play Games is configured and activated as the Social platform before authenticating.
    /// InitUsers runs on success and failure alike, so a failed sign-in still continues with
    /// whatever Social.localUser reports. The loading bar starts immediately, before authentication
    /// answers.
    /// </summary>
    public void StartLoadDataGPlay() {
        Debug.Log("---Loading...");
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
         .RequireGooglePlus()
         .Build();
         
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();

        Social.localUser.Authenticate((bool success) => {
            if (!success) {
                Debug.Log("Залогиниться в Google не вышло!");
            }
            InitUsers();
        });

        Player.Instance.LoadUIManager.imgLoad.fillAmount = 0.0f;
        StartCoroutine(Player.Instance.LoadUIManager.StartImgLoad());
    }

    #endregion

    #region ADS
    /// <summary>
    /// Plays the "video" placement only when the NoAds preference is 0 and an ad is ready;
    /// otherwise it does nothing.
    /// </summary>
    public void ShowAds() {

        if (PlayerPrefs.GetInt("NoAds") == 0 && Advertisement.IsReady()) {
            Advertisement.Show("video");
        }
    }
    #endregion

    #region VK
    /// <summary>
    /// WWW with null post data issues a GET for /GetOrCreatePlayer/{VKId}; the reply is processed
    /// in WaitForRequest.
    /// </summary>
    private void NextLoadStep() {

        WWW www = new WWW(Const.Web.UrlServer + "/GetOrCreatePlayer/" + Player.Instance.VKId, null, Const.Web.Headers);
        StartCoroutine(WaitForRequest(www));
    }

    /// <summary>
    /// Chooses the player id by SocialType and logs StartGame. For VK the id only arrives later in
    /// OnGetUserComplete, which is why the server step is skipped here for that type.
    /// </summary>
    void InitUsers() {

        switch(Player.Instance.SocialType) {
            case Const.PlType.none:
            default:
                // Sharing the default label means any unlisted SocialType value is treated as a
                // device login.
                Player.Instance.VKId = SystemInfo.deviceUniqueIdentifier;
                break;
            case Const.PlType.vk:
                // Needs a logged-in token for CurrentToken.user_id; the sex and bdate fields feed
                // the analytics calls in OnGetUserComplete.
                VKRequest request = new VKRequest {
                        url = "users.get?user_ids=" + VkApi.CurrentToken.user_id + "&fields=photo_200,sex,bdate",
                        CallBackFunction = OnGetUserComplete
                };
                api.Call(request);
                break;
            case Const.PlType.gplay:
                Player.Instance.VKId = Social.localUser.id;
                Player.Instance.Name = Social.localUser.userName;

                if(!string.IsNullOrEmpty(Player.Instance.VKId))
                    Analytics.SetUserId(Player.Instance.VKId);

                if (!string.IsNullOrEmpty(PlayGamesPlatform.Instance.GetUserImageUrl())) {
                    // Joining the "OnGetPlayersProfile" group means Crtn_OnGetPlayersProfile also
                    // waits for this avatar if it is still downloading; the 96-pixel image is
                    // stored in Sprite_100.
                    GetTexture_96(PlayGamesPlatform.Instance.GetUserImageUrl()).ParallelCoroutinesGroup(this, "OnGetPlayersProfile");
                }
                    

                break;
        }

        // For VK, the PlayerId sent here is the value Player held before users.get answered,
        // because this case sets no id.
        string eventName = "StartGame";
        var parameters = new Dictionary<string, object> ();
        parameters.Add ("PlayerId", Player.Instance.VKId);
        parameters.Add ("Social", Player.Instance.SocialType.ToString());
        Analytics.CustomEvent(eventName, parameters);
        // The GA value argument is the SocialType enum cast to int.
        VKManager.Instance.GAnalytics.LogEvent ("Global", "StartGame", Player.Instance.VKId, (int)Player.Instance.SocialType);

        // The VK app loads the player once users.get has answered with its id (OnGetUserComplete).
        if (Player.Instance.SocialType != Const.PlType.vk)
            NextLoadStep();
    }

    /// <summary>
    /// Web VK entry point: it stores the id and asks the page's JS API for users.get. The reply
    /// comes back by method name to ReceiveProfileInfo.
    /// </summary>
    public void ReceiveUserId(string id) {
        Player.Instance.VKId = id;
        VK.Core.JSCore.Api("users.get", "user_ids="+Player.Instance.VKId+"&fields=photo_50,photo_100", "ReceiveProfileInfo");
	}

    /// <summary>
    /// Expects at least one user in response; an empty list throws at users[0]. These avatar
    /// downloads are not in the coroutine group, so the load can complete before they finish.
    /// </summary>
    public void ReceiveProfileInfo(string data) {

        Debug.Log("ReceiveProfileInfo");
        var response = (Dictionary<string, object>) MiniJSON.Json.Deserialize (data);
		var users = (List<object>)response["response"];
		VKUser user = VKUser.Deserialize (users [0]);
		
		Player.Instance.VKId = user.id.ToString();
		Player.Instance.Name = user.first_name;

		StartCoroutine(GetTexture_50(user.photo_50));
		StartCoroutine(GetTexture_100(user.photo_100));

		WWW www = new WWW(Const.Web.UrlServer + "/GetOrCreatePlayer/" + Player.Instance.VKId, null, Const.Web.Headers);
		StartCoroutine(WaitForRequest(www));

        StartCoroutine(Player.Instance.LoadUIManager.StartImgLoad());
	}

    /// <summary>
    /// Target of the JS wall.post call in Post; it only logs the reply.
    /// </summary>
    public void ReceivePost(string data) {

        Debug.Log("ReceivePost");
		Debug.Log(data);

	}
    
    /// <summary>
    /// If request carries an error, it returns before any server request, so loading stops there. A
    /// null request skips profile parsing but still requests the player with the current VKId.
    /// </summary>
    void OnGetUserComplete(VKRequest request) {

        if (request != null) {

            if (request.error != null)
                return;

            var response = (Dictionary<string, object>) MiniJSON.Json.Deserialize (request.response);
            var users = (List<object>)response["response"];
            VKUser user = VKUser.Deserialize (users [0]);
            
            Player.Instance.VKId = user.id.ToString();
            Analytics.SetUserId(user.id.ToString());
            // VK sex 1 maps to Female and 2 to Male; any other value stays Unknown.
            Gender gender = Gender.Unknown;
            if(user.sex == 1)
                gender = Gender.Female;
            else if(user.sex == 2)
                gender = Gender.Male;
            Analytics.SetUserGender(gender);

            DateTime dt;
            // A bdate that DateTime.TryParse rejects leaves the birth year unset.
            if(DateTime.TryParse(user.bdate, out dt))
                Analytics.SetUserBirthYear(dt.Year);

            // Asks for up to MaxCountFriends friend ids; its callback fills FriendsApp separately
            // from the server request below.
            VKRequest requestFriends = new VKRequest{
                url = "friends.get?user_id=" + VkApi.CurrentToken.user_id + "&count=" + Const.Web.MaxCountFriends.ToString(),
                CallBackFunction = delegate (VKRequest requestFr) {
                    if (requestFr.error != null) return;
                    
                    var responseFr = (Dictionary<string, object>) MiniJSON.Json.Deserialize (requestFr.response);
                                        
                    Debug.Log(requestFr.response);

                    // This reply is read as an object whose items member is a list of ids, unlike
                    // OnGetAppUsers, which reads a flat list.
                    var respF = (Dictionary<string, object>)responseFr["response"];
                    var items = (List<object>)respF["items"];
                    foreach (var item in items) {
                        Player.Instance.FriendsApp.Add(new Player.TopPl { VkId = item.ToString(), Friend = true });
                    }
                }
            };
            api.Call(requestFriends);
        }
     
     
        WWW www = new WWW(Const.Web.UrlServer + "/GetOrCreatePlayer/" + Player.Instance.VKId, null, Const.Web.Headers);
		StartCoroutine(WaitForRequest(www));

        StartCoroutine(Player.Instance.LoadUIManager.StartImgLoad());
    }

    /// <summary>
    /// Hides the Unity view and switches to a 760x620 window for the order box; OnOrderSuccess,
    /// OnOrderFail and OnOrderCancel handle the outcome.
    /// </summary>
    public void ShowOrderBox(string item) {
        Player.Instance.LoadUIManager.HideUnity();
        Screen.SetResolution (760, 620, false);
    }

    /// <summary>
    /// Wraps SrvConnect.UpdateOrder_VK so OnOrderSuccess can run it as a coroutine.
    /// </summary>
    IEnumerator UpdateOrderSuccess(string orderId) {
        yield return(StartCoroutine(Player.Instance.SrvConnect.UpdateOrder_VK(orderId)));
    }

    /// <summary>
    /// Only the VK type posts; none, gplay and any other value just log. msg and attach are
    /// URL-escaped on both VK routes.
    /// </summary>
    public void Post(string msg, string attach, Action<VKRequest> CallBackFunction = null) {

        Debug.Log ("Post wall for " + Player.Instance.SocialType.ToString());

        Debug.Log ("Wall message: " + Player.Instance.VKId + " | " + msg + " | " + attach);

        switch(Player.Instance.SocialType) {
            case Const.PlType.none:
            default:
                break;
            case Const.PlType.vk:
                // On the web page there is no api: the page's JS API posts and answers ReceivePost.
                if (api == null) {
                    // Web route: the page's JS API posts and answers ReceivePost, and
                    // CallBackFunction is never called.
                    VK.Core.JSCore.Api("wall.post", "owner_id=" + Player.Instance.VKId + "&message=" + Uri.EscapeDataString(msg) + "&attachments=" + Uri.EscapeDataString(attach), "ReceivePost");
                    break;
                }

                VKRequest request = new VKRequest {
                    url = "wall.post?owner_id=" + VkApi.CurrentToken.user_id
                        + "&message=" + Uri.EscapeDataString(msg)
                        + "&access_token=" + VkApi.CurrentToken.access_token
                        + "&attachments=" + Uri.EscapeDataString(attach),
                    CallBackFunction = delegate (VKRequest rq) {
                        // The caller's callback receives the raw request whatever it contains, so
                        // checking rq.error is left to the caller.
                        var response = (Dictionary<string, object>) MiniJSON.Json.Deserialize (rq.response);
                        var respP = response.ContainsKey("response") ? (Dictionary<string, object>)response["response"] : null;

                        if(CallBackFunction != null)
                            CallBackFunction(rq);
                    }
                };
                api.Call(request);

                break;
            case Const.PlType.gplay:
                
                break;
        }
    }

    /// <summary>
    /// Restores the Unity view after a post.
    /// </summary>
    public void OnPost() {
        Player.Instance.LoadUIManager.ShowUnity();

        Debug.Log("OnPost()");
    }

    /// <summary>
    /// Advances the loading bar one step and parses the reply as an object whose response member is
    /// a list.
    /// </summary>
    public void OnGetUser(string response) {
        Debug.Log("Load OnGetUser");
        Player.Instance.LoadUIManager.UpStep();
        IDictionary dict = (IDictionary)MiniJSON.Json.Deserialize(response);
        IList users = (IList)dict["response"];
    }

    /// <summary>
    /// Each element of the flat response list is added as a friend before the player record is
    /// requested.
    /// </summary>
    public void OnGetAppUsers(string response) {
        Debug.Log("Load AppUsers");
        Player.Instance.LoadUIManager.UpStep();
        IDictionary dict = (IDictionary)MiniJSON.Json.Deserialize(response);
        IList friends = (IList)dict["response"];
        
        foreach (var item in friends) {
            Player.Instance.FriendsApp.Add(new Player.TopPl { VkId = item.ToString(), Friend = true });
        }

        WWW www = new WWW(Const.Web.UrlServer + "/GetOrCreatePlayer/" + Player.Instance.VKId, null, Const.Web.Headers);
        StartCoroutine(WaitForRequest(www));
    }

    /// <summary>
    /// The server-time request starts at once, so both downloads run in parallel. Both must
    /// succeed, and SrvConnect.LoadPlayer must finish before the player JSON is read.
    /// </summary>
    IEnumerator WaitForRequest(WWW www) {

        Debug.Log("WaitForRequest");
        Player.Instance.LoadUIManager.UpStep();

        WWW wwwST = new WWW(Const.Web.UrlServer + "/GetServerTime", null, Const.Web.Headers);

        yield return www;
        yield return wwwST;

        // check for errors
        if (www.error == null && wwwST.error == null) {

            Player.Instance.ServerSeconds = Convert.ToDouble(wwwST.text);

            if (wwwST != null) {
                wwwST.Dispose();
            }

			yield return StartCoroutine(Player.Instance.SrvConnect.LoadPlayer());

            Debug.Log("LoadPlayer");
            Player.Instance.LoadUIManager.UpStep();
            JSONNode jsonData = JSON.Parse(www.text);

            if (www != null) {
                www.Dispose();
            }

            Player.Instance.ExperienceScore = jsonData["ExperienceScore"].AsInt;
            Player.Instance.Level = jsonData["Level"].AsInt;
            Player.Instance.HealthLoad = jsonData["Health"].AsInt;
            Player.Instance.HealthMaxValue = jsonData["HealthMax"].AsInt;

            // Replacing T and Z with spaces turns an ISO value with milliseconds and a trailing Z
            // into a match for the format, trailing space included. A value without milliseconds
            // or without the Z makes ParseExact throw.
            Player.Instance.FortuneDate = DateTime.ParseExact(jsonData["FortuneDate"].Value.Replace('T', ' ').Replace('Z', ' '), "yyyy-MM-dd HH:mm:ss.fff ", null);
            Player.Instance.GameDate = DateTime.ParseExact(jsonData["GameDate"].Value.Replace('T', ' ').Replace('Z', ' '), "yyyy-MM-dd HH:mm:ss.fff ", null);
            Player.Instance.CurrentServerDate = DateTime.ParseExact(jsonData["CurrentServerDate"].Value.Replace('T', ' ').Replace('Z', ' '), "yyyy-MM-dd HH:mm:ss.fff ", null);
            
            Player.Instance.VolumeMusic = jsonData["VolumeMusic"].AsFloat;
            Player.Instance.VolumeSound = jsonData["VolumeSound"].AsFloat;
			Player.Instance.MapXPosition = jsonData["MapXPosition"].AsFloat;
            Player.Instance.FirstLoad = jsonData["FirstLoad"].AsBool;

            // The difference is rounded to whole hours: a local clock 3 h 10 min ahead gives 3.17,
            // which becomes 3, and 2 h 40 min gives 2.67, which also becomes 3.
            Player.Instance.OffsetHours = (int)Math.Round((DateTime.Now - Player.Instance.CurrentServerDate).TotalHours);

            string topPl = Player.Instance.GetTopPlayersIds();
            // With VKId "1", top ids "2,3" and friends "4", the url list below becomes "1,2,3,,4";
            // with no top players it becomes "1,,4".
            topPl += topPl.Length > 0 ? "," : string.Empty;
            string frApp = Player.Instance.GetFriendsAppIds();

			// Only native VK can fetch profiles. Otherwise an empty list still reaches
			// Crtn_OnGetPlayersProfile, so the load completes.
			if (api != null && api.IsUserLoggedIn) {
                VKRequest request = new VKRequest {
                    url = "users.get?user_ids=" +  Player.Instance.VKId + "," + topPl + "," + frApp 
						+ "&fields=photo_100,photo_50&nom_case=nom",
                    CallBackFunction = delegate (VKRequest requestU) {
                        if (requestU.error != null) return;
                        var responseU = (Dictionary<string, object>)MiniJSON.Json.Deserialize(requestU.response);
                        var users = (List<object>)responseU["response"];
                        List<VKUser> lclUsers = new List<VKUser>();
                        foreach (var user in users) {
                            lclUsers.Add(VKUser.Deserialize(user));
                        }
                        OnGetPlayersProfile(lclUsers);
                    }
                };
                api.Call(request);
            }
            else {
                List<VKUser> lclUsers = new List<VKUser>();
                OnGetPlayersProfile(lclUsers);
            }
        }
        else {
            // Both requests are logged and disposed, and nothing further runs, so the start button
            // is not enabled on this path.
            Debug.LogError(www.error + "\n" + www.url + "\n" + wwwST.error + "\n" + wwwST.url);
            www.Dispose();
            wwwST.Dispose();
        }
    }

    /// <summary>
    /// Public entry that runs the profile pass as a coroutine.
    /// </summary>
    public void OnGetPlayersProfile(List<VKUser> users) {
        StartCoroutine(Crtn_OnGetPlayersProfile(users));
    }

    /// <summary>
    /// For each returned user, it updates the local player, every matching top-player entry and the
    /// first matching friend. Each avatar download joins the "OnGetPlayersProfile" group.
    /// </summary>
    IEnumerator Crtn_OnGetPlayersProfile(List<VKUser> users) {
        
        List<Player.TopPl> lstTp;
        Player.TopPl frApp;
        

        foreach (var user in users) {
            if(user.id.ToString() == Player.Instance.VKId) {
                GetTexture_100(user.photo_100.ToString()).ParallelCoroutinesGroup(this, "OnGetPlayersProfile");
                GetTexture_50(user.photo_50.ToString()).ParallelCoroutinesGroup(this, "OnGetPlayersProfile");

                Player.Instance.Name = user.first_name.ToString();

                // Adding the player to FriendsApp lets the Find below match it, so the player gets
                // Friend = true and an icon like a friend.
                Player.Instance.FriendsApp.Add(new Player.TopPl { VkId = Player.Instance.VKId} );
            }

            lstTp = Player.Instance.TopPlayers.FindAll(f => f.VkId == user.id.ToString());

            if (lstTp.Count != 0) {

                foreach (var tp in lstTp) {
                    tp.First_Name = user.first_name.ToString();
                    tp.Last_Name = user.last_name.ToString();
                    // A top player counts as a friend only while FriendsApp holds an entry with
                    // the same VkId.
                    tp.Friend = Player.Instance.FriendsApp.Exists(ex => ex.VkId == tp.VkId);
                }

                GetTextureForTopPlayers(lstTp, user.photo_100.ToString()).ParallelCoroutinesGroup(this, "OnGetPlayersProfile");
            }

            frApp = Player.Instance.FriendsApp.Find(f => f.VkId == user.id.ToString());
            
            if (frApp != null) {
                frApp.First_Name = user.first_name.ToString();
                frApp.Last_Name = user.last_name.ToString();
                frApp.Friend = true;
                GetTextureForFriend(frApp, user.photo_100.ToString()).ParallelCoroutinesGroup(this, "OnGetPlayersProfile");
            }
        }

        // Polled once per frame until every coroutine in the group, including a GetTexture_96
        // started by InitUsers, has finished.
        while (CoroutineExtension.GroupProcessing("OnGetPlayersProfile")) {
            yield return null;            
        }
        Debug.Log("---Complete...");
        // Setting StepLoad to 1.0 fills the loading bar, and the button becomes active only after
        // this point.
        Player.Instance.LoadUIManager.StepLoad = 1.0f;
        Player.Instance.LoadUIManager.SetActiveBtn(true);
    }

    /// <summary>
    /// One downloaded texture is shared by the sprites of every entry in lstTp; the sprite rect
    /// assumes a 100-pixel image.
    /// </summary>
    IEnumerator GetTextureForTopPlayers(List<Player.TopPl> lstTp, string url) {
        WWW www = new WWW(url);
        yield return www;
        
        if (www.error == null) {
            Texture2D tmpLoadTexture2D = new Texture2D(100, 100);
            www.LoadImageIntoTexture(tmpLoadTexture2D);

            Vector2 pivot = new Vector2(0.5f, 0.5f);

            lstTp.ForEach(fe => { fe.Icon = Sprite.Create(tmpLoadTexture2D, new Rect(0.0f, 0.0f, 100.0f, 100.0f), pivot); });
        }

        if (www != null) {
            www.Dispose();
        }
    }

    /// <summary>
    /// Same download as for top players, but the sprite goes to one friend entry; a failed download
    /// leaves its Icon unchanged.
    /// </summary>
    IEnumerator GetTextureForFriend(Player.TopPl frApp, string url) {
        WWW www = new WWW(url);
        yield return www;
        
        if (www.error == null) {

            Texture2D tmpLoadTexture2D = new Texture2D(100, 100);
            www.LoadImageIntoTexture(tmpLoadTexture2D);

            Vector2 pivot = new Vector2(0.5f, 0.5f);

            frApp.Icon = Sprite.Create(tmpLoadTexture2D, new Rect(0.0f, 0.0f, 100.0f, 100.0f), pivot);
        }

        if (www != null) {
            www.Dispose();
        }
    }

    /// <summary>
    /// Stores the player's 100-pixel avatar in Sprite_100; the WWW is disposed whether or not the
    /// download succeeded.
    /// </summary>
    IEnumerator GetTexture_100(string url) {
        WWW www = new WWW(url);
        yield return www;
        
        if (www.error == null) {
            Texture2D tmpLoadTexture2D = new Texture2D(100, 100);
            www.LoadImageIntoTexture(tmpLoadTexture2D);

            Vector2 pivot = new Vector2(0.5f, 0.5f);

            Player.Instance.Sprite_100 = Sprite.Create(tmpLoadTexture2D, new Rect(0.0f, 0.0f, 100.0f, 100.0f), pivot);
        }

        if (www != null) {
            www.Dispose();
        }
    }

    /// <summary>
    /// Google Play avatar at 96 pixels, stored in the same Sprite_100 slot used by VK.
    /// </summary>
    IEnumerator GetTexture_96(string url) {
        WWW www = new WWW(url);
        yield return www;

        if (www.error == null) {
            Texture2D tmpLoadTexture2D = new Texture2D(96, 96);
            www.LoadImageIntoTexture(tmpLoadTexture2D);

            Vector2 pivot = new Vector2(0.5f, 0.5f);

            Player.Instance.Sprite_100 = Sprite.Create(tmpLoadTexture2D, new Rect(0.0f, 0.0f, 96.0f, 96.0f), pivot);
        }

        if (www != null) {
            www.Dispose();
        }
    }

    /// <summary>
    /// Stores the 50-pixel avatar in Sprite_50; on error, the previous sprite is kept.
    /// </summary>
    IEnumerator GetTexture_50(string url) {
        WWW www = new WWW(url);
        yield return www;

        if (www.error == null) {
            Texture2D tmpLoadTexture2D = new Texture2D(50, 50);
            www.LoadImageIntoTexture(tmpLoadTexture2D);
            
            Vector2 pivot = new Vector2(0.5f, 0.5f);

            Player.Instance.Sprite_50 = Sprite.Create(tmpLoadTexture2D, new Rect(0.0f, 0.0f, 50.0f, 50.0f), pivot);
        }

        if (www != null) {
            www.Dispose();
        }
    }

    /// <summary>
    /// Reports the order id to the game server through UpdateOrder_VK.
    /// </summary>
    public void OnOrderSuccess(string orderId) {

        StartCoroutine(UpdateOrderSuccess(orderId));
    }

    /// <summary>
    /// Logs the error code and restores the Unity view hidden by ShowOrderBox.
    /// </summary>
    public void OnOrderFail(int errorCode) {

        Debug.Log("OnOrderFail: " + errorCode);
        Player.Instance.LoadUIManager.ShowUnity();
    }

    /// <summary>
    /// Restores the Unity view hidden by ShowOrderBox.
    /// </summary>
    public void OnOrderCancel() {
        Player.Instance.LoadUIManager.ShowUnity();
    }

    #endregion
}
