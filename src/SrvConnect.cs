/*
 * Loads a player's whole game state from a web server at startup and writes later changes back to
 * it. LoadPlayer runs two coroutines one after the other. WaitForPlayer fetches experience,
 * inventory, shop, achievement, request and action data and parses it with Unity's JsonUtility,
 * and WaitForData fetches NPCs, quests, games and leaderboards and parses them with SimpleJSON.
 * Both stages store their results on the shared Player.Instance and advance
 * Player.Instance.LoadUIManager one step per stage. The Save and Delete methods each build a form,
 * post it and hand the request to WaitForSave, which only logs the outcome; UpdateOrder_VK grants
 * a purchased shop item once the server reports its order as chargeable and not yet picked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using SimpleJSON;

/// <summary>
/// StartCoroutine and Update are MonoBehaviour members, which this class gets through
/// Singleton&lt;SrvConnect&gt;, so the instance must be an active component for any request here to
/// run.
/// </summary>
public class SrvConnect : Singleton<SrvConnect>
{
	/// <summary>
	/// WaitForData starts only after WaitForPlayer finishes, and it starts even when WaitForPlayer
	/// stopped early on a network error, because that yield break ends only the inner coroutine. On
	/// success the two stages call UpStep 21 times (11 + 10); an error in either stage skips its
	/// remaining steps.
	/// </summary>
	public IEnumerator LoadPlayer()
	{
		yield return StartCoroutine (WaitForPlayer ());
		yield return StartCoroutine (WaitForData ());
	}

	/// <summary>
	/// Fills Player.Instance with experience, inventory, inventory menu, shop, achievement, request
	/// and action data. Nothing is stored unless all ten requests succeed.
	/// </summary>
	IEnumerator WaitForPlayer()
	{
		Debug.Log ("---WaitForPlayer...");
		// All ten requests are created before the first yield, so they download in parallel. The
		// yields below wait on them in a fixed order, so each UpStep fires in that order whichever
		// request actually completes first.
		WWW www_Exp = new WWW (Const.Web.UrlServer + "/GetExperience", null, Const.Web.Headers);
		WWW www_Inv = new WWW (Const.Web.UrlServer + "/GetInventory", null, Const.Web.Headers);
		// URLs that already carry a ?VKId= query append PlTypeSecondParam, while the save
		// endpoints, which have no query of their own, use PlTypeFirstParam.
		WWW www_InvPl = new WWW (Const.Web.UrlServer + "/GetPlayerInventory?VKId=" + Player.Instance.VKId + StartLoad.Instance.PlTypeSecondParam, null, Const.Web.Headers);
		WWW www_InvMenu = new WWW (Const.Web.UrlServer + "/GetInventoryMenu", null, Const.Web.Headers);
		WWW www_InvMenuPl = new WWW (Const.Web.UrlServer + "/GetPlayerInventoryMenu?VKId=" + Player.Instance.VKId + StartLoad.Instance.PlTypeSecondParam, null, Const.Web.Headers);
		WWW www_ISh = new WWW (Const.Web.UrlServer + "/GetItemShopping", null, Const.Web.Headers);
		WWW www_Achv = new WWW (Const.Web.UrlServer + "/GetAchievements", null, Const.Web.Headers);
		WWW www_PlAchv = new WWW (Const.Web.UrlServer + "/GetPlayerAchievement?VKId=" + Player.Instance.VKId + StartLoad.Instance.PlTypeSecondParam, null, Const.Web.Headers);
		WWW www_PlRqst = new WWW (Const.Web.UrlServer + "/GetPlayerRequest?VKId=" + Player.Instance.VKId + StartLoad.Instance.PlTypeSecondParam, null, Const.Web.Headers);
		WWW www_Actn = new WWW (Const.Web.UrlServer + "/GetActions", null, Const.Web.Headers);
		yield return www_Exp;
		Debug.Log ("Load Experience");
		Player.Instance.LoadUIManager.UpStep ();
		yield return www_Inv;
		Debug.Log ("Load Inventory");
		Player.Instance.LoadUIManager.UpStep ();
		yield return www_InvPl;
		Debug.Log ("Load PlayerInventory");
		Player.Instance.LoadUIManager.UpStep ();
		yield return www_InvMenu;
		Debug.Log ("Load InventoryMenu");
		Player.Instance.LoadUIManager.UpStep ();
		yield return www_InvMenuPl;
		Debug.Log ("Load PlayerInventoryMenu");
		Player.Instance.LoadUIManager.UpStep ();
		yield return www_ISh;
		Debug.Log ("Load ItemShopping");
		Player.Instance.LoadUIManager.UpStep ();
		yield return www_Achv;
		Debug.Log ("Load Achievements");
		Player.Instance.LoadUIManager.UpStep ();
		yield return www_PlAchv;
		Debug.Log ("Load PlayersAchievement");
		Player.Instance.LoadUIManager.UpStep ();
		yield return www_PlRqst;
		Debug.Log ("Load PlayerRequest");
		Player.Instance.LoadUIManager.UpStep ();
		yield return www_Actn;
		Debug.Log ("Load Actions");
		Player.Instance.LoadUIManager.UpStep ();

		// Errors are checked only after every request has finished. If any one failed, all ten
		// error and URL pairs are logged, with the successful ones showing an empty error, and the
		// method stops before parsing, so Player.Instance keeps its previous data and the final
		// UpStep is skipped.
		if (www_Exp.error != null || www_Inv.error != null || www_InvPl.error != null || 
		    www_InvMenu.error != null || www_InvMenuPl.error != null || www_ISh.error != null ||
		    www_Achv.error != null || www_PlAchv.error != null || www_PlRqst.error != null || www_Actn.error != null) {
			Debug.LogError (www_Exp.error + "\n" + www_Exp.url);
			Debug.LogError (www_Inv.error + "\n" + www_Inv.url);
			Debug.LogError (www_InvPl.error + "\n" + www_InvPl.url);
			Debug.LogError (www_InvMenu.error + "\n" + www_InvMenu.url);
			Debug.LogError (www_InvMenuPl.error + "\n" + www_InvMenuPl.url);
			Debug.LogError (www_ISh.error + "\n" + www_ISh.url);
			Debug.LogError (www_Achv.error + "\n" + www_Achv.url);
			Debug.LogError (www_PlAchv.error + "\n" + www_PlAchv.url);
			Debug.LogError (www_PlRqst.error + "\n" + www_PlRqst.url);
			Debug.LogError (www_Actn.error + "\n" + www_Actn.url);
			yield break;
		}

		// JsonUtility cannot parse a JSON array at the top level, so each response body is wrapped
		// in an object whose Items field WrapperJson maps. A body "[{...},{...}]" becomes "{
		// \"Items\": [{...},{...}] }", and Items then has two elements.
		string jsonBegin = "{ \"Items\": ";
		string jsonEnd = " }";

		// Exp is replaced by a new array of exactly the server's length and filled element by
		// element; an empty array "[]" gives a zero-length Exp.
		using (WrapperJson<Player.Experience> dataItemExp = JsonUtility.FromJson<WrapperJson<Player.Experience>> (jsonBegin + www_Exp.text + jsonEnd)) {
			Player.Instance.Exp = new Player.Experience[dataItemExp.Items.Length];
			for (int i = 0; i < dataItemExp.Items.Length; i++) {
				Player.Instance.Exp [i] = dataItemExp.Items [i];
			}
		}
		if (www_Exp != null)
			www_Exp.Dispose ();
		Debug.Log ("Player.Instance.Exp");

		using (WrapperJson<Player.InventoryObject> dataItemInv = JsonUtility.FromJson<WrapperJson<Player.InventoryObject>> (jsonBegin + www_Inv.text + jsonEnd))
		using (WrapperJson<Player.InventoryObjectPlayer> dataItemInvPl = JsonUtility.FromJson<WrapperJson<Player.InventoryObjectPlayer>> (jsonBegin + www_InvPl.text + jsonEnd)) {
			// InventoryAll holds every inventory item the server defines, not only the ones the
			// player owns, with one slot per definition.
			Player.Instance.InventoryAll = new Player.InventoryObject[dataItemInv.Items.Length];
			for (int i = 0; i < dataItemInv.Items.Length; i++) {
				Player.Instance.InventoryAll [i] = dataItemInv.Items [i];
				// Init runs on each item before the player's quantity is applied, so the copy
				// below overrides whatever Quantity Init or parsing left.
				Player.Instance.InventoryAll[i].Init();
				// All of the player's rows are scanned for a matching InventoryId. Items the
				// player has no row for keep their parsed quantity, and when two rows match, the
				// later one wins. The cost grows with items times rows.
				for (int j = 0; j < dataItemInvPl.Items.Length; j++) {
					if (dataItemInv.Items [i].Id != dataItemInvPl.Items [j].InventoryId)
						continue;
					Player.Instance.InventoryAll [i].Quantity = dataItemInvPl.Items [j].Quantity;
				}
			}
		}
		if (www_Inv != null)
			www_Inv.Dispose ();
		if (www_InvPl != null)
			www_InvPl.Dispose ();
		Debug.Log ("Player.Instance.InventoryAll");

		// This list and the ones filled below are extended with AddRange rather than replaced, so
		// they have to start empty; loading twice into the same Player would hold every entry
		// twice.
		using (WrapperJson<ActionGame> dataItemActn = JsonUtility.FromJson<WrapperJson<ActionGame>> (jsonBegin + www_Actn.text + jsonEnd)) {
			Player.Instance.ActionList.AddRange (dataItemActn.Items);
		}

		if (www_Actn != null)
			www_Actn.Dispose ();
		Debug.Log ("Player.Instance.ActionList");

		using (WrapperJson<Player.ItemShopping> dataItemIShv = JsonUtility.FromJson<WrapperJson<Player.ItemShopping>> (jsonBegin + www_ISh.text + jsonEnd)) {
			// A null Items array is logged as an error and leaves the list unchanged instead of
			// throwing; the achievement and request lists below are handled the same way.
			if (dataItemIShv.Items != null)
			    Player.Instance.CoinsBayList.AddRange (dataItemIShv.Items);
			else
				Debug.LogError ("Отсутствуют данные ItemShopping");
		}

		if (www_ISh != null)
			www_ISh.Dispose ();
		Debug.Log ("Player.Instance.CoinsBayList");

		// AchievementList has to be filled before the player achievements below, because each
		// player record is linked by searching this list.
		using (WrapperJson<Achievement> dataItemAchv = JsonUtility.FromJson<WrapperJson<Achievement>> (jsonBegin + www_Achv.text + jsonEnd)) {
			if (dataItemAchv.Items != null)
				Player.Instance.AchievementList.AddRange (dataItemAchv.Items);
			else
				Debug.LogError ("Отсутствуют данные Achievement");
		}

		if (www_Achv != null)
			www_Achv.Dispose ();
		Debug.Log ("Player.Instance.AchievementList");

		using (WrapperJson<Player.AchievementPlayer> tmpDataItemPlAchv = JsonUtility.FromJson<WrapperJson<Player.AchievementPlayer>> (jsonBegin + www_PlAchv.text + jsonEnd)) {
			// Each player record gets its Achievement reference from AchievementList by
			// AchievementId. Records with no matching achievement are logged and dropped, so
			// AchievementPlayerList can be shorter than the server's data. Unlike the other lists,
			// Items is used here without a null check.
			for (int i = 0; i < tmpDataItemPlAchv.Items.Length; i++) {
				Achievement achvFind = Player.Instance.AchievementList.Find (f => f.Id == tmpDataItemPlAchv.Items[i].AchievementId);
				if (achvFind != null) {
					tmpDataItemPlAchv.Items [i].Achievement = achvFind;
					Player.Instance.AchievementPlayerList.Add (tmpDataItemPlAchv.Items[i]);
				} else
					Debug.Log ("Ach is null");
			}
		}

		if (www_PlAchv != null)
			www_PlAchv.Dispose ();
		Debug.Log ("Player.Instance.AchievementPlayerList");

		using (WrapperJson<Player.PlayerRequest> dataItemPlRqst = JsonUtility.FromJson<WrapperJson<Player.PlayerRequest>> (jsonBegin + www_PlRqst.text + jsonEnd)) {
			if (dataItemPlRqst.Items != null)
				Player.Instance.PlayersRequest.AddRange (dataItemPlRqst.Items);
			else
				Debug.LogError ("Отсутствуют данные PlayerRequest");
		}
		if (www_PlRqst != null)
			www_PlRqst.Dispose ();
		Debug.Log ("Player.Instance.PlayersRequest");

		// Inventory menu parsing comes last because it looks up items in InventoryAll, which must
		// already be built above.
		using (WrapperJson<Player.InventoryMenuLoad> dataItemInvMenu = JsonUtility.FromJson<WrapperJson<Player.InventoryMenuLoad>> (jsonBegin + www_InvMenu.text + jsonEnd))
		using (WrapperJson<Player.InventoryMenuPlayer> dataItemInvMenuPl = JsonUtility.FromJson<WrapperJson<Player.InventoryMenuPlayer>> (jsonBegin + www_InvMenuPl.text + jsonEnd)) {
			// InventorysMenu gets one slot per menu definition, built from its Id and LevelOpen.
			// The player's rows for that slot then decide which inventory item goes into it.
			Player.Instance.InventorysMenu = new Player.InventoryMenu[dataItemInvMenu.Items.Length];
			for (int i = 0; i < dataItemInvMenu.Items.Length; i++) {
				Player.Instance.InventorysMenu [i] = new Player.InventoryMenu (dataItemInvMenu.Items [i].Id, dataItemInvMenu.Items [i].LevelOpen);
				for (int j = 0; j < dataItemInvMenuPl.Items.Length; j++) {
					if (dataItemInvMenu.Items [i].Id != dataItemInvMenuPl.Items [j].InventoryMenuId)
						continue;
					// For each player row that matches this slot, the InventoryAll entry with the
					// row's InventoryId is passed to SetInventory.
					for (int h = 0; h < Player.Instance.InventoryAll.Length; h++) {
						if (Player.Instance.InventoryAll [h].Id != dataItemInvMenuPl.Items [j].InventoryId)
							continue;
						Player.Instance.InventorysMenu [i].SetInventory (Player.Instance.InventoryAll [h]);
						// Every potion placed in a slot writes the single PotionDate field, so
						// with several potion slots the last one processed wins. An empty date
						// falls back to the current local time with a warning. Otherwise
						// DateTime.Parse reads the text in the current culture's format, which
						// matches what SaveInventoryMenu writes with ToString, and throws on text
						// it cannot read.
						if (Player.Instance.InventoryAll [h].Type == Player.InventoryType.HonorPotion ||
						    Player.Instance.InventoryAll [h].Type == Player.InventoryType.PowerPotion ||
						    Player.Instance.InventoryAll [h].Type == Player.InventoryType.StaminaPotion) {
							if (string.IsNullOrEmpty (dataItemInvMenuPl.Items [j].PotionDate)) {
								Player.Instance.PotionDate = DateTime.Now;
								Debug.LogWarning ("PotionDate is empty!");
							} else
								Player.Instance.PotionDate = DateTime.Parse (dataItemInvMenuPl.Items [j].PotionDate);
						}
						// AmuletGame is likewise one shared value, taken from the last amulet slot
						// processed and cast to int.
						if (Player.Instance.InventoryAll [h].Type == Player.InventoryType.MidasHandAmulet ||
						    Player.Instance.InventoryAll [h].Type == Player.InventoryType.MovieAmulet ||
						    Player.Instance.InventoryAll [h].Type == Player.InventoryType.TimeAmulet) {
							Player.Instance.AmuletGame = (int)dataItemInvMenuPl.Items [j].Value;
						}
					}
				}
			}
		}
		if (www_InvMenu != null)
			www_InvMenu.Dispose ();
		if (www_InvMenuPl != null)
			www_InvMenuPl.Dispose ();
		Debug.Log ("Player.Instance.InventorysMenu");

		Debug.Log ("---WaitForPlayer complete...");

		// This last step is reached only when every request succeeded and all parsing above
		// completed.
		Player.Instance.LoadUIManager.UpStep ();
	}

	/// <summary>
	/// Builds games, leaderboards, friend levels, quest prizes, NPCs and their quests from eight
	/// requests. As in WaitForPlayer, nothing is stored unless all of them succeed.
	/// </summary>
	IEnumerator WaitForData()
	{
		Debug.Log ("---WaitForData");
		// Here one step is counted before any request is sent, so this stage calls UpStep ten
		// times on success.
		Player.Instance.LoadUIManager.UpStep ();
		// The eight requests start together and download in parallel. They are awaited in a
		// different order from creation (quests before quest prizes), which only changes when each
		// step fires.
		WWW www_NPC = new WWW (Const.Web.UrlServer + "/GetNPC", null, Const.Web.Headers);
		WWW www_QstPr = new WWW (Const.Web.UrlServer + "/GetQuestPrize", null, Const.Web.Headers);
		WWW www_Qst = new WWW (Const.Web.UrlServer + "/GetQuests", null, Const.Web.Headers);
		WWW www_QstPl = new WWW (Const.Web.UrlServer + "/GetQuestPlayer?VKId=" + Player.Instance.VKId + StartLoad.Instance.PlTypeSecondParam, null, Const.Web.Headers);
		WWW www_Gms = new WWW (Const.Web.UrlServer + "/GetGames", null, Const.Web.Headers);
		WWW www_GmsPl = new WWW (Const.Web.UrlServer + "/GetGamePlayer?VKId=" + Player.Instance.VKId + StartLoad.Instance.PlTypeSecondParam, null, Const.Web.Headers);
        WWW www_GmTopPl = new WWW(Const.Web.UrlServer + "/GetAllGameTopPlayer?VKId=" + Player.Instance.VKId + StartLoad.Instance.PlTypeSecondParam, null, Const.Web.Headers);
        // The friends leaderboard fills the VKId parameter with whatever GetFriendsAppIds returns
        // instead of the player's own id.
        WWW www_FrPlLvl = new WWW(Const.Web.UrlServer + "/GetLevelTopPlayers?VKId=" + Player.Instance.GetFriendsAppIds() + StartLoad.Instance.PlTypeSecondParam, null, Const.Web.Headers);
        yield return www_NPC;
		Player.Instance.LoadUIManager.UpStep ();
		yield return www_Qst;
		Player.Instance.LoadUIManager.UpStep ();
		yield return www_QstPr;
		Player.Instance.LoadUIManager.UpStep ();
		yield return www_QstPl;
		Player.Instance.LoadUIManager.UpStep ();
		yield return www_Gms;
		Player.Instance.LoadUIManager.UpStep ();
		yield return www_GmsPl;
		Player.Instance.LoadUIManager.UpStep ();
		yield return www_GmTopPl;
		Player.Instance.LoadUIManager.UpStep ();
		yield return www_FrPlLvl;
		Player.Instance.LoadUIManager.UpStep ();

		// On any failure all eight error and URL pairs are logged and nothing below runs,
		// including the final UpStep.
		if (www_NPC.error != null || www_Qst.error != null || www_QstPr.error != null || www_QstPl.error != null || www_Gms.error != null || www_GmsPl.error != null || www_GmTopPl.error != null || www_FrPlLvl.error != null) {
			Debug.LogError (www_NPC.error + "\n" + www_NPC.url);
			Debug.LogError (www_Qst.error + "\n" + www_Qst.url);
			Debug.LogError (www_QstPr.error + "\n" + www_QstPr.url);
			Debug.LogError (www_QstPl.error + "\n" + www_QstPl.url);
			Debug.LogError (www_Gms.error + "\n" + www_Gms.url);
			Debug.LogError (www_GmsPl.error + "\n" + www_GmsPl.url);
			Debug.LogError (www_GmTopPl.error + "\n" + www_GmTopPl.url);
            Debug.LogError(www_FrPlLvl.error + "\n" + www_FrPlLvl.url);
            yield break;
		}

		// Every body is parsed into a SimpleJSON node here, so the data stays available after the
		// requests are disposed below.
		JSONNode jsonDataNPC = JSON.Parse (www_NPC.text);
		JSONNode jsonDataQst = JSON.Parse (www_Qst.text);
		JSONNode jsonDataQstPr = JSON.Parse (www_QstPr.text);
		JSONNode jsonDataQstPl = JSON.Parse (www_QstPl.text);

		JSONNode jsonDataGms = JSON.Parse (www_Gms.text);
		JSONNode jsonDataGmsPl = JSON.Parse (www_GmsPl.text);
		JSONNode jsonDataGmTopPl = JSON.Parse (www_GmTopPl.text);
        
		JSONNode jsonDataFrPlLvl = JSON.Parse(www_FrPlLvl.text);

        

        if (www_NPC != null)
			www_NPC.Dispose ();
		if (www_Qst != null)
			www_Qst.Dispose ();
		if (www_QstPr != null)
			www_QstPr.Dispose ();
		if (www_QstPl != null)
			www_QstPl.Dispose ();
		if (www_Gms != null)
			www_Gms.Dispose ();
		if (www_GmsPl != null)
			www_GmsPl.Dispose ();
		if (www_GmTopPl != null)
			www_GmTopPl.Dispose ();
        if (www_FrPlLvl != null)
            www_FrPlLvl.Dispose();
        

		// NPCs is sized to the NPC count now and filled in the last loop; quests are gathered per
		// NPC there.
		Player.Instance.NPCs = new NPC[jsonDataNPC.AsArray.Count];
		List<Quest> quests;
		List<Quest.QuestPrize> questPrizes = new List<Quest.QuestPrize> (jsonDataQstPr.AsArray.Count);

		List<Game> games = new List<Game>(jsonDataGms.AsArray.Count);
		Quest qst;
		Game gm;

		// A game starts with Enable true only when it is the first entry (i == 0), so a player
		// with no game rows has only the first game open. A player row with the same GameId then
		// overwrites Enable, Done, IsBack, Stars and Score, with the last matching row winning.
		// Example: for games 1, 2 and 3 plus one row saying game 2 is enabled, games 1 and 2 end
		// up open.
		for (int i = 0; i < jsonDataGms.AsArray.Count; i++) {
			gm = new Game (0, 0, jsonDataGms.AsArray [i] ["GameType"].Value, jsonDataGms.AsArray [i] ["ObjectTask"].AsInt, jsonDataGms.AsArray [i] ["In"].AsInt, false, false) {
				Id = jsonDataGms.AsArray [i] ["Id"].AsInt,
				Enable = i == 0
			};
			for (int k = 0; k < jsonDataGmsPl.AsArray.Count; k++) {
				if (gm.Id != jsonDataGmsPl.AsArray [k] ["GameId"].AsInt)
					continue;
				gm.Enable = jsonDataGmsPl.AsArray [k] ["Enable"].AsBool;
				gm.Done = jsonDataGmsPl.AsArray [k] ["Done"].AsBool;
				gm.IsBack = jsonDataGmsPl.AsArray [k] ["IsBack"].AsBool;
				gm.Stars = jsonDataGmsPl.AsArray [k] ["Stars"].AsInt;
				gm.Score = jsonDataGmsPl.AsArray [k] ["Score"].AsInt;
			}
			games.Add (gm);
		}
		// Games is replaced as a whole, in the server's order.
		Player.Instance.Games = games.ToArray ();
		Debug.Log ("Player.Instance.Games");

		// TopPlayers is rebuilt from scratch on each load, with one entry per leaderboard row
		// holding the raw Player string, GameId and Score.
		Player.Instance.TopPlayers = new List<Player.TopPl> (jsonDataGmTopPl.AsArray.Count);
		for (int i = 0; i < jsonDataGmTopPl.AsArray.Count; i++) {
			Player.Instance.TopPlayers.Add (new Player.TopPl {
				VkId = jsonDataGmTopPl.AsArray [i] ["Player"].Value,
				GameId = jsonDataGmTopPl.AsArray [i] ["GameId"].AsInt,
				Score = jsonDataGmTopPl.AsArray [i] ["Score"].AsInt
			});
		}
        Debug.Log("Player.Instance.TopPlayers");

		// add player Level for friends
		Player.TopPl tPL;
        // Each row is matched to the entry GetFriend returns for the row's Player value; rows with
        // no match are skipped, and a matched entry gets Level as a raw string. This has to run
        // after TopPlayers is rebuilt above.
        for (int i = 0; i < jsonDataFrPlLvl.AsArray.Count; i++)
        {
			tPL = Player.Instance.GetFriend(jsonDataFrPlLvl.AsArray[i]["Player"].Value);
			if (tPL == null)
				continue;
			tPL.Level = jsonDataFrPlLvl.AsArray[i]["Level"].Value;
		}
        Debug.Log("Friends player level");

        // Prizes are built before quests because each quest looks up its prize by PrizeId. A quest
        // whose PrizeId matches no prize gets a null Prize from List.Find.
        for (int i = 0; i < jsonDataQstPr.AsArray.Count; i++) {
			questPrizes.Add (new Quest.QuestPrize (jsonDataQstPr.AsArray [i] ["Experience"].AsInt, jsonDataQstPr.AsArray [i] ["Amount"].AsInt, jsonDataQstPr.AsArray [i] ["Type"].Value, jsonDataQstPr.AsArray [i] ["Id"].AsInt));
		}
		Debug.Log ("Player.Instance.QuestPrizes");

		// For each NPC, every quest row with the same NpcId becomes a Quest pointing back to that
		// NPC; quest rows whose NpcId matches no NPC are never created. The player's rows with the
		// same QuestId then set Complete, IsActive and Next, with the last match winning.
		for (int i = 0; i < jsonDataNPC.AsArray.Count; i++) {
			Player.Instance.NPCs [i] = new NPC (jsonDataNPC.AsArray [i] ["Type"].Value, jsonDataNPC.AsArray [i] ["MapXPos"].AsFloat);
			quests = new List<Quest> ();
			for (int j = 0; j < jsonDataQst.AsArray.Count; j++) {
				if (jsonDataNPC.AsArray [i] ["Id"].AsInt != jsonDataQst.AsArray [j] ["NpcId"].AsInt)
					continue;
				qst = new Quest {
					Id = jsonDataQst.AsArray [j] ["Id"].AsInt,
					Npc = Player.Instance.NPCs [i],
					Content = jsonDataQst.AsArray [j] ["Content"].Value,
					Cost = jsonDataQst.AsArray [j] ["Cost"].AsInt,
					IsDialog = jsonDataQst.AsArray [j] ["IsDialog"].AsBool,
					IsTraining = jsonDataQst.AsArray [j] ["IsTraining"].AsBool,
					GameOpen_Id = jsonDataQst.AsArray [j] ["GameOpen"].AsInt,
					GameComplete_Id = jsonDataQst.AsArray [j] ["GameComplete"].AsInt,
					Name = jsonDataQst.AsArray [j] ["Name"].Value,
					Prize = questPrizes.Find (f => f.Id == jsonDataQst.AsArray [j] ["PrizeId"].AsInt),
				    TaskContent = jsonDataQst.AsArray[j]["TaskContent"].Value
				};
				for (int k = 0; k < jsonDataQstPl.AsArray.Count; k++) {
					if (jsonDataQst.AsArray [j] ["Id"].AsInt != jsonDataQstPl.AsArray [k] ["QuestId"].AsInt)
						continue;
					qst.Complete = jsonDataQstPl.AsArray [k] ["Complete"].AsBool;
					qst.IsActive = jsonDataQstPl.AsArray [k] ["IsActive"].AsBool;
					qst.Next = jsonDataQstPl.AsArray [k] ["Next"].AsBool;
				}
				quests.Add (qst);
			}
			// QuestsArray is assigned even when empty, so an NPC without quests gets a zero-length
			// array.
			Player.Instance.NPCs [i].QuestsArray = quests.ToArray();
		}
		Debug.Log ("NPCs + Quests");

		Debug.Log ("---WaitForData complete...");
		Player.Instance.LoadUIManager.UpStep ();
	}

    /// <summary>
    /// Convert.ToInt32 throws FormatException when VKId or orderId is not numeric, or
    /// OverflowException when it is outside the int range, before any request is sent.
    /// </summary>
    public IEnumerator UpdateOrder_VK(string orderId)
    {
        WWW www_Order = new WWW(Const.Web.UrlServer + "/GetOrderHistory?userVKId=" + Convert.ToInt32(Player.Instance.VKId) + "&orderId=" + Convert.ToInt32(orderId) + StartLoad.Instance.PlTypeSecondParam, null, Const.Web.Headers);
        yield return www_Order;
        if (www_Order.error != null)
        {
            Debug.LogError(www_Order.error + "\n" + www_Order.url);
            yield return null;
        }

        // If parsing gives no node, the coroutine ends without granting anything.
        JSONNode jsonDataOrder = JSON.Parse(www_Order.text);
        if (jsonDataOrder == null)
            yield break;
        // An item is granted only when Status is exactly "chargeable" and IsPicked is false, and
        // only when ItemId names a known shop item; in every other case nothing changes.
        if (jsonDataOrder["Status"].Value == "chargeable" && !jsonDataOrder["IsPicked"].AsBool)
        {
            Player.ItemShopping iSh = Player.Instance.GetItemShopping(jsonDataOrder["ItemId"].AsInt);
            if (iSh != null)
            {
                // The form sends the order record back to the server field by field, with IsPicked
                // as the text that was read. The same fields go to Unity Analytics, and the item
                // id goes to the GAnalytics logger.
                WWWForm form = new WWWForm();
                form.AddField("Id", jsonDataOrder["Id"].AsInt);
                form.AddField("ItemId", jsonDataOrder["ItemId"].AsInt);
                form.AddField("UserVKId", jsonDataOrder["UserVKId"].AsInt);
                form.AddField("OrderId", jsonDataOrder["OrderId"].AsInt);
                form.AddField("Status", jsonDataOrder["Status"].Value);
                form.AddField("Date", jsonDataOrder["Date"].Value);
                form.AddField("IsPicked", jsonDataOrder["IsPicked"].Value);
                string eventCustom = "UpdateOrder";
                UnityEngine.Analytics.Analytics.CustomEvent(eventCustom, new Dictionary<string, object>
                {
                    { "Id", jsonDataOrder["Id"].AsInt },
                    { "ItemId", jsonDataOrder["ItemId"].AsInt },
                    { "UserVKId", jsonDataOrder["UserVKId"].AsInt },
                    { "OrderId", jsonDataOrder["OrderId"].AsInt },
                    { "Status", jsonDataOrder["Status"].Value },
                    { "Date", jsonDataOrder["Date"].Value },
                    { "IsPicked", jsonDataOrder["IsPicked"].Value }
                });
                VKManager.Instance.GAnalytics.LogEvent("Orders", "UpdateOrder", jsonDataOrder["ItemId"], 0);
                // The item is granted only after this post completes.
                WWW www_UpOrder = new WWW(Const.Web.UrlServer + "/UpdateOrderShopping?id=" + jsonDataOrder["Id"].AsInt, form);
                yield return www_UpOrder;
                // A "Hearth" item sets both maximum and current health to 10 and saves the player
                // immediately. Any other item adds Quantity and QuantitySecond to its linked
                // inventory objects, skipping links that are null, and broadcasts FlashBtnChest.
                // Example: a Quantity of 5 on an object holding 3 leaves 8.
                if (iSh.Item == "Hearth")
                {
                    Player.Instance.HealthMaxValue = 10;
                    Player.Instance.Health = 10;

                    Player.Instance.SrvConnect.SavePlayer();
                }
                else
                {
                    if (iSh.InventoryObject != null)
                        iSh.InventoryObject.Quantity += iSh.Quantity;
                    if (iSh.InventoryObjectSecond != null)
                        iSh.InventoryObjectSecond.Quantity += iSh.QuantitySecond;
                    Messenger.Broadcast(Const.EventType.FlashBtnChest.ToString());
                }
            }
        }
    }

	#region Save

	/// <summary>
	/// Posts a snapshot of the player's main stats and settings. The dates and volumes are sent as
	/// ToString text in the current culture, FirstLoad as 0 or 1, and GameDate as the local time of
	/// the save. It returns at once; several saves can be in flight together, and nothing orders
	/// them.
	/// </summary>
	public void SavePlayer()
	{
		WWWForm form = new WWWForm ();
		form.AddField ("VKId", Player.Instance.VKId);
		form.AddField ("ExperienceScore", Player.Instance.ExperienceScore);
		form.AddField ("Level", Player.Instance.Level);
		form.AddField ("Coins", Player.Instance.Coins);
		form.AddField ("Health", Player.Instance.Health);
		form.AddField ("HealthMax", Player.Instance.HealthMaxValue);
		form.AddField ("FortuneDate", Player.Instance.FortuneDate.ToString());
		form.AddField ("VolumeMusic", Player.Instance.VolumeMusic.ToString());
		form.AddField ("VolumeSound", Player.Instance.VolumeSound.ToString());
        form.AddField("MapXPosition", Player.Instance.MapXPosition.ToString());
		form.AddField ("FirstLoad", Convert.ToInt32 (Player.Instance.FirstLoad));
		form.AddField ("GameDate", DateTime.Now.ToString ());

		// The player's VKId goes into the URL path, and PlTypeFirstParam is added after it.
		WWW www = new WWW (Const.Web.UrlServer + "/UpdatePlayer/" + Player.Instance.VKId + StartLoad.Instance.PlTypeFirstParam, form);
		StartCoroutine (WaitForSave (www, "Player save"));
	}

	/// <summary>
	/// Sends Id as 0 and the three flags as "True"/"False" text from bool.ToString, whereas
	/// SavePlayer and SaveAchievementPlayer send their flags as 0 or 1. Each call also logs a
	/// QuestComplete analytics event, whatever the quest's state.
	/// </summary>
	public void SaveQuest(Quest quest)
	{
		WWWForm form = new WWWForm ();
		form.AddField ("Id", 0);
		form.AddField ("VKId", Player.Instance.VKId);
		form.AddField ("QuestId", quest.Id);
		form.AddField ("Complete", quest.Complete.ToString());
		form.AddField ("IsActive", quest.IsActive.ToString());
		form.AddField ("Next", quest.Next.ToString());
        string eventCustom = "QuestComplete";
        UnityEngine.Analytics.Analytics.CustomEvent(eventCustom, new Dictionary<string, object>
        {
            { "VKId", Player.Instance.VKId },
            { "QuestId", quest.Id },
            { "Complete", quest.Complete.ToString() },
            { "IsActive", quest.IsActive.ToString() },
            { "Next", quest.Next.ToString() }
        });
        VKManager.Instance.GAnalytics.LogEvent("Quests", "QuestComplete", Player.Instance.VKId, quest.Id);

        WWW www = new WWW (Const.Web.UrlServer + "/UpdateQuest" + StartLoad.Instance.PlTypeFirstParam, form);
		// In the log label, dialogs are named by Id and other quests by Name.
		StartCoroutine (WaitForSave (www, string.Format(quest.IsDialog? "Dialog {0} save" : "Quest {0} save", quest.IsDialog? quest.Id.ToString() : quest.Name)));
	}

	public void SaveGame(Game gm)
	{
		WWWForm form = new WWWForm ();
		form.AddField ("Id", 0);
		form.AddField ("VKId", Player.Instance.VKId);
		form.AddField ("GameId", gm.Id);
		form.AddField ("Enable", gm.Enable.ToString());
		form.AddField ("Done", gm.Done.ToString());
		form.AddField ("IsBack", gm.IsBack.ToString());
		// The Stars value sent is the higher of Player.CurrentStars and CurrentGame.Stars, not
		// gm.Stars, so a weaker replay does not lower the stored result; for example, 2 now
		// against 3 stored sends 3. This requires CurrentGame to be set.
		int starsHi = Player.Instance.CurrentStars > Player.Instance.CurrentGame.Stars ? Player.Instance.CurrentStars : Player.Instance.CurrentGame.Stars;
		form.AddField ("Stars", starsHi);
		form.AddField ("Score", gm.Score);
        string eventCustom = "LevelComplete";
        UnityEngine.Analytics.Analytics.CustomEvent(eventCustom, new Dictionary<string, object>
        {
            { "VKId", Player.Instance.VKId },
            { "GameId", gm.Id },
            { "Enable", gm.Enable.ToString() },
            { "Done", gm.Done.ToString() },
            { "IsBack", gm.IsBack.ToString() },
            { "Stars", starsHi },
            { "Score", gm.Score }
        });
        VKManager.Instance.GAnalytics.LogEvent("Levels", "LevelComplete", Player.Instance.VKId, gm.Id);

        WWW www = new WWW (Const.Web.UrlServer + "/UpdateGame" + StartLoad.Instance.PlTypeFirstParam, form);
		StartCoroutine (WaitForSave (www, string.Format ("Game {0}-{1} save", gm.Id, gm.Score)));

        // Ads are shown after saving any game whose Id is a multiple of 5 (5, 10, 15 and so on),
        // and also for Id 0.
        if (gm.Id % 5 == 0)
            Player.Instance.VKManager.ShowAds();
    }
        
	/// <summary>
	/// Does nothing for null. Quantity is sent as the item's current total, not as a change.
	/// </summary>
	public void SaveInventory(Player.InventoryObject invObj)
	{
		if (invObj == null)
			return;
		WWWForm form = new WWWForm ();
		form.AddField ("Id", 0);
		form.AddField ("VKId", Player.Instance.VKId);
		form.AddField ("InventoryId", invObj.Id);
		form.AddField ("Quantity", invObj.Quantity);
		WWW www = new WWW (Const.Web.UrlServer + "/UpdateInvObj" + StartLoad.Instance.PlTypeFirstParam, form);
		StartCoroutine (WaitForSave (www, string.Format ("Inventory {0}-{1} save", invObj.Type.ToString(), invObj.Quantity)));
	}

	public void SaveInventoryMenu(Player.InventoryMenu invMenu)
	{
		if (invMenu == null)
			return;
		WWWForm form = new WWWForm ();
		form.AddField ("Id", 0);
		form.AddField ("VKId", Player.Instance.VKId);
		form.AddField ("InventoryMenuId", invMenu.Id);
		// An empty slot sends an empty InventoryId and neither PotionDate nor Value. Potions also
		// send PotionDate in the ToString format that the load parses back with DateTime.Parse.
		// Amulets send AmuletGame, and every other item sends Value "0".
		if (invMenu.GetInventory () == null) {
			form.AddField ("InventoryId", "");
		} else {
			form.AddField ("InventoryId", invMenu.GetInventory ().Id);
			if (invMenu.GetInventory ().Type == Player.InventoryType.HonorPotion ||
			    invMenu.GetInventory ().Type == Player.InventoryType.PowerPotion ||
			    invMenu.GetInventory ().Type == Player.InventoryType.StaminaPotion) {
				form.AddField ("PotionDate", Player.Instance.PotionDate.ToString());
			}
			if (invMenu.GetInventory ().Type == Player.InventoryType.MidasHandAmulet ||
			    invMenu.GetInventory ().Type == Player.InventoryType.MovieAmulet ||
			    invMenu.GetInventory ().Type == Player.InventoryType.TimeAmulet) {
				form.AddField ("Value", Player.Instance.AmuletGame);
			} else {
				form.AddField ("Value", "0");
			}
		}
		WWW www = new WWW (Const.Web.UrlServer + "/UpdateInvMenu" + StartLoad.Instance.PlTypeFirstParam, form);
		StartCoroutine (WaitForSave (www, string.Format ("Inventory menu {0} save", invMenu.Id.ToString())));
	}

	/// <summary>
	/// Save and delete build the same form and differ only in endpoint and log label. No VKId field
	/// is sent; the record is identified by PlayerId, PlayerRequestId and Type.
	/// </summary>
	public void SavePlayerRequest(Player.PlayerRequest plRqst)
	{
		WWWForm form = new WWWForm ();
		form.AddField ("Id", 0);
		form.AddField ("PlayerId", plRqst.PlayerId);
		form.AddField ("PlayerRequestId", plRqst.PlayerRequestId);
		form.AddField ("Type", plRqst.Type);
		form.AddField ("Done", plRqst.Done.ToString());
		WWW www = new WWW (Const.Web.UrlServer + "/UpdatePlayerRequest" + StartLoad.Instance.PlTypeFirstParam, form);
		StartCoroutine (WaitForSave (www, string.Format ("PlayerRequest {0}:{1}-{2} save", plRqst.PlayerId.ToString(), plRqst.PlayerRequestId.ToString(), plRqst.Type)));
	}

	public void DeletePlayerRequest(Player.PlayerRequest plRqst)
	{
		WWWForm form = new WWWForm ();
		form.AddField ("Id", 0);
		form.AddField ("PlayerId", plRqst.PlayerId);
		form.AddField ("PlayerRequestId", plRqst.PlayerRequestId);
		form.AddField ("Type", plRqst.Type);
		form.AddField ("Done", plRqst.Done.ToString());
		WWW www = new WWW (Const.Web.UrlServer + "/DeletePlayerRequest" + StartLoad.Instance.PlTypeFirstParam, form);
		StartCoroutine (WaitForSave (www, string.Format ("PlayerRequest {0}:{1}-{2} delete", plRqst.PlayerId, plRqst.PlayerRequestId, plRqst.Type)));
	}

	/// <summary>
	/// Unlike the other saves, this sends the record's own Id and sends Done as 0 or 1. Achievement
	/// must be non-null; the load sets it on every record it keeps.
	/// </summary>
	public void SaveAchievementPlayer(Player.AchievementPlayer achvPl)
	{
		WWWForm form = new WWWForm ();
		form.AddField ("Id", achvPl.Id);
		form.AddField ("VKId", Player.Instance.VKId);
		form.AddField ("AchievementId", achvPl.Achievement.Id);
		form.AddField ("Quantity", achvPl.Quantity);
		form.AddField ("Done", Convert.ToInt32 (achvPl.Done));
		Debug.Log ("UpdatePlayerAchievement " + achvPl.Achievement.Type + "id " + achvPl.Achievement.Id + " is " + achvPl.Done);
		WWW www = new WWW (Const.Web.UrlServer + "/UpdatePlayerAchievement" + StartLoad.Instance.PlTypeFirstParam, form);
		StartCoroutine (WaitForSave (www, "UpdatePlayerAchievement: " + achvPl.Achievement.Type));
	}

	/// <summary>
	/// Shared completion handler for all saves. It waits for the post, logs the message on success
	/// or the error and URL on failure, and disposes the request either way; callers get no result
	/// back, and nothing is retried.
	/// </summary>
	IEnumerator WaitForSave(WWW www, string message)
	{
		yield return www;
		if (www.error == null)
			Debug.Log (message);
		else {
			Debug.LogError (www.error + "\n" + www.url);
		}
		www.Dispose ();
	}
	#endregion

	void Update ()
	{
		// Escape is checked every frame. In a scene whose name contains "level_" (compared in
		// lower case), the current game is flagged IsBack and the Map scene loads; in any other
		// scene the application quits.
		if (Input.GetKeyUp (KeyCode.Escape)) {
			if (Application.loadedLevelName.ToLower ().Contains ("level_")) {
				Player.Instance.CurrentGame.IsBack = true;
				SceneManager.LoadScene (Const.Scenes.Map);
			} else {
				Application.Quit ();
			}
		}
	}
}
