/*
 * Drives the animated race-result panel shown after a race ends. Setup stores a RaceResult, fills
 * the title, car name and retry fuel cost, and plays a win or lose sound. StartTweens then slides
 * and fades the panel in, either as a staged sequence with counting stats or as a quicker fade
 * with the final text written at once. StartExitTweens reverses the layout and registers a
 * callback that Update fires once the shared TweenManager has no active tweens. Start records each
 * element's laid-out position, and all later tweens move between those positions and fixed offsets
 * from them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TaldeNor;
using TaldeNor.UI;
using TaldeNor.Utils;
using Game.Documents;
using Game.UI;
using TaldeNor.DesignPatterns;
using Game.Managers;
using TaldeNor.Audio;

namespace Game.UI
{
    /// <summary>
    /// Setup must be called before StartTweens, because StartTweens reads _raceResult and
    /// _glowResultColor, which only Setup assigns.
    /// </summary>
    public class GameEndResultScreenView : ScreenView
    {
        /// <summary>
        /// Stat rows that slide in from the right one after another; their count sets how long the
        /// staggered intro and outro take.
        /// </summary>
        [SerializeField]
        Graphic[] _resultBoxes;

        [SerializeField]
        Graphic _carModelBox;

        [SerializeField]
        Text _textCarModel;

        [SerializeField]
        Text _textRaceTime;

        [SerializeField]
        Image _imageResultTitleGlow;

        [SerializeField]
        Image _imageResultFlagBackground;

        [SerializeField]
        Color _resultColorWon;

        [SerializeField]
        Color _resultColorLost;
        
        [SerializeField]
        Text _textResultTitle;

        [SerializeField]
        Text _textResultTitleShadow;

        [SerializeField]
        Text _textResultDriftPercent;

        [SerializeField]
        Text _textResultTokens;

        [SerializeField]
        Text _textResultMaxCombos;

        [SerializeField]
        Text _textResultUberModeTime;

        [SerializeField]
        Text _textResultIncome;

        [SerializeField]
        Graphic _bottomButtonsRoot;

        [SerializeField]
        ControlInput _panelSkip;

        [SerializeField]
        ControlInput _buttonOK;

        [SerializeField]
        ControlInput _buttonRetryVideo;

        [SerializeField]
        ControlInput _buttonRetryFuel;

        [SerializeField]
        ControlInput _buttonUpgrade;

        [SerializeField]
        Text _textRetryFuelCost;

        /// <summary>
        /// Result passed to Setup, read later by StartTweens to format and count up the stats.
        /// </summary>
        RaceResult _raceResult;

        /// <summary>
        /// Resting anchored position of the flag background, captured in Start and used as the end
        /// point of its slide and as its snap position in the quick intro.
        /// </summary>
        Vector3 _flagPosition;
        /// <summary>
        /// Glow alpha from the win or lose colour chosen in Setup; intro tweens fade the glow from
        /// 1 down to this alpha, and the exit tweens fade it from here to 0.
        /// </summary>
        Color _glowResultColor;

        Vector3 _carModelBoxPosition;

        /// <summary>
        /// Resting positions of _resultBoxes, index-aligned with that array; null until Start fills
        /// it, which also marks the layout as captured.
        /// </summary>
        List<Vector3> _resultBoxPositions;

        /// <summary>
        /// Resting position of the button bar; the hidden position is this value moved down by the
        /// bar's own rect height.
        /// </summary>
        Vector3 _bottomButtonsRootPos;

        public ControlInput PanelSkip
        {
            get
            {
                return _panelSkip;
            }
        }

        public ControlInput ButtonUpgrade
        {
            get
            {
                return _buttonUpgrade;
            }
        }

        public ControlInput ButtonRetryFuel
        {
            get
            {
                return _buttonRetryFuel;
            }
        }

        public ControlInput ButtonRetryVideo
        {
            get
            {
                return _buttonRetryVideo;
            }
        }

        public ControlInput ButtonOK
        {
            get
            {
                return _buttonOK;
            }
        }

        public delegate void ExitTweensFinishedDelegate();
        /// <summary>
        /// Callback handed to StartExitTweens, invoked by Update when the exit animation is judged
        /// finished.
        /// </summary>
        ExitTweensFinishedDelegate _onExitTweens;
        /// <summary>
        /// Set by StartExitTweens and cleared by StartTweens or by Update just before the callback
        /// runs, so the callback fires at most once per exit.
        /// </summary>
        bool _exitTweensStarted;

        void Start()
        {
            // The null check makes sure the resting layout is read only once, before any offsets
            // below are applied, so the cached positions are never the shifted ones.
            if (_resultBoxPositions == null)
            {
                _resultBoxPositions = new List<Vector3>();
                for (int i = 0; i < _resultBoxes.Length; ++i)
                {
                    _resultBoxPositions.Add(_resultBoxes[i].rectTransform.anchoredPosition);
                }

                _flagPosition = _imageResultFlagBackground.rectTransform.anchoredPosition;

                _textResultTitle.SetAlpha(0.0f);
                _textResultTitleShadow.SetAlpha(0.0f);
                _imageResultFlagBackground.SetAlpha(0.0f);
                _imageResultTitleGlow.SetAlpha(0.0f);

                _carModelBoxPosition = _carModelBox.rectTransform.anchoredPosition;
            }

            // Moves every element to its off-screen start: boxes right by 960, flag left by 1920,
            // car box left by 960 and buttons down by their height; StartTweens tweens from these
            // same offsets back to the cached positions.
            for (int i = 0; i < _resultBoxes.Length; ++i)
            {
                _resultBoxes[i].rectTransform.anchoredPosition = _resultBoxPositions[i] + Vector3.right * 960.0f;
            }

            _imageResultFlagBackground.rectTransform.anchoredPosition = _flagPosition + -Vector3.right * 1920.0f;

            _carModelBox.rectTransform.anchoredPosition = _carModelBoxPosition + -Vector3.right * 960.0f;

            // Unlike the other positions, the button bar position is read outside the guard, so it
            // has to be taken before the offset on the next line.
            _bottomButtonsRootPos = _bottomButtonsRoot.rectTransform.anchoredPosition;
            _bottomButtonsRoot.rectTransform.anchoredPosition = _bottomButtonsRootPos + -Vector3.up * _bottomButtonsRoot.rectTransform.rect.height;

            _textResultDriftPercent.SetAlpha(0.0f);
            _textResultTokens.SetAlpha(0.0f);
            _textResultMaxCombos.SetAlpha(0.0f);
            _textResultUberModeTime.SetAlpha(0.0f);
            _textResultIncome.SetAlpha(0.0f);
            _textRaceTime.SetAlpha(0.0f);
        }

        void Update()
        {
            // HasTweensActive is global to the TweenManager, so the callback waits for every
            // running tween, not only the ones this screen started.
            if (_exitTweensStarted && !Singleton<TweenManager>.Instance.HasTweensActive)
            {
                // Clearing the flag before invoking means a callback that starts new exit tweens
                // is not re-entered on the same frame.
                _exitTweensStarted = false;
                if (_onExitTweens != null)
                    _onExitTweens();
            }
        }

        public void Setup(RaceResult result)
        {
            _raceResult = result;

            _textCarModel.text = UserManager.Instance.UserSelectedCarInstance.CarClass.DisplayName;
            // Race time shows two integer digits and three decimals, e.g. 65.4321 seconds renders
            // as "65.432".
            _textRaceTime.text = string.Format("{0:00.000}", result.TotalSeconds);

            if (result.Won)
            {
                _imageResultTitleGlow.color = _resultColorWon;
                _textResultTitle.text = GlobalConstants.Text_InGame_YouWon;
                _textResultTitleShadow.text = _textResultTitle.text;
                Singleton<AudioManager>.Instance.PlayAudio(Sounds.AudioResultWin, false, 1.0f, 0.0f);
            }
            else
            {
                _imageResultTitleGlow.color = _resultColorLost;
                _textResultTitle.text = GlobalConstants.Text_InGame_YouLost;
                _textResultTitleShadow.text = _textResultTitle.text;
                // Fuel cost is only written on a loss, which matches the retry buttons being shown
                // only when the race was lost.
                _textRetryFuelCost.text = "X" + RaceManager.Instance.CurrentRace.FuelCost;
                Singleton<AudioManager>.Instance.PlayAudio(Sounds.AudioResultLose, false, 1.0f, 0.0f);
            }

            // Captures the alpha of the colour just assigned, so later fades return the glow to
            // the configured alpha and not to full opacity.
            _glowResultColor = _imageResultTitleGlow.color;

            _buttonRetryFuel.gameObject.SetActive(!result.Won);
            _buttonRetryVideo.gameObject.SetActive(!result.Won);
        }

        /// <summary>
        /// With verbose the flag slides in, the title scales down from 3x, and stats count up;
        /// otherwise elements are faded in place and the text is set at once. Both paths share the
        /// button and box slides, offset by startTime.
        /// </summary>
        public void StartTweens(bool verbose)
        {
            _exitTweensStarted = false;
            // Worked timing for verbose with four boxes: title at 0.5, boxes from 0.8 at 0.1
            // steps, stats counting from 1.2 at 0.3 steps, coins resume at 3.2.
            float startTime = verbose ? 0.5f : 0.2f;

            if (verbose)
            {
                _imageResultFlagBackground.SetAlpha(0.0f);
                _textResultTitle.SetAlpha(0.0f);
                _textResultTitleShadow.SetAlpha(0.0f);
                _imageResultTitleGlow.SetAlpha(0.0f);

                // The flag slides in from the same 1920 offset used in Start, so if these values
                // change, both places must still match.
                Singleton<TweenManager>.Instance.NewPositionCurve(_imageResultFlagBackground, _flagPosition + -Vector3.right * 1920.0f, _flagPosition, 0.3f,
                    TweenManager.Easing.EaseOutQuad, startTime);
                Singleton<TweenManager>.Instance.NewColorCurveAlpha(_imageResultFlagBackground, 0.0f, 1.0f, 0.3f,
                    TweenManager.Easing.EaseOutQuad, startTime);

                Singleton<TweenManager>.Instance.NewScaleCurve(_textResultTitle, Vector3.one * 3.0f, Vector3.one, 0.2f,
                    TweenManager.Easing.EaseOutQuad, startTime);
                Singleton<TweenManager>.Instance.NewColorCurveAlpha(_textResultTitle, 0.0f, 1.0f, 0.2f,
                    TweenManager.Easing.EaseOutQuad, startTime);

                Singleton<TweenManager>.Instance.NewColorCurveAlpha(_textResultTitleShadow, 0.0f, 1.0f, 0.2f,
                    TweenManager.Easing.Linear, startTime + 0.2f);

                // The glow starts fully opaque and settles to the colour's own alpha, giving a
                // flash after the title and shadow have appeared.
                Singleton<TweenManager>.Instance.NewColorCurveAlpha(_imageResultTitleGlow, 1.0f, _glowResultColor.a, 0.2f,
                    TweenManager.Easing.Linear, startTime + 0.3f);
            }
            else
            {
                _imageResultFlagBackground.SetAlpha(0.0f);
                _textResultTitle.SetAlpha(0.0f);
                _textResultTitleShadow.SetAlpha(0.0f);
                _imageResultTitleGlow.SetAlpha(0.0f);

                // The quick path snaps the flag home because Start left it off-screen and no
                // position tween runs for it here.
                _imageResultFlagBackground.rectTransform.anchoredPosition = _flagPosition;

                Singleton<TweenManager>.Instance.NewColorCurveAlpha(_imageResultFlagBackground, 0.0f, 1.0f, 0.3f,
                    TweenManager.Easing.EaseOutQuad, startTime);

                Singleton<TweenManager>.Instance.NewColorCurveAlpha(_textResultTitle, 0.0f, 1.0f, 0.2f,
                    TweenManager.Easing.EaseOutQuad, startTime);

                Singleton<TweenManager>.Instance.NewColorCurveAlpha(_textResultTitleShadow, 0.0f, 1.0f, 0.2f,
                    TweenManager.Easing.Linear, startTime + 0.2f);

                Singleton<TweenManager>.Instance.NewColorCurveAlpha(_imageResultTitleGlow, 1.0f, _glowResultColor.a, 0.2f,
                    TweenManager.Easing.Linear, startTime + 0.3f);
            }

            Singleton<TweenManager>.Instance.NewPositionCurve(_bottomButtonsRoot, _bottomButtonsRootPos + -Vector3.up * _bottomButtonsRoot.rectTransform.rect.height, _bottomButtonsRootPos, 0.2f,
                TweenManager.Easing.EaseOutQuad, startTime);

            // Boxes start 0.3 after the title, e.g. at 0.8 when verbose and 0.5 otherwise, and
            // each box waits a further 0.1 per index.
            startTime = startTime + 0.3f;

            float boxTweenDuration = 0.1f;

            for (int i = 0; i < _resultBoxes.Length; ++i)
            {
                Singleton<TweenManager>.Instance.NewPositionCurve(_resultBoxes[i], _resultBoxPositions[i] + Vector3.right * 960.0f, _resultBoxPositions[i], boxTweenDuration,
                    TweenManager.Easing.EaseOutQuad, startTime + boxTweenDuration * i);

                Singleton<TweenManager>.Instance.NewColorCurveAlpha(_resultBoxes[i], 0.0f, 1.0f, 0.1f,
                    TweenManager.Easing.EaseInQuad, boxTweenDuration * i);

                // One panel sound is scheduled per box, at the same start time as that box's
                // slide.
                Singleton<AudioManager>.Instance.PlayAudioNewInstance(Sounds.AudioPanel2, 1.0f, startTime + boxTweenDuration * i);
            }

            // The car box starts one box-slot after the first stat box and takes twice as long,
            // using the same 960 offset as in Start but from the left.
            Singleton<TweenManager>.Instance.NewPositionCurve(_carModelBox, _carModelBoxPosition + -Vector3.right * 960.0f, _carModelBoxPosition, boxTweenDuration * 2.0f,
                TweenManager.Easing.EaseOutQuad, startTime + boxTweenDuration);

            float tweenTime = 0.3f;
            // Stat counters begin only after the last box has had its slot, e.g. 0.8 + 4 × 0.1 =
            // 1.2 with four boxes.
            startTime = startTime + _resultBoxes.Length * boxTweenDuration;

            if (verbose)
            {
                // The text is cleared first so that nothing shows before each counter's delayed
                // tween writes to it.
                _textResultDriftPercent.text = string.Empty;
                _textResultTokens.text = string.Empty;
                _textResultMaxCombos.text = string.Empty;
                _textResultUberModeTime.text = string.Empty;
                _textResultIncome.text = string.Empty;
                _textRaceTime.text = string.Empty;

                // Each counter runs for 0.3 and starts 0.3 after the previous one, so the five
                // stats appear in order: drift, tokens, combos, uber time, income.
                Singleton<TweenManager>.Instance.NewTextContentCurve(_textResultDriftPercent, tweenTime, TweenManager.Easing.Linear, startTime + tweenTime * 0.0f, TweenManager.LoopMode.None, 0, false, false, null, "{0:00}%", 0, Mathf.RoundToInt(_raceResult.DriftPercent));
                Singleton<TweenManager>.Instance.NewTextContentCurve(_textResultTokens, tweenTime, TweenManager.Easing.Linear, startTime + tweenTime * 1.0f, TweenManager.LoopMode.None, 0, false, false, null, "{0:00}/{1:00}", 0, _raceResult.NitroTokensTotal, _raceResult.NitroTokensSuccess, _raceResult.NitroTokensTotal);
                Singleton<TweenManager>.Instance.NewTextContentCurve(_textResultMaxCombos, tweenTime, TweenManager.Easing.Linear, startTime + tweenTime * 2.0f, TweenManager.LoopMode.None, 0, false, false, null, "x{0:00}", 0, _raceResult.MaxCombo);
                Singleton<TweenManager>.Instance.NewTextContentCurve(_textResultUberModeTime, tweenTime, TweenManager.Easing.Linear, startTime + tweenTime * 3.0f, TweenManager.LoopMode.None, 0, false, false, null, "{0:00.00}s", 0.0f, _raceResult.SecondsInUberNitro);
                Singleton<TweenManager>.Instance.NewTextContentCurve(_textResultIncome, tweenTime, TweenManager.Easing.Linear, startTime + tweenTime * 4.0f, TweenManager.LoopMode.None, 0, false, false, null, "{0}", 0, _raceResult.RaceIncome);

                // Coin updates in the HUD resume half a second after the income counter has
                // finished, e.g. 1.2 + 1.5 + 0.5 = 3.2.
                MenuHUDScreenController.ScreenController.ResumeUpdatingCoins(startTime + tweenTime * 5.0f + 0.5f);

                Singleton<AudioManager>.Instance.PlayAudio(Sounds.AudioResultPointsLoop, true, 1.0f, 0.0f);
                // The race time counter ignores the stagger: it starts at 0 and runs for 3
                // seconds, the same span as the Invoke below that stops the looping sound.
                Singleton<TweenManager>.Instance.NewTextContentCurve(_textRaceTime, tweenTime * 10.0f, TweenManager.Easing.Linear, 0.0f, TweenManager.LoopMode.None, 0, false, false, null, "{0:00.000}", 0.0f, _raceResult.TotalSeconds);
                Invoke("EndRaceTimeSound", tweenTime * 10.0f);

                // Each stat flashes yellow and fades to its own colour at full alpha over the same
                // window as its counter.
                Singleton<TweenManager>.Instance.NewColorCurve(_textResultDriftPercent, Color.yellow, _textResultDriftPercent.color.SetAlpha(1.0f), tweenTime, TweenManager.Easing.Linear, startTime + tweenTime * 0.0f);
                Singleton<TweenManager>.Instance.NewColorCurve(_textResultTokens, Color.yellow, _textResultTokens.color.SetAlpha(1.0f), tweenTime, TweenManager.Easing.Linear, startTime + tweenTime * 1.0f);
                Singleton<TweenManager>.Instance.NewColorCurve(_textResultMaxCombos, Color.yellow, _textResultMaxCombos.color.SetAlpha(1.0f), tweenTime, TweenManager.Easing.Linear, startTime + tweenTime * 2.0f);
                Singleton<TweenManager>.Instance.NewColorCurve(_textResultUberModeTime, Color.yellow, _textResultUberModeTime.color.SetAlpha(1.0f), tweenTime, TweenManager.Easing.Linear, startTime + tweenTime * 3.0f);
                Singleton<TweenManager>.Instance.NewColorCurve(_textResultIncome, Color.yellow, _textResultIncome.color.SetAlpha(1.0f), tweenTime, TweenManager.Easing.Linear, startTime + tweenTime * 4.0f);
                Singleton<TweenManager>.Instance.NewColorCurve(_textRaceTime, Color.yellow, _textRaceTime.color.SetAlpha(1.0f), tweenTime * 10.0f, TweenManager.Easing.Linear, 0.0f);
            }
            else
            {
                // Formats match the counters' formats, so the quick path shows the same final
                // strings, e.g. drift 7.6 rounds to 8 and shows "08%".
                _textResultDriftPercent.text = string.Format("{0:00}%", Mathf.RoundToInt(_raceResult.DriftPercent));
                _textResultTokens.text = string.Format("{0:00}/{1:00}", _raceResult.NitroTokensSuccess, _raceResult.NitroTokensTotal);
                _textResultMaxCombos.text = string.Format("x{0:00}", _raceResult.MaxCombo);
                _textResultUberModeTime.text = string.Format("{0:00.00}s", _raceResult.SecondsInUberNitro);
                _textResultIncome.text = string.Format("{0}", _raceResult.RaceIncome);
                _textRaceTime.text = string.Format("{0:00.000}", _raceResult.TotalSeconds);
            }
        }

        /// <summary>
        /// Called by name through Invoke after the race-time count, so renaming this method breaks
        /// that call without any compile error.
        /// </summary>
        void EndRaceTimeSound()
        {
            Singleton<AudioManager>.Instance.StopAudio(Sounds.AudioResultPointsLoop);
            Singleton<AudioManager>.Instance.PlayAudio(Sounds.AudioResultPoints, false, 1.0f, 0.0f);
        }

        /// <summary>
        /// Exit timing is compressed: boxes slide out at 0.05 steps, and the callback runs only
        /// when Update sees that no tweens remain.
        /// </summary>
        public void StartExitTweens(ExitTweensFinishedDelegate onExitTweens)
        {
            _onExitTweens = onExitTweens;
            _exitTweensStarted = true;

            Singleton<TweenManager>.Instance.NewColorCurveAlpha(_imageResultFlagBackground, 1.0f, 0.0f, 0.3f,
                TweenManager.Easing.EaseOutQuad, 0.0f);
            Singleton<TweenManager>.Instance.NewColorCurveAlpha(_textResultTitle, 1.0f, 0.0f, 0.2f,
                TweenManager.Easing.EaseOutQuad, 0.2f);
            Singleton<TweenManager>.Instance.NewColorCurveAlpha(_textResultTitleShadow, 1.0f, 0.0f, 0.2f,
                TweenManager.Easing.Linear, 0.0f);
            Singleton<TweenManager>.Instance.NewColorCurveAlpha(_imageResultTitleGlow, _glowResultColor.a, 0.0f, 0.2f,
                TweenManager.Easing.Linear, 0.0f);

            // The buttons return to the same hidden offset that Start and StartTweens use, and it
            // is measured from the rect's current height.
            Singleton<TweenManager>.Instance.NewPositionCurve(_bottomButtonsRoot, _bottomButtonsRootPos, _bottomButtonsRootPos + -Vector3.up * _bottomButtonsRoot.rectTransform.rect.height, 0.2f,
                TweenManager.Easing.EaseOutQuad, 0.0f);

            float boxTweenDuration = 0.05f;

            for (int i = 0; i < _resultBoxes.Length; ++i)
            {
                Singleton<TweenManager>.Instance.NewPositionCurve(_resultBoxes[i], _resultBoxPositions[i], _resultBoxPositions[i] + Vector3.right * 960.0f, boxTweenDuration,
                    TweenManager.Easing.EaseOutQuad, i * boxTweenDuration);

                Singleton<TweenManager>.Instance.NewColorCurveAlpha(_resultBoxes[i], 1.0f, 0.0f, 0.1f,
                    TweenManager.Easing.EaseInQuad, i * 0.1f);
            }

            // The car box leaves after one box-slot and takes two, so with a 0.05 slot it moves
            // from 0.05 to 0.15.
            Singleton<TweenManager>.Instance.NewPositionCurve(_carModelBox, _carModelBoxPosition, _carModelBoxPosition + -Vector3.right * 960.0f, boxTweenDuration * 2.0f,
                TweenManager.Easing.EaseOutQuad, boxTweenDuration);
        }
    }
}
