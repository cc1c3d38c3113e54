/*
 * Turns Unity EventSystem callbacks on a UI object into C# events that pass the sending control
 * and the event data. Each handler calls the EventTrigger base first, then raises its events only
 * while the component is enabled. Pointer down, up and click are also raised through static events
 * shared by every instance. A pointer down arms a tap-and-hold timer that Update advances each
 * frame; pointer up, the start of a drag, or the hold firing disarms it. A started drag marks the
 * control so later clicks are ignored, and a linked ScrollRect, if set, is sent the drag and
 * scroll events so the list still scrolls.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


namespace TaldeNor.UI
{
    /// <summary>
    /// Action ids stored per control for down, up and click; this class only stores them and never
    /// reads them to decide anything, and None, the first value, is what an unset field holds.
    /// </summary>
    public enum ButtonActionId
    {
        None,
        // Example actions
        Back,
        Play,
        Settings,
        Sound,
        Continue,

        // Flow Actions
        SelectIdioma,
        SelectIdade,

        // Menu Actions
        Menu1,
        Menu2,
        Menu3,
        Desafio,
        Historia,
        Cartoon,
        About,
        Salve,
        Continuar,

        // Dialog actions
        Help,
        Confirm,
        Cancel,
        Quit,
        Reset,
        Enabled,
        Disabled,
        Vibration,
        ShowIntro,

        //Header actions
        CloseApp,

        // Game sounds
        Button,
        ButtonBack,
        ButtonChangeScreen,
        ButtonEnterVs,
        ButtonSelection,
        ButtonBuy,
        ButtonStartRace
    }

    /// <summary>
    /// Only down, up, click, tap-and-hold, enter and exit are exposed here; the drag, drop,
    /// selection and submit events exist only on ControlInput.
    /// </summary>
    public interface IControlInput
    {

        GameObject GameObject { get; }

        object Tag { get; set; }

        bool Enabled { get; set; }

        ButtonActionId ActionOnDown { get; set; }

        ButtonActionId ActionOnUp { get; set; }

        ButtonActionId ActionOnClick { get; set; }

        float TapAndHoldDuration { get; set; }

        event OnInputDownDelegate OnInputDownEvent;

        event OnInputUpDelegate OnInputUpEvent;

        event OnInputClickDelegate OnInputClickEvent;

        event OnInputTapAndHoldDelegate OnInputTapAndHoldEvent;

        event OnInputEnterDelegate OnInputEnterEvent;

        event OnInputExitDelegate OnInputExitEvent;

    }

    /// <summary>
    /// Every delegate passes the control that raised the event, so one handler can serve many
    /// controls and tell them apart.
    /// </summary>
    public delegate void OnInputDownDelegate(IControlInput controlInput, PointerEventData eventData);

    public delegate void OnInputUpDelegate(IControlInput controlInput, PointerEventData eventData);

    public delegate void OnInputClickDelegate(IControlInput controlInput, PointerEventData eventData);

    public delegate void OnInputTapAndHoldDelegate(IControlInput controlInput, PointerEventData eventData);

    public delegate void OnInputEnterDelegate(IControlInput controlInput, PointerEventData eventData);

    public delegate void OnInputExitDelegate(IControlInput controlInput, PointerEventData eventData);

    public delegate void OnBeginDragDelegate(IControlInput controlInput, PointerEventData eventData);

    public delegate void OnDragDelegate(IControlInput controlInput, PointerEventData eventData);

    public delegate void OnEndDragDelegate(IControlInput controlInput, PointerEventData eventData);

    public delegate void OnDropDelegate(IControlInput controlInput, PointerEventData eventData);

    /// <summary>
    /// These two take BaseEventData because EventTrigger's OnUpdateSelected and OnSubmit receive no
    /// pointer data.
    /// </summary>
    public delegate void OnUpdateSelectedDelegate(IControlInput controlInput, BaseEventData eventData);

    public delegate void OnSubmitDelegate(IControlInput controlInput, BaseEventData eventData);

    /// <summary>
    /// Send interaction events to the ScreenController (via ScreenView)
    /// </summary>
    public class ControlInput : EventTrigger, IControlInput
    {
        #region Fields

        /// <summary>
        /// Static, so one value applies to every ControlInput: while true it blocks the global up
        /// event and all click events, both global and per instance.
        /// </summary>
        static bool _constrainIsDown = false;

        [SerializeField]
        private object _tag;

        [SerializeField]
        private ButtonActionId _actionOnDown;

        [SerializeField]
        private ButtonActionId _actionOnClick;

        [SerializeField]
        private ButtonActionId _actionOnUp;

        [SerializeField]
        private ScrollRect _scrollRect;

        /// <summary>
        /// Seconds a press must last before tap-and-hold fires; zero or a negative value turns the
        /// gesture off.
        /// </summary>
        [SerializeField]
        private float _tapAndHoldDuration = 1.0f; // 1 second

        /// <summary>
        /// Cached in Awake and may stay null when the object has no Selectable, so Enabled checks
        /// it before use.
        /// </summary>
        private Selectable _selectable;
        /// <summary>
        /// Seconds added up since the press; the count ignores pointer movement, and only a started
        /// drag stops it.
        /// </summary>
        private float _stationaryTime;
        private bool _isTapAndHold;
        /// <summary>
        /// The data from the press, kept so the hold event raised later from Update can receive it.
        /// </summary>
        private PointerEventData _tapAndHoldEventData;
        private bool _isDragging;

        #endregion Fields

        #region Events

        /// <summary>
        /// Static events fire for presses on any instance; handlers tell controls apart by the
        /// first argument.
        /// </summary>
        public static event OnInputDownDelegate OnGlobalInputDown;
        public static event OnInputUpDelegate OnGlobalInputUp;
        public static event OnInputClickDelegate OnGlobalInputClick;

        public event OnBeginDragDelegate OnBeginDragEvent;
        public event OnDragDelegate OnDragEvent;
        public event OnEndDragDelegate OnEndDragEvent;
        public event OnDropDelegate OnDropEvent;

        public event OnInputDownDelegate OnInputDownEvent;
        public event OnInputUpDelegate OnInputUpEvent;
        public event OnInputClickDelegate OnInputClickEvent;
        public event OnInputTapAndHoldDelegate OnInputTapAndHoldEvent;
        public event OnInputEnterDelegate OnInputEnterEvent;
        public event OnInputExitDelegate OnInputExitEvent;
        public event OnUpdateSelectedDelegate OnUpdateSelectedEvent;
        public event OnSubmitDelegate OnSubmitEvent;

        #endregion Events

        #region Public properties

        /// <summary>
        /// Event trigger must be enabled to function. Also, the UI Button component
        /// must be enabled so that it's highlighted when the user taps on it.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                // Unity stops calling Update on a disabled behaviour, so a pending hold timer
                // pauses while the control is disabled.
                enabled = value;

                if (_selectable != null)
                    _selectable.interactable = value;
            }
        }

        public GameObject GameObject
        {
            get { return gameObject; }
        }

        /// <summary>
        /// Optional tag to associate with the button.
        /// </summary>
        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        /// <summary>
        /// Returns TRUE if this is being dragged.
        /// This is reset to FALSE after mouse up event.
        /// </summary>
        public bool IsDragging
        {
            get { return _isDragging; }
        }

        public ButtonActionId ActionOnDown
        {
            get { return _actionOnDown; }
            set { _actionOnDown = value; }
        }

        public ButtonActionId ActionOnUp
        {
            get { return _actionOnUp; }
            set { _actionOnUp = value; }
        }

        public ButtonActionId ActionOnClick
        {
            get { return _actionOnClick; }
            set { _actionOnClick = value; }
        }

        /// <summary>
        /// Optional, button duration to capture TAP AND HOLD gesture.
        /// Set to 0 to disable it.
        /// </summary>
        public float TapAndHoldDuration
        {
            get { return _tapAndHoldDuration; }
            set { _tapAndHoldDuration = value; }
        }

        /// <summary>
        /// Optional, will relay scroll events to this scroll rect.
        /// This is useful when design is using a child content
        /// of scroll rect as the ScrollingButton.
        /// </summary>
        public ScrollRect ScrollRect
        {
            get { return _scrollRect; }
            set { _scrollRect = value; }
        }

        #endregion Public properties

        #region MonoBehaviour functions

        void Awake()
        {
            // Null when there is no Selectable on the same object.
            _selectable = GetComponent<Selectable>();
        }

        void Update()
        {
            // A pointer held still sends no further events, so the hold is timed here once per
            // frame.
            CheckTapAndHoldEvent();
        }

        #endregion MonoBehaviour functions

        #region Overrides

        public override void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnBeginDrag(eventData);

            // Forwarded even when disabled, so a scroll list keeps scrolling when this control is
            // dragged.
            if (_scrollRect != null)
                _scrollRect.OnBeginDrag(eventData);

            if (enabled)
            {
                // Set only while enabled; OnPointerClick reads this flag to drop clicks that end a
                // drag.
                _isDragging = true;

                if (OnBeginDragEvent != null)
                    OnBeginDragEvent(this, eventData);
            }

            // A drag cancels any pending hold, enabled or not.
            ResetTapAndHoldEventInfo();
        }

        public override void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnDrag(eventData);

            if (_scrollRect != null)
                _scrollRect.OnDrag(eventData);

            if (enabled && OnDragEvent != null)
                OnDragEvent(this, eventData);
        }

        public override void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnEndDrag(eventData);

            if (_scrollRect != null)
                _scrollRect.OnEndDrag(eventData);

            if (enabled)
            {
                // Cleared only while enabled: if the control is disabled during a drag, the flag
                // stays true and blocks clicks until a later drag ends while enabled.
                _isDragging = false;

                if (OnEndDragEvent != null)
                    OnEndDragEvent(this, eventData);
            }
        }

        public override void OnDrop(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnDrop(eventData);

            if (enabled && OnDropEvent != null)
                OnDropEvent(this, eventData);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            if (enabled)
            {
                // Starts timing from zero and keeps this press's data for the hold event.
                _isTapAndHold = true;
                _tapAndHoldEventData = eventData;
                _stationaryTime = 0.0f;

                // The global handlers run before this instance's own handler.
                if (OnGlobalInputDown != null)
                    OnGlobalInputDown(this, eventData);

                if (OnInputDownEvent != null)
                    OnInputDownEvent(this, eventData);
            }
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);

            if (enabled)
            {
                // The static flag mutes only the global up event; the instance up event below
                // still fires.
                if (!_constrainIsDown)
                {
                    if (OnGlobalInputUp != null)
                        OnGlobalInputUp(this, eventData);
                }

                if (OnInputUpEvent != null)
                    OnInputUpEvent(this, eventData);
            }

            // Runs even when disabled, so any release disarms the hold.
            ResetTapAndHoldEventInfo();
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);

            // if dragging, it does not count as click
            if (!_constrainIsDown && !_isDragging && enabled)
            {
                if (OnGlobalInputClick != null)
                    OnGlobalInputClick(this, eventData);
                if (OnInputClickEvent != null)
                    OnInputClickEvent(this, eventData);
            }
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            if (enabled && OnInputEnterEvent != null)
                OnInputEnterEvent(this, eventData);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

            if (enabled && OnInputExitEvent != null)
                OnInputExitEvent(this, eventData);
        }

        public override void OnUpdateSelected(UnityEngine.EventSystems.BaseEventData eventData)
        {
            base.OnUpdateSelected(eventData);

            if (enabled && OnUpdateSelectedEvent != null)
                OnUpdateSelectedEvent(this, eventData);
        }

        public override void OnSubmit(UnityEngine.EventSystems.BaseEventData eventData)
        {
            base.OnSubmit(eventData);

            if (enabled && OnSubmitEvent != null)
                OnSubmitEvent(this, eventData);
        }

        /// <summary>
        /// If using one of the parents of Scroll rect as the ScrollingButton,
        /// we relay the scroll events to the scroll rect so it still
        /// scrolls
        /// </summary>
        /// <param name="eventData"></param>
        public override void OnScroll(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnScroll(eventData);
            // Sends mouse wheel scrolling on to the linked list, the same way drags are forwarded.
            if (_scrollRect != null)
                _scrollRect.OnScroll(eventData);
        }

        /// <summary>
        /// This override and the ones below only call the base and add nothing.
        /// </summary>
        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
        }

        public override void OnCancel(BaseEventData eventData)
        {
            base.OnCancel(eventData);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
        }

        public override void OnInitializePotentialDrag(PointerEventData eventData)
        {
            base.OnInitializePotentialDrag(eventData);
        }

        public override void OnMove(AxisEventData eventData)
        {
            base.OnMove(eventData);
        }

        #endregion Overrides

        #region Private functions

        void CheckTapAndHoldEvent()
        {
            // Time adds up only while a hold handler is subscribed and a press is armed; with no
            // subscriber the hold never fires.
            if (OnInputTapAndHoldEvent != null && _isTapAndHold && _tapAndHoldDuration > 0)
            {
                _stationaryTime += Time.deltaTime;

                // The comparison is strict. With a duration of 1.0 and frames of 0.25 s, four
                // frames sum to exactly 1.0, which is not greater, so the event fires on the fifth
                // frame.
                if (_stationaryTime > _tapAndHoldDuration)
                {
                    OnInputTapAndHoldEvent(this, _tapAndHoldEventData);
                    // Disarms right after firing, so each press raises the hold event at most
                    // once.
                    ResetTapAndHoldEventInfo();
                }
            }
        }

        /// <summary>
        /// Also drops the stored press data, so no old event data is kept between presses.
        /// </summary>
        void ResetTapAndHoldEventInfo()
        {
            _isTapAndHold = false;
            _tapAndHoldEventData = null;
            _stationaryTime = 0;
        }

        #endregion Private functions
    }

}
