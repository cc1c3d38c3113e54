/*
 * Drives a tutorial overlay on top of the game: message and mission panels whose text TweenManager
 * reveals over a time proportional to its length, a dark mask with a padded hole around one
 * control, a bobbing pointer beside that control, a looping coroutine animation for a separate
 * in-game pointer, and a full-screen fade. Awake starts with every element hidden, and Start hooks
 * the four mask-piece buttons. Update then re-fits the mask and pointer each frame to the control
 * stored by MaskControlInputUntilClicked, keeps the pointer's bob tween alive and advances the
 * fade. Clicking any mask piece while the mask message is still being revealed stops that reveal
 * and shows the pointer at once.
 */
using System.Collections;
using TaldeNor.DesignPatterns;
using TaldeNor.Utils;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.UI
{
    public class TutorialScreenView : ScreenView
    {
        [SerializeField] private GameObject _objectMessage;
        [SerializeField] private ControlInput _buttonMessage;
        [SerializeField] private Text _textMessage;
        [SerializeField] private Image _fade;

        [SerializeField] private GameObject _objectBackgroundInGame;
        [SerializeField] private GameObject _objectMessageInGame;
        [SerializeField] private ControlInput _buttonMessageInGame;
        [SerializeField] private Text _textMessageInGame;

        [SerializeField] private GameObject _objectMissionInGame;
        [SerializeField] private Text _textMissionInGame;
        [SerializeField] private Text _textMissionInGameShadow;

        [SerializeField] private Image _pointerDriftInGame;
        [SerializeField] private Graphic _pointerAnimation1;
        [SerializeField] private Graphic _pointerAnimation2;

        [SerializeField] private GameObject _maskObject;
        [SerializeField] private Image _maskTopLeft;
        [SerializeField] private Image _maskTopRight;
        [SerializeField] private Image _maskBotRight;
        [SerializeField] private Image _maskBotLeft;
        [SerializeField] private Image _maskCenter;

        [SerializeField] private ControlInput _buttonMaskTopLeft;
        [SerializeField] private ControlInput _buttonMaskTopRight;
        [SerializeField] private ControlInput _buttonMaskBotRight;
        [SerializeField] private ControlInput _buttonMaskBotLeft;
        [SerializeField] private ControlInput _buttonMaskCenter;

        [SerializeField] private GameObject _maskMessageBoxObject;
        [SerializeField] private Text _maskMessageText;

        [SerializeField] private RectTransform _pointerCenter;
        [SerializeField] private RectTransform _pointerRadius;
        [SerializeField] private Graphic _pointerGraphic;

        [SerializeField] private Canvas _canvasGlobal;
        [SerializeField] private CanvasScaler _canvasScalerGlobal;

        /// <summary>
        /// Control that Update keeps the mask and pointer fitted to; set by
        /// MaskControlInputUntilClicked and cleared to null by DisableMask.
        /// </summary>
        private ControlInput _currentMaskedButton;
        /// <summary>
        /// While true, Update recreates the pointer's ping-pong position curve whenever
        /// TweenManager has none for it.
        /// </summary>
        private bool _showingPointer;
        /// <summary>
        /// Seconds left in the current fade; ClearFade sets it to -1 so Update stops touching the
        /// fade image.
        /// </summary>
        private float _fadeTimer;
        private float _fadeDuration;
        /// <summary>
        /// Handle of the running pointer loop, kept so EnableInGameDriftPointer can stop it before
        /// starting another.
        /// </summary>
        private Coroutine _pointerAnimationCoroutine;

        public ControlInput TextControlInput
        {
            get => _buttonMessage;
            set => _buttonMessage = value;
        }

        public ControlInput TextControlInputInGame
        {
            get => _buttonMessageInGame;
            set => _buttonMessageInGame = value;
        }

        public ControlInput ButtonMaskCenter
        {
            get => _buttonMaskCenter;
            set => _buttonMaskCenter = value;
        }

        public bool TextInGameShown => _objectMessageInGame.activeSelf;

        private void Awake()
        {
            DisableMask();
            DisableText();
            DisableTextInGame();
            DisableMissionTextInGame();
            DisablePointer();
            // The false argument hides the drift pointer and starts no coroutine.
            EnableInGameDriftPointer(false, true);
            ClearFade();
        }

        void Start()
        {            
            // Removing each handler before adding it keeps at most one subscription per button,
            // whatever was attached before.
            _buttonMaskTopLeft.OnInputClickEvent -= OnButtonMaskTopLeft;
            _buttonMaskTopLeft.OnInputClickEvent += OnButtonMaskTopLeft;
            _buttonMaskTopRight.OnInputClickEvent -= OnButtonMaskTopRight;
            _buttonMaskTopRight.OnInputClickEvent += OnButtonMaskTopRight;
            _buttonMaskBotRight.OnInputClickEvent -= OnButtonMaskBotRight;
            _buttonMaskBotRight.OnInputClickEvent += OnButtonMaskBotRight;
            _buttonMaskBotLeft.OnInputClickEvent -= OnButtonMaskBotLeft;
            _buttonMaskBotLeft.OnInputClickEvent += OnButtonMaskBotLeft;
        }

        private void Update()
        {
            // Recomputing every frame lets the mask and pointer follow the control if its rect or
            // the canvas size changes.
            if (_currentMaskedButton != null)
            {
                UpdateMaskControlInput(_currentMaskedButton);
            }
            
            // Bobs the pointer between an offset of 80 units to the left and its rest position,
            // taking 0.5 seconds each way.
            if (_showingPointer && !TweenManager.Instance.HasPositionCurve(_pointerGraphic))
            {                
                TweenManager.Instance.NewPositionCurve(_pointerGraphic, new Vector3(-80, 0, 0), new Vector3(0, 0, 0), 0.5f, TweenManager.Easing.EaseInQuad, 0, TweenManager.LoopMode.PingPong, 100000f, false, false, null);
            }
            
            // Alpha climbs from 0 toward 1, e.g. duration 2 and 0.5 seconds gone leave a timer of
            // 1.5 and an alpha of 0.25. Unscaled time keeps the fade moving when Time.timeScale is
            // 0. Once the timer drops to zero or below, the image keeps its last alpha.
            if (_fadeTimer > 0)
            {
                _fadeTimer -= Time.unscaledDeltaTime;
                _fade.SetAlpha(1f - _fadeTimer / _fadeDuration);
            }
        }

        /// <summary>
        /// A duration of zero or less leaves the timer at or below zero, so Update never advances
        /// the fade and the image stays transparent.
        /// </summary>
        public void StartFadeOut(float duration)
        {
            _fade.gameObject.SetActive(true);
            _fade.SetAlpha(0f);
            _fadeTimer = duration;
            _fadeDuration = duration;
        }

        /// <summary>
        /// Hides the fade image, and the negative timer stops Update from changing its alpha.
        /// </summary>
        public void ClearFade()
        {
            _fade.gameObject.SetActive(false);
            _fadeTimer = -1f;
        }

        /// <summary>
        /// Expects a non-null string because its Length sets the reveal time. Any reveal still
        /// running on the same Text is stopped first so two curves never write to it at once.
        /// </summary>
        public void ShowText(string textToShow)
        {
            _objectMessage.SetActive(true);

            TweenManager.Instance.TryStopTextContentCurve(_textMessage);
            TweenManager.Instance.NewTextContentCurve(_textMessage, GlobalConstants.TutorialTextCharDuration * textToShow.Length,
                TweenManager.Easing.Linear, 0, TweenManager.LoopMode.None, 0, false, false, null, "{0}",
                string.Empty, textToShow);
        }

        /// <summary>
        /// Shows tutorial text in the game
        /// </summary>
        /// <param name="textToShow">Optional text to show</param>
        public void ShowTextInGame(string textToShow, bool showBackground, bool useTween = false)
        {
            // A null text with useTween false or true only shows the panel and leaves whatever
            // text is already there.
            _objectMessageInGame.SetActive(true);
            _objectBackgroundInGame.SetActive(showBackground);

            if (useTween == false || textToShow == null)
            {
                if (textToShow != null)
                {
                    _textMessageInGame.text = textToShow;
                }
                return;
            }
            
            TweenManager.Instance.TryStopTextContentCurve(_textMessageInGame);
            TweenManager.Instance.NewTextContentCurve(_textMessageInGame, GlobalConstants.TutorialTextCharDuration * textToShow.Length, TweenManager.Easing.Linear, 0, TweenManager.LoopMode.None, 0, false, false, null, "{0}", string.Empty, textToShow);
        }

        /// <summary>
        /// Shows the mission/objective in the game
        /// </summary>
        /// <param name="textToShow">Text to show</param>
        public void ShowMissionTextInGame(string textToShow, bool useTween)
        {
            // The text and its shadow copy get the same content. With useTween, they get two
            // curves with the same duration so both reveal in step.
            _objectMissionInGame.SetActive(true);

            if (useTween == false)
            {
                _textMissionInGame.text = textToShow;
                _textMissionInGameShadow.text = textToShow;
                return;
            }
            
            TweenManager.Instance.TryStopTextContentCurve(_textMissionInGame);
            TweenManager.Instance.NewTextContentCurve(_textMissionInGame, GlobalConstants.TutorialTextCharDuration * textToShow.Length, TweenManager.Easing.Linear, 0, TweenManager.LoopMode.None, 0, false, false, null, "{0}", string.Empty, textToShow);

            TweenManager.Instance.TryStopTextContentCurve(_textMissionInGameShadow);
            TweenManager.Instance.NewTextContentCurve(_textMissionInGameShadow, GlobalConstants.TutorialTextCharDuration * textToShow.Length, TweenManager.Easing.Linear, 0, TweenManager.LoopMode.None, 0, false, false, null, "{0}", string.Empty, textToShow);
        }

        public void DisableText()
        {
            _objectMessage.SetActive(false);
        }

        public void DisableTextInGame()
        {
            // The background is hidden too, since ShowTextInGame may have switched it on.
            _objectMessageInGame.SetActive(false);
            _objectBackgroundInGame.SetActive(false);
        }

        public void DisableMissionTextInGame()
        {
            _objectMissionInGame.SetActive(false);
        }

        /// <summary>
        /// Storing the control makes Update keep the mask and pointer fitted to it until
        /// DisableMask clears it. With a message, the pointer appears through Invoke once the
        /// reveal time has passed, e.g. 40 characters take 40 times TutorialTextCharDuration.
        /// Without a message, it appears at once.
        /// </summary>
        public void MaskControlInputUntilClicked(ControlInput ci, string optionalText)
        {
            _currentMaskedButton = ci;
            var g = ci.GetComponent<Graphic>();
            MaskGraphic(g);

            if (optionalText != null)
            {
                _maskMessageBoxObject.SetActive(true);
                TweenManager.Instance.TryStopTextContentCurve(_maskMessageText);
                TweenManager.Instance.NewTextContentCurve(_maskMessageText, GlobalConstants.TutorialTextCharDuration * optionalText.Length,
                    TweenManager.Easing.Linear, 0, TweenManager.LoopMode.None, 0, false, false, null, "{0}",
                    string.Empty, optionalText);
                Invoke(nameof(ShowPointer), GlobalConstants.TutorialTextCharDuration * optionalText.Length);
            }
            else
            {
                _maskMessageBoxObject.SetActive(false);
                ShowPointer();
            }

            PointControlInput(ci);
        }

        /// <summary>
        /// Sizes four dark pieces and a center piece around the graphic, using 100 canvas units of
        /// padding. Example on a 1920x1080 canvas with a target from (500,300) to (700,400): the
        /// sizes are 400x880, 1520x580, 1120x500 and 800x200, which fit four strips reaching in
        /// from the screen corners and leave a hole from (400,200) to (800,500). The center piece
        /// is placed at (400,-580) from the top edge with size 400x300, which is exactly that hole.
        /// </summary>
        public void MaskGraphic(Graphic graphic)
        {            
            _maskObject.SetActive(true);
            float padding = 100;
            
            // Get the world corners of the graphic
            var worldCorners = RectTransformToCanvasCorners(_canvasGlobal, graphic.rectTransform);

            // Get the screen size of the canvas
            var screenSize = new Vector2(_canvasGlobal.pixelRect.width / _canvasGlobal.scaleFactor,
                _canvasGlobal.pixelRect.height / _canvasGlobal.scaleFactor);

            // Corners arrive in GetWorldCorners order: bottom-left, top-left, top-right,
            // bottom-right. The y values count up from the bottom, so screenSize.y minus a
            // corner's y gives its distance from the top.
            _maskTopLeft.rectTransform.sizeDelta = new Vector2(worldCorners[0].x - padding, screenSize.y - worldCorners[0].y + padding);
            _maskTopRight.rectTransform.sizeDelta = new Vector2(screenSize.x - worldCorners[1].x + padding, screenSize.y - worldCorners[1].y - padding);
            _maskBotRight.rectTransform.sizeDelta = new Vector2(screenSize.x - worldCorners[2].x - padding, worldCorners[2].y + padding);
            _maskBotLeft.rectTransform.sizeDelta = new Vector2(worldCorners[3].x + padding, worldCorners[3].y - padding);

            _maskCenter.rectTransform.anchoredPosition = new Vector2(worldCorners[1].x - padding, -screenSize.y + worldCorners[1].y + padding);
            _maskCenter.rectTransform.sizeDelta = new Vector2(worldCorners[3].x - worldCorners[1].x + 2f * padding, worldCorners[1].y - worldCorners[3].y + 2f * padding);            
        }

        /// <summary>
        /// Cancelling the pending ShowPointer keeps a delayed Invoke from bringing the pointer back
        /// after the mask is gone.
        /// </summary>
        public void DisableMask()
        {
            _currentMaskedButton = null;
            _maskObject.SetActive(false);
            CancelInvoke(nameof(ShowPointer));
            DisablePointer();
        }

        /// <summary>
        /// Decides whether the center piece over the hole takes pointer raycasts.
        /// </summary>
        public void EnableMaskCenterButton(bool enabled)
        {
            _maskCenter.raycastTarget = enabled;
        }

        public void PointControlInput(ControlInput ci)
        {
            var g = ci.GetComponent<Graphic>();
            PointGraphic(g);
        }

        /// <summary>
        /// Places the pointer pivot at the middle of the graphic, measured as an offset from the
        /// top of the canvas, and turns it to 90 degrees if the graphic is in the upper half or -90
        /// degrees if it is in the lower half. Example on a 1080-high canvas with a target from y
        /// 300 to 400 and x 500 to 700: the pivot goes to (600,-730). 540 - 730 is negative, so the
        /// angle is -90. The radius is 730 - 1080 + 400 + 30 = 80, which is half the target's
        /// height plus the 30-unit margin.
        /// </summary>
        public void PointGraphic(Graphic graphic)
        {
            float pointerRadiusMargin = 30;
            
            // Get the world corners of the graphic
            var worldCorners = RectTransformToCanvasCorners(_canvasGlobal, graphic.rectTransform);

            // Get the screen size of the canvas
            var screenSize = new Vector2(_canvasGlobal.pixelRect.width / _canvasGlobal.scaleFactor,
                _canvasGlobal.pixelRect.height / _canvasGlobal.scaleFactor);
            
            var centerPos = new Vector2((worldCorners[0].x + worldCorners[3].x) / 2, -screenSize.y + (worldCorners[0].y + worldCorners[1].y) / 2);
            _pointerCenter.anchoredPosition = centerPos;
            float angle = _canvasGlobal.pixelRect.height / _canvasGlobal.scaleFactor / 2 + centerPos.y > 0 ? 90f : -90f;
            _pointerCenter.localRotation = Quaternion.Euler(new Vector3(0, 0, angle)); 
            _pointerRadius.sizeDelta = new Vector2(-centerPos.y - screenSize.y + worldCorners[1].y + pointerRadiusMargin, 0);
        }

        /// <summary>
        /// The alpha fade-in only starts when no color curve is running, so repeated calls, such as
        /// a skip click followed by the Invoke, do not restart it. The bob comes from Update once
        /// _showingPointer is set.
        /// </summary>
        public void ShowPointer()
        {
            _pointerCenter.gameObject.SetActive(true);
            _showingPointer = true;

            if (!TweenManager.Instance.HasColorCurve(_pointerGraphic))
            {
                TweenManager.Instance.NewColorCurveAlpha(_pointerGraphic, 0, 1, 0.2f, TweenManager.Easing.EaseOutCubic, 0, TweenManager.LoopMode.None, 100000f, false, false, null);
            }
        }

        /// <summary>
        /// Clearing the flag first stops Update from starting a new bob right after the current one
        /// is stopped.
        /// </summary>
        public void DisablePointer()
        {
            _showingPointer = false;
            TweenManager.Instance.TryStopPositionCurve(_pointerGraphic);
            _pointerCenter.gameObject.SetActive(false);
        }

        /// <summary>
        /// Any previous loop is stopped first so that two coroutines never drive the same pointer.
        /// The interval arrays hold, in order: the move toward the second anchor, a hold, the move
        /// back and a pause. The non-drift timings are shorter.
        /// </summary>
        public void EnableInGameDriftPointer(bool enable, bool isDrift = true)
        {
            _pointerDriftInGame.gameObject.SetActive(enable);
            if (_pointerAnimationCoroutine != null)
            {
                StopCoroutine(_pointerAnimationCoroutine);
            }
            if (enable)
            {
                if (isDrift)
                {
                    float[] timeIntervals = {0.2f, 1f, 0.2f, 0.5f};
                    _pointerAnimationCoroutine = StartCoroutine(InGameDriftPointerAnimation(timeIntervals));
                }
                else
                {
                    float[] timeIntervals = {0.15f, 0.075f, 0.15f, 0.5f};
                    _pointerAnimationCoroutine = StartCoroutine(InGameDriftPointerAnimation(timeIntervals));
                }
            }
        }

        /// <summary>
        /// Repeats until StopCoroutine is called. The pointer blends position, scale and rotation
        /// between the two anchor graphics, and unscaled time keeps it moving while the game is
        /// paused.
        /// </summary>
        private IEnumerator InGameDriftPointerAnimation(float[] timeIntervals)
        {
            while (true)
            {
                float timer = 0f;
                float totalTime = timeIntervals[0];

                while (timer <= totalTime)
                {
                    float t = Mathf.InverseLerp(0, totalTime, timer);
                    _pointerDriftInGame.rectTransform.anchoredPosition = Vector2.Lerp(_pointerAnimation1.rectTransform.anchoredPosition, _pointerAnimation2.rectTransform.anchoredPosition, t);                
                    _pointerDriftInGame.rectTransform.localScale = Vector3.Lerp(_pointerAnimation1.rectTransform.localScale, _pointerAnimation2.rectTransform.localScale, t);
                    _pointerDriftInGame.rectTransform.localRotation = Quaternion.Lerp(_pointerAnimation1.rectTransform.rotation, _pointerAnimation2.rectTransform.rotation, t);
                    timer += Time.unscaledDeltaTime;
                    yield return null;
                }

                timer = 0f;
                totalTime = timeIntervals[1];
                while (timer <= totalTime)
                {
                    timer += Time.unscaledDeltaTime;
                    yield return null;
                }
                
                timer = 0f;
                totalTime = timeIntervals[2];
                while (timer <= totalTime)
                {
                    // Swapping the InverseLerp bounds runs t from 1 down to 0, so this phase plays
                    // the first move in reverse.
                    float t = Mathf.InverseLerp(totalTime, 0, timer);
                    _pointerDriftInGame.rectTransform.anchoredPosition = Vector2.Lerp(_pointerAnimation1.rectTransform.anchoredPosition, _pointerAnimation2.rectTransform.anchoredPosition, t);                
                    _pointerDriftInGame.rectTransform.localScale = Vector3.Lerp(_pointerAnimation1.rectTransform.localScale, _pointerAnimation2.rectTransform.localScale, t);
                    _pointerDriftInGame.rectTransform.localRotation = Quaternion.Lerp(_pointerAnimation1.rectTransform.rotation, _pointerAnimation2.rectTransform.rotation, t);
                    timer += Time.unscaledDeltaTime;
                    yield return null;
                }
                
                timer = 0f;
                totalTime = timeIntervals[3];
                while (timer <= totalTime)
                {
                    timer += Time.unscaledDeltaTime;
                    yield return null;
                }
            }
        }

        /// <summary>
        /// The four corner handlers ignore their arguments; clicking any dark piece only lets the
        /// player skip the message reveal.
        /// </summary>
        private void OnButtonMaskTopLeft(IControlInput controlInput, PointerEventData eventData)
        {
            StopMaskTweeners();
        }

        private void OnButtonMaskTopRight(IControlInput controlInput, PointerEventData eventData)
        {
            StopMaskTweeners();
        }

        private void OnButtonMaskBotRight(IControlInput controlInput, PointerEventData eventData)
        {
            StopMaskTweeners();
        }

        private void OnButtonMaskBotLeft(IControlInput controlInput, PointerEventData eventData)
        {
            StopMaskTweeners();
        }

        /// <summary>
        /// Acts only while the mask message is still being revealed: it stops the reveal, cancels
        /// the delayed ShowPointer and shows the pointer now. Once the reveal has finished, a click
        /// does nothing here.
        /// </summary>
        private void StopMaskTweeners()
        {
            if (TweenManager.Instance.HasTextContentCurve(_maskMessageText))
            {
                TweenManager.Instance.StopTextContentCurve(_maskMessageText);
                CancelInvoke(nameof(ShowPointer));
                ShowPointer();
            }
        }

        /// <summary>
        /// The same fitting as MaskControlInputUntilClicked, without touching the message box or
        /// the pointer's visibility, so calling it every frame is cheap.
        /// </summary>
        private void UpdateMaskControlInput(ControlInput ci)
        {
            _currentMaskedButton = ci;
            var g = ci.GetComponent<Graphic>();
            MaskGraphic(g);
            PointControlInput(ci);
        }

        /// <summary>
        /// Divides by scaleFactor to get the same units as the screenSize computed from pixelRect,
        /// e.g. a corner at (1000,600) with scaleFactor 2 becomes (500,300). The z value is
        /// dropped.
        /// </summary>
        private Vector2[] RectTransformToCanvasCorners(Canvas c, RectTransform r)
        {
            var worldCorners = new Vector3[]{new Vector3(), new Vector3(), new Vector3(), new Vector3()};
            r.GetWorldCorners(worldCorners);
            
            var worldCorner0 = new Vector2(worldCorners[0].x / c.scaleFactor, worldCorners[0].y / c.scaleFactor);
            var worldCorner1 = new Vector2(worldCorners[1].x / c.scaleFactor, worldCorners[1].y / c.scaleFactor);
            var worldCorner2 = new Vector2(worldCorners[2].x / c.scaleFactor, worldCorners[2].y / c.scaleFactor);
            var worldCorner3 = new Vector2(worldCorners[3].x / c.scaleFactor, worldCorners[3].y / c.scaleFactor);
            
            return new Vector2[] {worldCorner0, worldCorner1, worldCorner2, worldCorner3};  
        }
    }
}
