/*
 * Drives the in-race HUD from values pushed in by other game code. The HUD covers time and speed,
 * race progress bars, the nitro and uber-nitro bars with their spark and loop effects, the combo
 * counter, fail flashes, the AI-distance arrow and the pause panel. Start allocates the per-circle
 * rotation speeds and then calls Reset, which puts every element back to its idle state.
 * ChangeCombo tweens the nitro bar toward a new value, while UpdateNitro sets the fills directly
 * and starts the conversion effects when the uber value rises. The normal top UI and the uber top
 * UI are never meant to show together: SetUberNitroActive swaps them, and ShowUI picks one by
 * asking RaceManager whether the user is in uber mode.
 */
using System;
using Game.Managers;
using TaldeNor.DesignPatterns;
using TaldeNor.UI;
using TaldeNor.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class GameHUDScreenView : ScreenView
    {
        [SerializeField]
        Canvas _canvas = null;

        [SerializeField]

        Transform _inGameTextPositionTop = null;

        [SerializeField]

        Transform _inGameTextPositionCombo = null;

        [SerializeField]

        Transform _inGameTextPositionDrift = null;

        [SerializeField]
        private ControlInput _touchPanel = null;
        public ControlInput TouchPanel { get { return _touchPanel; } }

        [SerializeField]
        private ControlInput _buttonPause = null;
        public ControlInput ButtonPause { get { return _buttonPause; } }

        [SerializeField]
        private GameObject _pausePanelRoot = null;

        [SerializeField]
        private ControlInput _buttonPauseResume = null;
        public ControlInput ButtonPauseResume { get { return _buttonPauseResume; } }

        [SerializeField]
        private ControlInput _buttonPauseRetry = null;
        public ControlInput ButtonPauseRetry { get { return _buttonPauseRetry; } }

        [SerializeField]
        private ControlInput _buttonPauseExit = null;
        public ControlInput ButtonPauseExit { get { return _buttonPauseExit; } }

        [SerializeField]
        private Text _textFuelRetryCost = null;

        [SerializeField]
        private Image[] _failCorners = null;

        [SerializeField]
        private ImageLooper[] _failCornersRays = null;

        [SerializeField]
        private GameObject _ProgressBars = null;
        [SerializeField]
        private Image _AIProgressBar = null;

        [SerializeField]
        private Image _UserProgressBar = null;

        [SerializeField]
        private Graphic _rootTopUIUberNitro = null;

        [SerializeField]
        private Image _uberNitroRayFill = null;

        [SerializeField]
        private Graphic[] _uberNitroComboFX = null;

        [SerializeField]
        private Image[] _uberNitroCircles = null;
        /// <summary>
        /// Rotation rate of each uber circle, one entry per _uberNitroCircles element, in degrees
        /// per second as used by Rotate. It is allocated in Start and re-randomized in each Reset.
        /// </summary>
        float[] _uberNitroCirclesSpeed = null;

        /// <summary>
        /// Round-robin slot in _uberNitroComboFX used by ChangeCombo. Reset does not touch it, so
        /// the rotation carries over between races.
        /// </summary>
        private int _uberNitroComboFXIndex = 0;

        [SerializeField]
        private ImageLooper[] _nitroConversionFX = null;

        [SerializeField]
        private ImageLooper _nitroConversionSparkImageLooper = null;

        [SerializeField]
        private Image _nitroConversionSparkImage = null;

        [SerializeField]
        private ImageLooper _nitroFailSparkImageLooper = null;

        [SerializeField]
        private Image _nitroFailSparkImage = null;

        [SerializeField]
        private ImageLooper[] _uberStartCorners = null;

        [SerializeField]
        private ImageLooper[] _nitroBarLoadImageLoopers = null;

        [SerializeField]
        private Graphic _rootTopUI = null;

        [SerializeField]
        private Image _imageProgressNitro = null;

        [SerializeField]
        private Image _imageProgressUberNitro = null;

        [SerializeField]
        private Image _imageIconUberNitro = null;

        [SerializeField]
        private Graphic _chargeUberNitroFX = null;

        [SerializeField]
        private Text _textCombo = null;

        [SerializeField]
        private GameObject _textComboName = null;

        [SerializeField]
        private Text _textTime = null;

        [SerializeField]
        private Text _textSpeed = null;

        [SerializeField]
        private GameObject _imageNitroDissapear = null;

        [SerializeField]
        private Graphic _rootConstantUI = null;

        [SerializeField]
        private GameObject _aiDistanceRoot = null;

        [SerializeField]
        private Text _textAIDistance = null;

        [SerializeField]
        private Image _imageAIDistanceArrow = null;
        /// <summary>
        /// Phase that drives the AI-distance arrow blink. It only ever accumulates and is never
        /// reset here.
        /// </summary>
        private float _arrowTimer = 0f;

        public Canvas Canvas { get { return _canvas; } }

        public Transform InGameTextPositionTop { get { return _inGameTextPositionTop; } }
        public Transform InGameTextPositionCombo { get { return _inGameTextPositionCombo; } }
        public Transform InGameTextPositionDrift { get { return _inGameTextPositionDrift; } }

        void Start()
        {
            // Reset writes into this array, so the array has to exist before Reset runs.
            _uberNitroCirclesSpeed = new float[_uberNitroCircles.Length];
            Reset();
        }

        /// <summary>
        /// Splits seconds into minutes, leftover whole seconds and floored milliseconds. For
        /// example, 75.25 gives 1, 75 - 60 = 15 and floor(0.25 * 1000) = 250, so the result is
        /// "01:15:250". The minutes field pads to two digits but is not capped.
        /// </summary>
        public static string FormatTime(float timeSeconds)
        {
            int minutes = (int)(timeSeconds / 60);
            int seconds = (int)timeSeconds - (minutes * 60);
            int milliSeconds = Mathf.FloorToInt((timeSeconds - ((minutes * 60) + seconds)) * 1000);
            return string.Format("{0:00}:{1:00}:{2:000}", minutes, seconds, milliSeconds);
        }

        /// <summary>
        /// Returns the HUD to its pre-race state. Fail-corner color tweens are stopped before the
        /// corners are hidden so a running fade no longer drives them. SetUberNitroActive(false)
        /// also re-shows the normal top UI. The circle speeds get fresh random values in [-90, 90]
        /// on every call.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < _failCorners.Length; i++)
            {
                Singleton<TweenManager>.Instance.TryStopColorCurve(_failCorners[i]);
                _failCorners[i].gameObject.SetActive(false);
            }
            for (int i = 0; i < _nitroConversionFX.Length; i++)
            {
                _nitroConversionFX[i].StopAnimationAndDeactivate();
            }
            _nitroConversionSparkImageLooper.StopAnimationAndDeactivate();
            for (int i = 0; i < _nitroBarLoadImageLoopers.Length; i++)
            {
                _nitroBarLoadImageLoopers[i].StopAnimationAndDeactivate();
            }
            _rootConstantUI.gameObject.SetActive(true);
            _imageProgressNitro.fillAmount = 0f;
            _imageProgressUberNitro.fillAmount = 0f;
            _textCombo.text = string.Empty;
            _textComboName.SetActive(false);
            _textTime.text = string.Empty;
            _chargeUberNitroFX.gameObject.SetActive(false);
            _pausePanelRoot.SetActive(false);
            _buttonPause.gameObject.SetActive(true);
            SetUberNitroActive(false);
            _imageNitroDissapear.SetActive(false);
            for (int i = 0; i < _uberNitroCircles.Length; i++)
            {
                _uberNitroCirclesSpeed[i] = UnityEngine.Random.Range(-90f, 90f);
            }
            _aiDistanceRoot.SetActive(false);
        }

        public void Pause()
        {
            _pausePanelRoot.SetActive(true);
            _buttonPause.gameObject.SetActive(false);
            // Retry is enabled when fuel is at least the race cost; equal fuel is enough.
            _buttonPauseRetry.Enabled = Singleton<UserManager>.Instance.UserFuel >= Singleton<RaceManager>.Instance.CurrentRace.FuelCost;
            // With a cost of 5, the label reads "X5".
            _textFuelRetryCost.text = "X" + Singleton<RaceManager>.Instance.CurrentRace.FuelCost;
        }

        public void Unpause()
        {
            _pausePanelRoot.SetActive(false);
            _buttonPause.gameObject.SetActive(true);
        }

        public void UpdateTimeAndSpeed(float time, float speedKmh)
        {
            _textTime.text = FormatTime(time);
            // A speed of 87.6 is shown as "KMH: 88".
            _textSpeed.text = "KMH: " + Mathf.RoundToInt(speedKmh);
        }

        /// <summary>
        /// Bar width is progress times 10 units, so a progress of 42 makes a bar 420 wide.
        /// </summary>
        public void UpdateProgressBars(float AIProgress, float UserProgress)
        {
            Vector2 vector = _AIProgressBar.rectTransform.sizeDelta;
            vector.x = AIProgress * 10f;
            _AIProgressBar.rectTransform.sizeDelta = vector;

            // The vector is reused, so the user bar takes the AI bar's height as well as the new
            // width.
            vector.x = UserProgress * 10f;
            _UserProgressBar.rectTransform.sizeDelta = vector;
        }

        public void ActivateProgressBars(bool activate)
        {
            _ProgressBars.SetActive(activate);
        }

        /// <summary>
        /// Meant to be called every frame while in uber mode. Each circle turns by deltaTime times
        /// its speed, so 45 degrees per second at a deltaTime of 0.02 gives 0.9 degrees this frame.
        /// It relies on Start having sized _uberNitroCirclesSpeed to match _uberNitroCircles.
        /// </summary>
        public void UpdateUberNitroState(float userUberNitroAmount)
        {
            _uberNitroRayFill.fillAmount = userUberNitroAmount;

            for (int i = 0; i < _uberNitroCircles.Length; i++)
            {
                _uberNitroCircles[i].rectTransform.Rotate(0, 0, Time.deltaTime * _uberNitroCirclesSpeed[i]);
            }
        }

        /// <summary>
        /// Switches which top root is visible. Entering uber mode stops the conversion effects and
        /// plays the start corners 0.02 s apart, so the fourth corner begins at 0.06 s. Leaving
        /// uber mode also stops the conversion spark and the bar-load loopers.
        /// </summary>
        public void SetUberNitroActive(bool active)
        {
            if (active)
            {
                for (int i = 0; i < _nitroConversionFX.Length; i++)
                {
                    _nitroConversionFX[i].StopAnimationAndDeactivate();
                }
                _rootTopUIUberNitro.gameObject.SetActive(true);
                _rootTopUI.gameObject.SetActive(false);

                for (int i = 0; i < _uberStartCorners.Length; i++)
                {
                    _uberStartCorners[i].ActivateAndStartAnimationDelayed(i * 0.02f, true);
                }
            }
            else
            {
                for (int i = 0; i < _nitroConversionFX.Length; i++)
                {
                    _nitroConversionFX[i].StopAnimationAndDeactivate();
                }
                _nitroConversionSparkImageLooper.StopAnimationAndDeactivate();
                for (int i = 0; i < _nitroBarLoadImageLoopers.Length; i++)
                {
                    _nitroBarLoadImageLoopers[i].StopAnimationAndDeactivate();
                }
                _rootTopUIUberNitro.gameObject.SetActive(false);
                _rootTopUI.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Clears only the combo text and the nitro fill; the combo label object and the uber
        /// values stay as they are.
        /// </summary>
        public void ResetNitroAndCombo()
        {
            _textCombo.text = string.Empty;
            _imageProgressNitro.fillAmount = 0f;
        }

        /// <summary>
        /// Updates the combo display when the multiplier changes from oldValue to newValue. The
        /// text punch-scales from 3 to 1 over 0.2 s only when the value actually changed. The nitro
        /// bar always tweens to newNitroValue over 0.3 s.
        /// </summary>
        public void ChangeCombo(int oldValue, int newValue, float newNitroValue)
        {
            if (oldValue != newValue)
            {
                Singleton<TweenManager>.Instance.TryStopScaleCurve(_textCombo);
                Singleton<TweenManager>.Instance.NewScaleCurve(
                    _textCombo,
                    new Vector3(3f, 3f, 3f),
                    new Vector3(1f, 1f, 1f),
                    0.2f,
                    TweenManager.Easing.EaseOutQuad,
                    0f,
                    TweenManager.LoopMode.None);
            }
            // Stopping first leaves a single fill tween on the bar. The new tween starts from the
            // currently displayed fill, so an interrupted tween continues from where it visibly
            // was.
            Singleton<TweenManager>.Instance.TryStopFillCurve(_imageProgressNitro);
            Singleton<TweenManager>.Instance.NewFillCurve(
                    _imageProgressNitro,
                    _imageProgressNitro.fillAmount,
                    newNitroValue,
                    0.3f,
                    TweenManager.Easing.EaseOutQuad,
                    0f,
                    TweenManager.LoopMode.None);
            // An unchanged value falls into the else branch and plays the fail spark, not the
            // conversion spark.
            if (newValue > oldValue)
            {
                _nitroConversionSparkImage.color = Color.white;
                Singleton<TweenManager>.Instance.TryStopPositionCurve(_nitroConversionSparkImage);
                // The spark slides between the old and new fill ends of the bar. With a bar 400
                // wide, a fill of 0.25 and a new value of 0.5, it moves from x = 100 to x = 200.
                Singleton<TweenManager>.Instance.NewPositionCurve(
                        _nitroConversionSparkImage,
                        new Vector3(_imageProgressNitro.rectTransform.sizeDelta.x * _imageProgressNitro.fillAmount, 0f, 0f),
                        new Vector3(_imageProgressNitro.rectTransform.sizeDelta.x * newNitroValue, 0f, 0f),
                        0.3f,
                        TweenManager.Easing.EaseOutQuad,
                        0f,
                        TweenManager.LoopMode.None);
                // The negative x scale mirrors the conversion spark for the growing case;
                // UpdateNitro sets it back to 1.
                _nitroConversionSparkImage.rectTransform.localScale = new Vector3(-1f, 1f, 1f);
                for (int i = 0; i < _nitroBarLoadImageLoopers.Length; i++)
                {
                    // The bar-load loopers start 0.1 s apart.
                    _nitroBarLoadImageLoopers[i].ActivateAndStartAnimationDelayed(0.1f * i, true);
                }
                _nitroConversionSparkImageLooper.ActivateAndStartAnimation(true);
            }
            else
            {
                Singleton<TweenManager>.Instance.TryStopPositionCurve(_nitroFailSparkImage);
                Singleton<TweenManager>.Instance.NewPositionCurve(
                        _nitroFailSparkImage,
                        new Vector3(_imageProgressNitro.rectTransform.sizeDelta.x * _imageProgressNitro.fillAmount, 0f, 0f),
                        new Vector3(_imageProgressNitro.rectTransform.sizeDelta.x * newNitroValue, 0f, 0f),
                        0.3f,
                        TweenManager.Easing.EaseOutQuad,
                        0f,
                        TweenManager.LoopMode.None);
                _nitroFailSparkImage.rectTransform.localScale = new Vector3(1f, 1f, 1f);
                _nitroFailSparkImageLooper.ActivateAndStartAnimation(true);
            }



            // A multiplier of 3 shows "x3". Zero hides both the label and the text.
            if (newValue != 0)
            {
                _textComboName.SetActive(true);
                _textCombo.text = "x" + newValue;
            }
            else
            {
                _textComboName.SetActive(false);
                _textCombo.text = string.Empty;
            }

            // Shown only on a drop from a positive combo to zero; within this file only Reset
            // hides it again.
            if (newValue == 0 && oldValue > 0)
            {
                _imageNitroDissapear.SetActive(true);
            }

            // While the uber root is visible, each positive combo update lights the next combo
            // effect in turn. With three effects the slots go 0, 1, 2, 0.
            if (newValue > 0 && _rootTopUIUberNitro.gameObject.activeSelf)
            {
                _uberNitroComboFX[_uberNitroComboFXIndex].gameObject.SetActive(true);
                _uberNitroComboFXIndex = (_uberNitroComboFXIndex + 1) % _uberNitroComboFX.Length;
            }
        }

        /// <summary>
        /// Shows every fail corner and fades its alpha linearly from 1 to 0 over 0.5 s. The corner
        /// rays start 0.05 s apart. Each corner is activated before its tween starts.
        /// </summary>
        public void FailEffect()
        {
            for (int i = 0; i < _failCorners.Length; i++)
            {
                _failCorners[i].gameObject.SetActive(true);
                Singleton<TweenManager>.Instance.TryStopColorCurve(_failCorners[i]);
                Singleton<TweenManager>.Instance.NewColorCurveAlpha(
                        _failCorners[i],
                        1f,
                        0f,
                        0.5f,
                        TweenManager.Easing.Linear,
                        0f,
                        TweenManager.LoopMode.None,
                        0f,
                        true,
                        true);
            }
            for (int i = 0; i < _failCornersRays.Length; i++)
            {
                _failCornersRays[i].ActivateAndStartAnimationDelayed(i * 0.05f, true);
            }
        }

        /// <summary>
        /// Sets the nitro, uber and ray fills directly, with no tween. When the uber value rises
        /// past the displayed fill, it shows the charge effect; on isStart it also fires the
        /// conversion effects with staggered delays and restarts the spark. When the uber value is
        /// approximately unchanged, the loopers are told to stop at the end of their current loop
        /// rather than cut off. A falling uber value only updates the fills, and within this file
        /// the charge effect is hidden only by Reset.
        /// </summary>
        public void UpdateNitro(float newNitroValue, float newUberNitroValue, bool isStart, bool isContinue, bool isFinish)
        {
            if (!Mathf.Approximately(newUberNitroValue, _imageProgressUberNitro.fillAmount))
            {
                if (newUberNitroValue > _imageProgressUberNitro.fillAmount)
                {
                    _chargeUberNitroFX.gameObject.SetActive(true);
                    if (isStart)
                    {
                        // Indices 0 to 5 are hard-coded, so _nitroConversionFX needs at least six
                        // entries. The delays are not in index order.
                        _nitroConversionFX[0].ActivateAndStartAnimationDelayed(0, false);
                        _nitroConversionFX[1].ActivateAndStartAnimationDelayed(0.4f, false);
                        _nitroConversionFX[2].ActivateAndStartAnimationDelayed(0.3f, false);
                        _nitroConversionFX[3].ActivateAndStartAnimationDelayed(0.5f, false);
                        _nitroConversionFX[4].ActivateAndStartAnimationDelayed(0.2f, false);
                        _nitroConversionFX[5].ActivateAndStartAnimationDelayed(0.1f, false);
                        _nitroConversionSparkImage.color = Color.white;
                        _nitroConversionSparkImageLooper.ActivateAndStartAnimation(false);
                        _nitroConversionSparkImage.rectTransform.localScale = new Vector3(1f, 1f, 1f);
                    }
                    // This reads the nitro fill before it is overwritten below, so the spark sits
                    // at the previously displayed end of the bar.
                    _nitroConversionSparkImage.rectTransform.anchoredPosition = new Vector3(_imageProgressNitro.rectTransform.sizeDelta.x * _imageProgressNitro.fillAmount, 0f, 0f);
                }
            }
            else
            {
                for (int i = 0; i < _nitroConversionFX.Length; i++)
                {
                    _nitroConversionFX[i].DeactivateOnNextAnimationLoop(true);
                }
                _nitroConversionSparkImageLooper.DeactivateOnNextAnimationLoop(true);
            }
            _imageProgressNitro.fillAmount = newNitroValue;
            _imageProgressUberNitro.fillAmount = newUberNitroValue;
            _uberNitroRayFill.fillAmount = newUberNitroValue;
        }

        /// <summary>
        /// Shows the distance readout and a blinking arrow only above 7 m; otherwise it hides them.
        /// The blink rate is Lerp(1, 10, 1 - (meters - 7) / 50), and the clamped Lerp makes it
        /// faster the closer the value is to 7. For example, 32 m gives t = 0.5 and a speed of 5.5,
        /// while anything at or above 57 m gives a speed of 1.
        /// </summary>
        public void CheckShowAIDistance(float meters)
        {
            float minDistance = 7; // Start Showing the arrow at this distance
            // The span over which the blink rate falls from 10 to its floor of 1.
            float maxDistance = 50;

            if (meters > minDistance)
            {
                float speed = Mathf.Lerp(1, 10, 1f - ((meters - minDistance)) / maxDistance);
                _arrowTimer += Time.deltaTime * speed;
                _aiDistanceRoot.SetActive(true);
                // The alpha follows (sin(timer * pi) + 1) / 2. One cycle takes 2 timer units,
                // which is 2 s at speed 1.
                _imageAIDistanceArrow.SetAlpha((Mathf.Sin(_arrowTimer * Mathf.PI) + 1f) * 0.5f);
                _textAIDistance.text = string.Format(GlobalConstants.Text_InGameHUD_DistanceFormat, Mathf.RoundToInt(meters).ToString());
            }
            else
            {
                _aiDistanceRoot.SetActive(false);
            }
        }

        public void HideAIDistance()
        {
            _aiDistanceRoot.SetActive(false);
        }

        /// <summary>
        /// Hiding turns off both top roots and the constant UI. Showing picks the uber or normal
        /// top root from RaceManager.UserInUberMode, independently of the last SetUberNitroActive
        /// call.
        /// </summary>
        public void ShowUI(bool show)
        {
            _rootTopUIUberNitro.gameObject.SetActive(show && Singleton<RaceManager>.Instance.UserInUberMode);
            _rootTopUI.gameObject.SetActive(show && !Singleton<RaceManager>.Instance.UserInUberMode);
            _rootConstantUI.gameObject.SetActive(show);
        }
    }
}
