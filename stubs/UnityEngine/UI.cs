// Stand-in for the Unity engine, not Unity itself: UnityEvent, the pointer event interfaces and the
// UI components src/ uses. Nothing is drawn; the host calls the handlers (example/ does it for
// typed commands).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveListener(UnityAction call) { calls.Remove(call); }
        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray()) call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 delta;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Start() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Selectable : UIBehaviour { }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class Slider : Selectable
    {
        /// <summary>
        /// A plain field in this stub; setting Unity's Slider.value clamps it to minValue and
        /// maxValue and raises onValueChanged.
        /// </summary>
        public float value;
    }

    public class ScrollRect : UIBehaviour, IDragHandler, IEndDragHandler
    {
        public RectTransform content;

        public virtual void OnDrag(PointerEventData eventData)
        {
            // Adds the pointer delta straight to the content, with no horizontal or vertical lock
            // and no bounds, both of which Unity's ScrollRect applies.
            if (content) SetContentAnchoredPosition(content.anchoredPosition + eventData.delta);
        }

        // The content springs back at once, where Unity's elastic scroll eases it back.
        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (content) SetContentAnchoredPosition(Vector2.zero);
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            content.anchoredPosition = position;
        }
    }
}
