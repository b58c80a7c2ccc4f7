/*
 * Serializable sale offer data; its shop entry and two inventory items are resolved from the
 * Player singleton on every read, by ItemShoppingType, InventoryId and InventorySecondId.
 */
using System;
using DaldeVan.Localization;

[Serializable]
public class ActionGame {
	public int Id;
	public string Name;
	public string ItemShoppingType;
	public int Level;
	public int InventoryId;
	public int Quantity;
	public int Cost;
	public int InventorySecondId;
	public int QuantitySecond;

	public Player.ItemShopping ItemShopping{
		get { return  Player.Instance.GetItemShopping(this.ItemShoppingType);}
	}

	public Player.InventoryObject InventoryObject{ 
		get {return Player.Instance.GetInventoryObject (this.InventoryId);}
	}

	public Player.InventoryObject InventoryObjectSecond{
		get{ return Player.Instance.GetInventoryObject (this.InventorySecondId);}
	}
}
