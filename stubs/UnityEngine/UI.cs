// Stand-in for Unity's UI (uGUI: UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events, Canvas and
// CanvasGroup): the UI components hold their state (colour, text, fill, alpha, interactable, listeners) and invoke
// their listeners; nothing is drawn. A test or the start plays the user by sending pointer events to a component
// (ExecuteEvents.Execute or the handler methods). Part of the plain .NET stand-in for Unity.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight }

    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }

        public float scaleFactor { get; set; } = 1f;

        public Camera worldCamera { get; set; }

        public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
    }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        [NonSerialized] private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { _listeners.Add(call); }

        public void Invoke()
        {
            foreach (UnityAction listener in _listeners.ToArray())
                listener();
        }
    }

    public class UnityEvent<T0>
    {
        [NonSerialized] private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> listener in _listeners.ToArray())
                listener(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 delta { get; set; }
    }

    public interface IEventSystemHandler { }

    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }

    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }

    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }

    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }

    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

    /// <summary>Sends an event to the handlers on a GameObject, as the EventSystem does for a user's touch.</summary>
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, e) => h.OnPointerClick((PointerEventData)e);

        /// <summary>Calls every enabled handler of that kind on the active object; false if there is none.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy)
                return false;
            bool handled = false;
            foreach (T handler in target.GetComponents<T>())
            {
                var behaviour = handler as Behaviour;
                if (behaviour != null && !behaviour.enabled)
                    continue;
                functor(handler, eventData);
                handled = true;
            }
            return handled;
        }
    }

    /// <summary>Receives every pointer, drag, selection and navigation event; subclasses override what they need.</summary>
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IPointerEnterHandler,
        IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public virtual void OnPointerEnter(PointerEventData eventData) { }

        public virtual void OnPointerExit(PointerEventData eventData) { }

        public virtual void OnDrag(PointerEventData eventData) { }

        public virtual void OnDrop(PointerEventData eventData) { }

        public virtual void OnPointerDown(PointerEventData eventData) { }

        public virtual void OnPointerUp(PointerEventData eventData) { }

        public virtual void OnPointerClick(PointerEventData eventData) { }

        public virtual void OnSelect(BaseEventData eventData) { }

        public virtual void OnDeselect(BaseEventData eventData) { }

        public virtual void OnScroll(PointerEventData eventData) { }

        public virtual void OnMove(AxisEventData eventData) { }

        public virtual void OnUpdateSelected(BaseEventData eventData) { }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }

        public virtual void OnBeginDrag(PointerEventData eventData) { }

        public virtual void OnEndDrag(PointerEventData eventData) { }

        public virtual void OnSubmit(BaseEventData eventData) { }

        public virtual void OnCancel(BaseEventData eventData) { }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private Color _color = Color.white;

        public virtual Color color
        {
            get { return _color; }
            set { _color = value; }
        }

        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform { get { return (RectTransform)transform; } }

        /// <summary>Fills the mesh the graphic draws: nothing is drawn here, so nothing is filled.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) { }
    }

    /// <summary>The vertices of a graphic's mesh; nothing is drawn here, so it holds none.</summary>
    public class VertexHelper
    {
        public void Clear() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        private float _fillAmount = 1f;

        public Sprite overrideSprite { get; set; }

        public float fillAmount
        {
            get { return _fillAmount; }
            set { _fillAmount = Mathf.Clamp01(value); }
        }
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";

        public TextAnchor alignment { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEngine.Events.UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && isActiveAndEnabled)
                onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEngine.Events.UnityEvent<bool> { }

        private bool _isOn;

        public ToggleEvent onValueChanged { get; } = new ToggleEvent();

        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value)
                    return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && isActiveAndEnabled)
                isOn = !isOn;
        }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        private float _horizontal, _vertical;

        public bool horizontal { get; set; } = true;

        public bool vertical { get; set; } = true;

        public float horizontalNormalizedPosition
        {
            get { return _horizontal; }
            set { _horizontal = Mathf.Clamp01(value); }
        }

        public float verticalNormalizedPosition
        {
            get { return _vertical; }
            set { _vertical = Mathf.Clamp01(value); }
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (horizontal)
                horizontalNormalizedPosition -= eventData.delta.x / Screen.width;
            if (vertical)
                verticalNormalizedPosition -= eventData.delta.y / Screen.height;
        }

        public virtual void OnEndDrag(PointerEventData eventData) { }

        public virtual void OnScroll(PointerEventData eventData) { }
    }

    public class CanvasScaler : UIBehaviour
    {
    }
}
