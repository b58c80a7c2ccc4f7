// Stand-in for Unity's UnityEngine.UI widgets and UnityEngine.Events (engine not available here):
// Graphic, Image, Text, Button (onClick, interactable, image), Slider; UnityEvent and UnityAction.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
        internal List<Delegate> calls = new List<Delegate>();

        // A copy for a clone: listeners on objects of the cloned hierarchy move to their counterparts.
        internal UnityEventBase CloneWith(Func<object, object> remap)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.calls = calls.ConvertAll(d => d.Target is Object t && remap(t) is object n && !ReferenceEquals(n, t)
                ? Delegate.CreateDelegate(d.GetType(), n, d.Method) : d);
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke()
        {
            foreach (UnityAction a in calls.ToArray()) a();
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        float fill = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public FontStyle fontStyle { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        Graphic target;
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get => target ? target : target = GetComponent<Graphic>(); set => target = value; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // As Unity's event system does, a listener's exception is logged and the click ends there.
        public void OnPointerClick(PointerEventData eventData)
        {
            // Only the button's own flag is checked here; Unity's Button also refuses the click
            // when a parent CanvasGroup is not interactable.
            if (eventData.button != PointerEventData.InputButton.Left || !isActiveAndEnabled || !interactable) return;
            try { onClick.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class Slider : Selectable
    {
        /// <summary>
        /// The minimum is fixed at zero with no setter in this stub, unlike Unity's Slider, whose
        /// minValue can be set.
        /// </summary>
        float min, max = 1f, current;
        public float maxValue { get => max; set { max = value; this.value = current; } }
        public float value { get => current; set => current = Mathf.Clamp(value, min, max); }
    }
}
