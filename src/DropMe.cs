/*
 * Acts as an inventory menu slot that accepts dragged items. Pointer enter and exit tint
 * containerImage while something with an Image is being dragged. OnDrop restores the tint, reads
 * the dragged object's InventoryObjectPrefab, checks level and item kind, adjusts quantities and
 * Player timers, then assigns the item to the parent's InventoryMenuPrefab. InvObjectPref is
 * refreshed only on drop, through GetDropSprite.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;

public class DropMe : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
    public Image containerImage;
    public Image receivingImage;
    public Color highlightColor = Color.yellow;
    /// <summary>
    /// Captured from containerImage on each enable, so pointer exit and drop return to whatever
    /// colour the image had then.
    /// </summary>
    private Color normalColor;

    private InventoryObjectPrefab InvObjectPref;
    private InventoryMenuPrefab InvMenuPref;

    public void OnEnable()
    {
        if (containerImage != null)
            normalColor = containerImage.color;

        InvMenuPref = transform.parent.GetComponent<InventoryMenuPrefab>();
    }

    public void OnDrop(PointerEventData data)
    {
        containerImage.color = normalColor;

        if (receivingImage == null)
            return;

        // Passing true makes GetDropSprite refresh InvObjectPref from the dragged object before
        // the checks below use it.
        Sprite dropSprite = GetDropSprite(data, true);
        if (dropSprite != null && InvObjectPref != null)
        {
            // The drop is rejected when the slot's LevelOpen is above the player's level or the
            // item has no quantity left.
            if (InvMenuPref.InventoryMenu.LevelOpen > Player.Instance.Level || InvObjectPref.InventoryObject.Quantity == 0)
                return;

            // Kind rules, taken in turn: a plain item goes only to a plain slot, an amulet or
            // potion only to an amulet or potion slot, and an amulet and a potion may not take
            // each other's slot. For example, an amulet dropped on a potion slot passes the second
            // check and stops at the third.
            if (!InvObjectPref.IsAmulet && !InvObjectPref.IsPotion)
            {
                if (InvMenuPref.IsPotion || InvMenuPref.IsAmulet) return;
            }
            if (InvObjectPref.IsAmulet || InvObjectPref.IsPotion)
            {
                if (!InvMenuPref.IsPotion && !InvMenuPref.IsAmulet) return;
            }
            if ((InvObjectPref.IsAmulet && InvMenuPref.IsPotion) ||
                (InvObjectPref.IsPotion && InvMenuPref.IsAmulet))
            {
                return;
            }

            Player.Instance.DeleteCloneInInventoryInMenu(InvObjectPref.InventoryType);
            var invMenu = Player.Instance.FindInventoryInMenu(InvObjectPref.InventoryType);
            // When another menu slot already holds this item type, and this slot holds a different
            // item, that slot's stock drops by one. A potion also sets PotionDate a day ahead and
            // starts the timer, and an amulet sets AmuletGame to 10. An amulet or potion also
            // costs this slot's current item one unit.
            if (invMenu != null)
            {
                if (!InvObjectPref.IsAmulet || !InvObjectPref.IsPotion)
                {
                    if (InvMenuPref.InventoryMenu.GetInventory() != InvObjectPref.InventoryObject)
                    {
                        if (InvObjectPref.IsPotion)
                        {
                            invMenu.GetInventory().Quantity -= 1;
                            Player.Instance.PotionDate = System.DateTime.Now.AddDays(1.0d);
                            Player.Instance.Start_PotionTime();
                        }
                        if (InvObjectPref.IsAmulet)
                        {
                            invMenu.GetInventory().Quantity -= 1;
                            Player.Instance.AmuletGame = 10;
                        }
                        if (InvMenuPref.InventoryMenu.GetInventory() != null)
                        {
                            if (InvObjectPref.IsAmulet || InvObjectPref.IsPotion)
                            {
                                InvMenuPref.InventoryMenu.GetInventory().Quantity -= 1;
                            }
                        }
                    }
                }
                else
                {
                    invMenu.SetInventory(null);
                }
            }
            else
            {
                if (InvObjectPref.IsAmulet || InvObjectPref.IsPotion)
                {
                    if (InvMenuPref.InventoryMenu.GetInventory() != InvObjectPref.InventoryObject)
                    {
                        if (InvObjectPref.IsPotion)
                        {
                            Player.Instance.PotionDate = System.DateTime.Now.AddDays(1.0d);
                            Player.Instance.Start_PotionTime();
                        }
                        if (InvObjectPref.IsAmulet)
                        {
                            Player.Instance.AmuletGame = 10;
                        }
                        if (InvMenuPref.InventoryMenu.GetInventory() != null)
                        {
                            if (InvObjectPref.IsAmulet || InvObjectPref.IsPotion)
                            {
                                InvMenuPref.InventoryMenu.GetInventory().Quantity -= 1;
                            }
                        }
                    }
                }
            }

            // Dropping an object on the slot that already holds it still costs one unit before it
            // is reassigned.
            if (InvMenuPref.InventoryMenu.GetInventory() == InvObjectPref.InventoryObject)
            {
                InvMenuPref.InventoryMenu.GetInventory().Quantity -= 1;
            }
            InvMenuPref.InventoryMenu.SetInventory(InvObjectPref.InventoryObject);
        }
    }

    public void OnPointerEnter(PointerEventData data)
    {
        if (containerImage == null)
            return;

        Sprite dropSprite = GetDropSprite(data, false);
        if (dropSprite != null)
            containerImage.color = highlightColor;
    }

    public void OnPointerExit(PointerEventData data)
    {
        if (containerImage == null)
            return;

        containerImage.color = normalColor;
    }

    /// <summary>
    /// Returns null when nothing is dragged or the dragged object has no Image; a null result means
    /// no highlight and no drop.
    /// </summary>
    private Sprite GetDropSprite(PointerEventData data, bool getIop=false)
    {
        var originalObj = data.pointerDrag;
        if (originalObj == null)
            return null;

        var image = originalObj.GetComponent<Image>();
        if (image == null)
            return null;

        if (getIop)
            InvObjectPref = originalObj.GetComponent<InventoryObjectPrefab>();

        return image.sprite;
    }
}
