/*
 * Shared constants: scene and level names, ad settings, server URL and request headers, plus enums
 * for event names, social platform and popup kinds.
 */
using System;
using System.Collections.Generic;
public class Const {

	public class Scenes{
		public const string Loading = "PreLoad";
		public const string Map = "Map";
		public const string Match = "Match";
	}

	public class Levels{
		public const string Level_ = "Level_";
	}


	public class Ads{
		public static string GameId = "YOUR_UNITY_ADS_GAME_ID";

		public static bool TestMode = true;
	}

	public class Web{
		public static string UrlServer {
			get {
				// The GAME_SERVER_URL environment variable overrides the built-in address when
				// set; it is read again on every access.
				return Environment.GetEnvironmentVariable ("GAME_SERVER_URL") ?? "http://game-server.example:49863/api/Players";
			}
		}

		public static readonly int MaxCountFriends = 1;

		public static Dictionary<string , string> Headers = new Dictionary<string, string> () {
			{ "Content-Type", "application/json" }
		};
	}

	/// <summary>
	/// Members are used by name through ToString() as message keys, as in ActionPopup and
	/// ActionPrefab, so renaming one changes its key.
	/// </summary>
	public enum EventType {
		OnChangeNamePlayer,
		OnChangeLevel,
		OnChangeHealth,
		OnChangeExperience,
		OnChangeCoin,

		OnChangeInventoryMenu,
		OnChangeInventoryQuantity_Menu,
		OnChangeInventoryQuantity,
		AdQuestIcon,
		UpdateQuestIcons,
		UpdateLevelIcons,
		ShowPopupFromButton,
		FadeMap,
		ShowPopup,
		ClosePopup,
		ShowQuest,
		CloseQuest,
		QuestGetPrize,
		BayQuest,
		ShowDialog,
		CloseDialog,
		ShowLevel,
		ShowLevelLose,
		UpdateForNPC,
		OnChangePotionTime,
		ChangeActionTime,
		UpdateHeroPosition,
		FlashBtnChest,
	}
	public enum PlType{
		vk,
		ok,
		gplay,
		none
	}
		



public enum PopupType
{
		None,
		Options,
		Inventory,
		Achievements,
		LFR,
		Bonus,
		Gift,
		Quest,
		Health,
		BayCoin,
		BayHealth,
		NoLife,
		Fortune,
		SkillDescription
}
}
