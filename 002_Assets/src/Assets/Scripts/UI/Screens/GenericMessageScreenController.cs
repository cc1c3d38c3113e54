/*
 * Controls a reusable popup message with zero, one or two buttons, a body text, an optional black
 * background and an optional character. Callers first call a Configure method, which only stores
 * text, flags and callbacks, and then one of the Show methods. When ScreenManager activates the
 * screen, OnScreenActivate hands the stored values to the view's matching Configure method.
 * OnControlsActivate wires the view's two buttons and background to the click handlers. Each
 * handler closes the screen through ScreenManager and then runs the stored callback, but does
 * nothing while a transition or load is in progress.
 */
using TaldeNor.DesignPatterns;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.UI
{
    public class GenericMessageScreenController : ScreenController
    {
        /// <summary>
        /// Parameterless callback; any stored callback may be null, and the handlers check for that
        /// before calling it.
        /// </summary>
        public delegate void OnButtonClick();

        /// <summary>
        /// Cached instance, filled only by the Global getter; IsVisible reads it.
        /// </summary>
        private static GenericMessageScreenController _globalGenericMessageScreenController;

        public override string SceneName { get { return "SCR_GenericMessage"; } }

        public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.KeepAlways; } }

        private GenericMessageScreenView _genericMessageScreenView;

        private OnButtonClick _onButton1Click;
        private OnButtonClick _onButton2Click;
        private OnButtonClick _onCloseClick;


        private string _text;
        private string _textButton1;
        private string _textButton2;
        private bool _showCharacter;
        private bool _canBeClosed;
        private bool _hasBlackBackground;
        private int _enabledButtons;

        /// <summary>
        /// Looks the screen up through ScreenManager on every access and does not touch the cache
        /// that Global uses.
        /// </summary>
        public static GenericMessageScreenController ScreenController
        {
            get { return Singleton<ScreenManager>.Instance.GetScreen<GenericMessageScreenController>(); }
        }

        /// <summary>
        /// Loads or fetches the screen on first use and caches it. While the result is null, each
        /// access tries again.
        /// </summary>
        public static GenericMessageScreenController Global
        {
            get
            {
                if (_globalGenericMessageScreenController == null)
                {
                    _globalGenericMessageScreenController = Singleton<ScreenManager>.Instance.LoadAsyncOrGetScreen<GenericMessageScreenController>(false);
                }
                return _globalGenericMessageScreenController;
            }
        }

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();
            // The view is cast with as, and the other methods use it without a null check, so the
            // scene's view must be a GenericMessageScreenView.
            _genericMessageScreenView = _screenView as GenericMessageScreenView;
        }

        public override void OnControlsActivate(bool isEnable)
        {
            base.OnControlsActivate(isEnable);

            if (isEnable)
            {
                // Removing before adding means that enabling controls repeatedly still leaves
                // exactly one subscription per handler.
                _genericMessageScreenView.Button1.OnInputClickEvent -= OnButton1Click;
                _genericMessageScreenView.Button1.OnInputClickEvent += OnButton1Click;

                _genericMessageScreenView.Button2.OnInputClickEvent -= OnButton2Click;
                _genericMessageScreenView.Button2.OnInputClickEvent += OnButton2Click;

                _genericMessageScreenView.BackgroundButton.OnInputClickEvent -= OnButtonCloseClick;
                _genericMessageScreenView.BackgroundButton.OnInputClickEvent += OnButtonCloseClick;
            }
            else
            {
                _genericMessageScreenView.Button1.OnInputClickEvent -= OnButton1Click;
                _genericMessageScreenView.Button2.OnInputClickEvent -= OnButton2Click;
                _genericMessageScreenView.BackgroundButton.OnInputClickEvent -= OnButtonCloseClick;
            }
        }

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();

            // Only the values 0, 1 and 2 configure the view. The callbacks are not passed to the
            // view; clicks come back through this controller's handlers, which read the stored
            // delegates.
            if (_enabledButtons == 0)
            {
                _genericMessageScreenView.Configure0Buttons(
                    _text,
                    _hasBlackBackground,
                    _showCharacter);
            }
            else if (_enabledButtons == 1)
            {
                _genericMessageScreenView.Configure1Button(
                    _text,
                    _textButton1,
                    _canBeClosed,
                    _hasBlackBackground,
                    _showCharacter);
            }
            else if (_enabledButtons == 2)
            {
                _genericMessageScreenView.Configure2Buttons(
                    _text,
                    _textButton1,
                    _textButton2,
                    _canBeClosed,
                    _hasBlackBackground,
                    _showCharacter);
            }
        }

        /// <summary>
        /// False until Global has been read at least once. After that, it reports activeSelf of the
        /// cached instance only.
        /// </summary>
        public static bool IsVisible()
        {
            if (_globalGenericMessageScreenController == null)
            {
                return false;
            }
            return _globalGenericMessageScreenController.gameObject.activeSelf;
        }

        /// <summary>
        /// Only stores state, which takes effect at the next OnScreenActivate, so it must be called
        /// before showing. Fields used only by the button layouts keep their earlier values.
        /// </summary>
        public void Configure0Buttons(string text, bool hasBlackBackground, OnButtonClick onCloseClick = null, bool showCharacter = true)
        {
            _enabledButtons = 0;
            _text = text;
            _hasBlackBackground = hasBlackBackground;
            _onCloseClick = onCloseClick;
            _showCharacter = showCharacter;
        }

        /// <summary>
        /// onCloseClick runs when the background button is clicked; canBeClosed is passed on to the
        /// view.
        /// </summary>
        public void Configure1Button(string text, string textButton, bool canBeClosed, bool hasBlackBackground, OnButtonClick onButtonClick, OnButtonClick onCloseClick, bool showCharacter = true)
        {
            _enabledButtons = 1;
            _text = text;
            _textButton1 = textButton;
            _canBeClosed = canBeClosed;
            _hasBlackBackground = hasBlackBackground;
            _onButton1Click = onButtonClick;
            _onCloseClick = onCloseClick;
            _showCharacter = showCharacter;
        }
        /// <summary>
        /// Same as Configure1Button, but stores a second label and callback for Button2.
        /// </summary>
        public void Configure2Buttons(string text, string textButton1, string textButton2, bool canBeClosed, bool hasBlackBackground, OnButtonClick onButton1Click, OnButtonClick onButton2Click, OnButtonClick onCloseClick, bool showCharacter = true)
        {
            _enabledButtons = 2;
            _text = text;
            _textButton1 = textButton1;
            _textButton2 = textButton2;
            _canBeClosed = canBeClosed;
            _hasBlackBackground = hasBlackBackground;
            _onButton1Click = onButton1Click;
            _onButton2Click = onButton2Click;
            _onCloseClick = onCloseClick;
            _showCharacter = showCharacter;
        }

        /// <summary>
        /// The Show methods differ only in the transition object and the third timing argument they
        /// pass to ShowScreenPopup.
        /// </summary>
        public void ShowWithHorizontalTransition()
        {
            Singleton<ScreenManager>.Instance.ShowScreenPopup(
                this, new ScreenManager.ShowParametersPopup(0f, 0f, 0.05f, new ScreenTransitionHorizontal(-960), null));
        }

        public void ShowWithAlphaTransition()
        {
            Singleton<ScreenManager>.Instance.ShowScreenPopup(
                this, new ScreenManager.ShowParametersPopup(0f, 0f, 0.3f, new ScreenTransitionAlpha(), null));
        }

        public void ShowWithoutTransition()
        {
            // Passes the parameter struct's default value.
            Singleton<ScreenManager>.Instance.ShowScreenPopup(this, default(ScreenManager.ShowParametersPopup));
        }

        /// <summary>
        /// A click during a transition or load is ignored. The close is requested before the
        /// callback runs, so any screen the callback opens is requested after this close.
        /// </summary>
        private void OnButton1Click(IControlInput controlInput, PointerEventData eventData)
        {
            if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                Singleton<ScreenManager>.Instance.CloseScreen(Singleton<ScreenManager>.Instance.GetScreenChannel(this), null, 0f);
                if (_onButton1Click != null)
                {
                    _onButton1Click();
                }
            }
        }

        private void OnButton2Click(IControlInput controlInput, PointerEventData eventData)
        {
            if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                Singleton<ScreenManager>.Instance.CloseScreen(Singleton<ScreenManager>.Instance.GetScreenChannel(this), null, 0f);
                if (_onButton2Click != null)
                {
                    _onButton2Click();
                }
            }
        }

        private void OnButtonCloseClick(IControlInput controlInput, PointerEventData eventData)
        {
            if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                Singleton<ScreenManager>.Instance.CloseScreen(Singleton<ScreenManager>.Instance.GetScreenChannel(this), null, 0f);
                if (_onCloseClick != null)
                {
                    _onCloseClick();
                }
            }
        }
    }
}
