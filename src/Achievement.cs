/*
 * Serializable achievement record whose string Type is mapped to the AchievementType enum on every
 * read, and whose reward item is looked up through the Player singleton by InventoryId.
 */
using UnityEngine;
using System;

public enum AchievementType
{
	TimeInGame,
	FriendsInGame,
	GetStars,
	DestroyFiveCube,
	DestroyCubeInGame,
	None
}

[Serializable]
public class Achievement{
	public int Id;
	public string Name;
	public string Description;
	public string Type;
	public AchievementType AchievementType{
		get {
			// Matching is exact and case-sensitive; any unrecognised or null Type falls through to
			// None.
			switch (Type) {
			case "TimeInGame":
				return global::AchievementType.TimeInGame;

			case "FriendsInGame":
				return global::AchievementType.FriendsInGame;

			case "GetStars":
				return global::AchievementType.GetStars;

			case "DestroyFiveCube":
				return global::AchievementType.DestroyFiveCube;

			case "DestroyCubeInGame":
				return global::AchievementType.DestroyCubeInGame;

			case "None":
			default:
				return global::AchievementType.None;

			}
		}
	}
	public int State;
	public int Quantity;
	public int InventoryId;
	public int Price;

	public Player.InventoryObject InventoryObject{ 
		get {return Player.Instance.GetInventoryObject (this.InventoryId);}
	}
}
