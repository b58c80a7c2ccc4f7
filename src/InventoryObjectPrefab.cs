/*
 * Shows one inventory type's item. On enable it redraws and subscribes to quantity-change
 * broadcasts, then redraws whenever a broadcast item has the same type, until it is disabled. The
 * sprite goes on this object's own Image and the count on Lbl_Quantity.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An item in the inventory window: its sprite on this object's Image and its quantity.
/// </summary>
public class InventoryObjectPrefab : MonoBehaviour {

	public Player.InventoryType InventoryType;
	public Text Lbl_Quantity;

	/// <summary>
	/// The item is looked up afresh on every read.
	/// </summary>
	public Player.InventoryObject InventoryObject {
		get { return Player.Instance.GetInventoryObject (InventoryType); }
	}

	public bool IsPotion {
		get {
			return InventoryType == Player.InventoryType.StaminaPotion
				|| InventoryType == Player.InventoryType.PowerPotion
				|| InventoryType == Player.InventoryType.HonorPotion;
		}
	}

	public bool IsAmulet {
		get {
			return InventoryType == Player.InventoryType.MidasHandAmulet
				|| InventoryType == Player.InventoryType.TimeAmulet
				|| InventoryType == Player.InventoryType.MovieAmulet;
		}
	}

	void OnEnable () {
		Messenger<Player.InventoryObject>.AddListener (Const.EventType.OnChangeInventoryQuantity.ToString (), OnChangeQuantity);
		UpdateView ();
	}

	void OnDisable () {
		Messenger<Player.InventoryObject>.RemoveListener (Const.EventType.OnChangeInventoryQuantity.ToString (), OnChangeQuantity);
	}

	void OnChangeQuantity (Player.InventoryObject obj) {
		if (obj.Type == InventoryType)
			UpdateView ();
	}

	void UpdateView () {
		Player.InventoryObject obj = InventoryObject;
		// Nothing to show before the player's items are loaded.
		if (obj == null) return;
		GetComponent<Image> ().sprite = obj.Sprite;
		Lbl_Quantity.text = obj.Quantity.ToString ();
	}
}
