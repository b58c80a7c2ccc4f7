/*
 * Drags a 32×32 copy of this item's image across the nearest parent Canvas. OnBeginDrag creates
 * the icon, OnDrag moves it to the pointer and OnEndDrag destroys it. The last two do nothing when
 * no icon was made.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;

[RequireComponent(typeof(Image))]
public class DragMe : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private GameObject m_DraggingIcon;
    private RectTransform m_DraggingPlane;

    public void OnBeginDrag(PointerEventData eventData)
    {
        var canvas = FindInParents<Canvas>(gameObject);
        InventoryObjectPrefab invObj = GetComponent<InventoryObjectPrefab>();
        // With no canvas or a quantity of 0, no icon is made, so OnDrag and OnEndDrag see null and
        // skip.
        if (canvas == null || invObj.InventoryObject.Quantity == 0)
            return;

        m_DraggingIcon = new GameObject("icon");
        m_DraggingIcon.transform.SetParent(canvas.transform, false);
        m_DraggingIcon.transform.SetAsLastSibling();
        var image = m_DraggingIcon.AddComponent<Image>();
        // IgnoreRaycast keeps the icon from catching the pointer itself, so the slot under it
        // still receives the drop.
        m_DraggingIcon.AddComponent<IgnoreRaycast>();
        image.sprite = GetComponent<Image>().sprite;
        image.GetComponent<RectTransform>().sizeDelta = new Vector2(32, 32);
        m_DraggingPlane = transform as RectTransform;
        SetDraggedPosition(eventData);
    }

    public void OnDrag(PointerEventData data)
    {
        if (m_DraggingIcon != null)
            SetDraggedPosition(data);
    }

    private void SetDraggedPosition(PointerEventData data)
    {
        var rt = m_DraggingIcon.GetComponent<RectTransform>();
        Vector3 globalMousePos;
        // Projects the screen point onto this item's own rectangle plane; when the point can't be
        // mapped, the icon stays where it was.
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(m_DraggingPlane, data.position, data.pressEventCamera, out globalMousePos))
        {
            rt.position = globalMousePos;
            rt.rotation = m_DraggingPlane.rotation;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (m_DraggingIcon != null)
        {
            Destroy(m_DraggingIcon);
        }
    }

    /// <summary>
    /// Checks go itself before walking up its parents; returns null when go is null or no ancestor
    /// has a T.
    /// </summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return default(T);

        var comp = go.GetComponent<T>();

        if (comp != null)
            return comp;

        Transform t = go.transform.parent;
        while (t != null && comp == null)
        {
            comp = t.gameObject.GetComponent<T>();
            t = t.parent;
        }
        return comp;
    }
}
