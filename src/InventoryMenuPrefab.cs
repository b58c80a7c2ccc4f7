using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An equipment slot (1-7; 6 holds potions, 7 amulets): its item, and a lock until its level.
/// </summary>
public class InventoryMenuPrefab : MonoBehaviour {

	public int Number;
	// Marks a picked skill in a match (Skill toggles it).
	public GameObject Img_Border;
	public Image Img_Item;
	public GameObject Img_Lock;

	public Player.InventoryMenu InventoryMenu {
		get { return Player.Instance.GetInventoryMenu (Number); }
	}

	public bool IsPotion {
		get { return Number == 6; }
	}

	public bool IsAmulet {
		get { return Number == 7; }
	}

	void OnEnable () {
		Messenger<Player.InventoryMenu>.AddListener (Const.EventType.OnChangeInventoryMenu.ToString (), OnChangeMenu);
		UpdateView ();
	}

	void OnDisable () {
		Messenger<Player.InventoryMenu>.RemoveListener (Const.EventType.OnChangeInventoryMenu.ToString (), OnChangeMenu);
	}

	void OnChangeMenu (Player.InventoryMenu menu) {
		if (menu == InventoryMenu)
			UpdateView ();
	}

	void UpdateView () {
		Player.InventoryMenu menu = InventoryMenu;
		// Nothing to show before the slots are loaded.
		if (menu == null) return;
		Player.InventoryObject item = menu.GetInventory ();
		Img_Item.gameObject.SetActive (item != null);
		if (item != null)
			Img_Item.sprite = item.Sprite;
		Img_Lock.SetActive (menu.LevelOpen > Player.Instance.Level);
	}
}
