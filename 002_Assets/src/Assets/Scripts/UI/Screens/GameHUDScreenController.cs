/*
 * Drives the race HUD. It links the HUD view to race manager events and reads race data every
 * frame for the time, speed, progress bars, uber nitro bar and distance to the AI. It also handles
 * pause, resume, retry and exit, and plays the sound effects that go with the race events.
 * OnScreenLoaded must run first, because it sets the view field that every other method uses.
 * Event handlers set two flags that Update reads. The pause handler saves the time scale, and the
 * resume handler restores it.
 */
using Game.Managers;
using TaldeNor.Audio;
using TaldeNor.DesignPatterns;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.UI
{
    /** Screen controller used for the HUD of the game circuit */
    public class GameHUDScreenController : ScreenController
    {
        /// <summary>
        /// Carries true when the touch panel is pressed and false when it is released, so listeners
        /// can react to touches without holding a reference to the view.
        /// </summary>
        public delegate void TouchPanelEventHandler(bool down);
        public event TouchPanelEventHandler OnTouchPanelEvent;

        /// <summary>
        /// Set once in OnScreenLoaded by casting the base view. It stays null until then, which is
        /// why Update checks it before doing anything.
        /// </summary>
        private GameHUDScreenView _gameHUDScreenView;
        /// <summary>
        /// Holds Time.timeScale as it was when pause was pressed, so resume brings back that value
        /// instead of forcing 1. For example, pausing during a 0.3 slow motion resumes at 0.3.
        /// </summary>
        private float _timeScaleBeforePause;
        /// <summary>
        /// True only while the user's uber nitro is on. OnUberNitroStateChange sets it, and Update
        /// reads it to decide whether to refresh the uber nitro amount each frame.
        /// </summary>
        private bool _userIsInUberNitro = false;
        /// <summary>
        /// Turns true when the user's race state reaches Straight. It is cleared on activation and
        /// when the finish camera takes begin. While it is true, Update checks the distance to the
        /// AI each frame.
        /// </summary>
        private bool _updateAIDistance = false;

        /// <summary>
        /// Fixed scene name returned to the base screen system for this screen.
        /// </summary>
        public override string SceneName
        {
            get
            {
                return "SCR_GameHUD";
            }
        }

        /// <summary>
        /// Asks the screen manager to keep this screen always, so it can be reactivated for later
        /// races.
        /// </summary>
        public override ScreenManager.PersistenceHint Persistence
        {
            get { return ScreenManager.PersistenceHint.KeepAlways; }
        }

        /// <summary>
        /// Looks the screen up through the ScreenManager singleton on each access. Nothing is
        /// cached here.
        /// </summary>
        public static GameHUDScreenController ScreenController
        {
            get { return Singleton<ScreenManager>.Instance.GetScreen<GameHUDScreenController>(); }
        }

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            // The cast gives null if the loaded view is not a GameHUDScreenView.
            _gameHUDScreenView = _screenView as GameHUDScreenView;
        }

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();

            // Clears values left from an earlier race before new events start arriving.
            _gameHUDScreenView.Reset();

            // subscription to race events
            Singleton<RaceManager>.Instance.OnComboChange -= OnComboChange;
            // Each handler is removed before it is added, so it stays attached only once even if
            // activation runs twice without a deactivation. Removing a handler that is not
            // attached does nothing.
            Singleton<RaceManager>.Instance.OnComboChange += OnComboChange;
            Singleton<RaceManager>.Instance.OnDrift -= OnDrift;
            Singleton<RaceManager>.Instance.OnDrift += OnDrift;
            Singleton<RaceManager>.Instance.OnSkid -= OnSkid;
            Singleton<RaceManager>.Instance.OnSkid += OnSkid;
            Singleton<RaceManager>.Instance.OnUberNitroStateChange -= OnUberNitroStateChange;
            Singleton<RaceManager>.Instance.OnUberNitroStateChange += OnUberNitroStateChange;
            Singleton<RaceManager>.Instance.OnStateChange -= OnRaceStateChange;
            Singleton<RaceManager>.Instance.OnStateChange += OnRaceStateChange;

            // finish
            Singleton<RaceManager>.Instance.OnEnterFinishSlomo -= OnEnterFinishSlomo;
            // The finish handlers use the same remove-then-add pattern as the race event handlers
            // above.
            Singleton<RaceManager>.Instance.OnEnterFinishSlomo += OnEnterFinishSlomo;
            Singleton<RaceManager>.Instance.OnBeginFinishCameraTakes -= OnBeginFinishCameraTakes;
            Singleton<RaceManager>.Instance.OnBeginFinishCameraTakes += OnBeginFinishCameraTakes;

            // Clears flags from the previous activation so Update does not show uber nitro or AI
            // distance before the new race raises them.
            _userIsInUberNitro = false;
            _updateAIDistance = false;

            // if the player is not in a tutorial, show the pause button
            _gameHUDScreenView.ButtonPause.gameObject.SetActive(Singleton<UserManager>.Instance.CurrentTutorial == Documents.User.TutorialStep.NONE);

                // Progress bars are off during the INGAME1 tutorial step. This matches Update,
                // which skips UpdateProgressBars for that same step.
                _gameHUDScreenView.ActivateProgressBars(Singleton<UserManager>.Instance.CurrentTutorial != Documents.User.TutorialStep.INGAME1);
        }

        public override void OnScreenDeactivate()
        {
            // Detaches the same seven race manager handlers that OnScreenActivate attached, so a
            // hidden HUD no longer reacts to race events.
            base.OnScreenDeactivate();

            // removal of subscriptions to race manager events
            Singleton<RaceManager>.Instance.OnComboChange -= OnComboChange;
            Singleton<RaceManager>.Instance.OnDrift -= OnDrift;
            Singleton<RaceManager>.Instance.OnSkid -= OnSkid;
            Singleton<RaceManager>.Instance.OnUberNitroStateChange -= OnUberNitroStateChange;
            Singleton<RaceManager>.Instance.OnStateChange -= OnRaceStateChange;
            // finish
            Singleton<RaceManager>.Instance.OnEnterFinishSlomo -= OnEnterFinishSlomo;
            Singleton<RaceManager>.Instance.OnBeginFinishCameraTakes -= OnBeginFinishCameraTakes;
        }

        /// <summary>
        /// When enabled, attaches the touch panel and the four pause buttons. When disabled,
        /// detaches the same set. Attaching uses remove-then-add, so repeated enables do not attach
        /// a handler twice.
        /// </summary>
        public override void OnControlsActivate(bool isEnable)
        {
            base.OnControlsActivate(isEnable);

            if (isEnable)
            {
                _gameHUDScreenView.TouchPanel.OnInputDownEvent -= OnTouchPanelDown;
                _gameHUDScreenView.TouchPanel.OnInputDownEvent += OnTouchPanelDown;
                _gameHUDScreenView.TouchPanel.OnInputUpEvent -= OnTouchPanelUp;
                _gameHUDScreenView.TouchPanel.OnInputUpEvent += OnTouchPanelUp;

                _gameHUDScreenView.ButtonPause.OnInputClickEvent -= OnPauseClick;
                _gameHUDScreenView.ButtonPause.OnInputClickEvent += OnPauseClick;
                _gameHUDScreenView.ButtonPauseResume.OnInputClickEvent -= OnPauseResumeClick;
                _gameHUDScreenView.ButtonPauseResume.OnInputClickEvent += OnPauseResumeClick;
                _gameHUDScreenView.ButtonPauseRetry.OnInputClickEvent -= OnPauseRetryClick;
                _gameHUDScreenView.ButtonPauseRetry.OnInputClickEvent += OnPauseRetryClick;
                _gameHUDScreenView.ButtonPauseExit.OnInputClickEvent -= OnPauseExitClick;
                _gameHUDScreenView.ButtonPauseExit.OnInputClickEvent += OnPauseExitClick;
            }
            else
            {
                _gameHUDScreenView.TouchPanel.OnInputDownEvent -= OnTouchPanelDown;
                _gameHUDScreenView.TouchPanel.OnInputUpEvent -= OnTouchPanelUp;

                _gameHUDScreenView.ButtonPause.OnInputClickEvent -= OnPauseClick;
                _gameHUDScreenView.ButtonPauseResume.OnInputClickEvent -= OnPauseResumeClick;
                _gameHUDScreenView.ButtonPauseRetry.OnInputClickEvent -= OnPauseRetryClick;
                _gameHUDScreenView.ButtonPauseExit.OnInputClickEvent -= OnPauseExitClick;
            }
        }

        private void Update()
        {
            // Returns without doing anything until OnScreenLoaded has provided the view.
            if (_gameHUDScreenView != null)
            {
                // Time and speed are pushed every frame. Progress, uber nitro and AI distance are
                // pushed only when their conditions allow.
                _gameHUDScreenView.UpdateTimeAndSpeed(Singleton<RaceManager>.Instance.UserProgressSeconds, Singleton<RaceManager>.Instance.UserSpeedKmh);
                if (Singleton<UserManager>.Instance.CurrentTutorial != Documents.User.TutorialStep.INGAME1)
                {
                    _gameHUDScreenView.UpdateProgressBars(Singleton<RaceManager>.Instance.OpponentProgressPercentage, Singleton<RaceManager>.Instance.UserProgressPercentage);
                }

                if (_userIsInUberNitro)
                {
                    _gameHUDScreenView.UpdateUberNitroState(Singleton<RaceManager>.Instance.UserUberNitroAmount);
                }

                if (_updateAIDistance)
                {
                    _gameHUDScreenView.CheckShowAIDistance(Singleton<RaceManager>.Instance.UserDistanceToAI);
                }
            }
        }

        /// <summary>
        /// Lets other code clear the HUD without going through activation.
        /// </summary>
        public void ResetHUDData()
        {
            _gameHUDScreenView.Reset();
        }

        private void OnTouchPanelDown(IControlInput controlInput, PointerEventData eventData)
        {
            // The null check skips the call when nothing is subscribed, since invoking an empty
            // event would throw.
            if (OnTouchPanelEvent != null)
            {
                OnTouchPanelEvent(true);
            }
        }

        private void OnTouchPanelUp(IControlInput controlInput, PointerEventData eventData)
        {
            if (OnTouchPanelEvent != null)
            {
                OnTouchPanelEvent(false);
            }
        }

        private void OnPauseClick(IControlInput controlInput, PointerEventData eventData)
        {
            // The current scale is stored before it is set to 0, so that resume can restore it.
            // Setting 0 halts time-scaled updates while the pause menu shows.
            _timeScaleBeforePause = Time.timeScale;
            Time.timeScale = 0;

            _gameHUDScreenView.Pause();

            Singleton<RaceManager>.Instance.PauseRace(true);
            Singleton<AudioManager>.Instance.Paused = true;
        }

        private void OnPauseResumeClick(IControlInput controlInput, PointerEventData eventData)
        {
            // Restores whatever scale was saved by the last pause. The view, race and audio are
            // then unpaused in the reverse of the pause steps.
            Time.timeScale = _timeScaleBeforePause;

            _gameHUDScreenView.Unpause();

            Singleton<RaceManager>.Instance.PauseRace(false);
            Singleton<AudioManager>.Instance.Paused = false;
        }

        private void OnPauseRetryClick(IControlInput controlInput, PointerEventData eventData)
        {
            // Charges the race's fuel cost as a negative change, so a cost of 5 passes -5. If
            // TryModifyFuel returns false, nothing happens and the game stays paused.
            if (Singleton<UserManager>.Instance.TryModifyFuel(-Singleton<RaceManager>.Instance.CurrentRace.FuelCost))
            {
                // Reuses the resume handler with null arguments, which it does not read. This
                // restores the time scale and unpauses the view, race and audio before the race
                // restarts.
                OnPauseResumeClick(null, null);

                _gameHUDScreenView.Reset();
                Singleton<RaceManager>.Instance.Retry();
                // Music restarts only when the circuit screen names a track and the audio manager
                // finds it. It then plays looped at the circuit's volume.
                if (!string.IsNullOrEmpty(GameCircuitScreenController.ScreenController.AudioName))
                {
                    AudioController musicAC = Singleton<AudioManager>.Instance.GetMusic(GameCircuitScreenController.ScreenController.AudioName);
                    if (musicAC != null)
                    {
                        Singleton<AudioManager>.Instance.PlayAudio(musicAC, true, GameCircuitScreenController.ScreenController.AudioVolume, 0);
                    }
                }

                // Sends analytics the same negative fuel amount that was charged above.
                Singleton<AnalyticsManager>.Instance.SendEventFuelBalance("PauseRetryRace", -Singleton<RaceManager>.Instance.CurrentRace.FuelCost);
            }
        }

        private void OnPauseExitClick(IControlInput controlInput, PointerEventData eventData)
        {
            // Clicks are ignored while the screen manager is in a transition or loading, so
            // repeated presses do not queue more menu loads.
            if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                Singleton<RaceManager>.Instance.EndRace();
                // Sets the scale to 1 directly rather than to the saved value, so the menus run at
                // normal speed.
                Time.timeScale = 1;

                MenuBackground3DScreenController menuBackground3DScreenController = Singleton<ScreenManager>.Instance.LoadAsyncOrGetScreen<MenuBackground3DScreenController>(false);
                MenuMainScreenController menuMainScreenController = Singleton<ScreenManager>.Instance.LoadAsyncOrGetScreen<MenuMainScreenController>(false);
                MenuHUDScreenController menuHUDScreenController = Singleton<ScreenManager>.Instance.LoadAsyncOrGetScreen<MenuHUDScreenController>(false);

                // All three menu screens use ReplaceAll and differ only in the first
                // ShowParameters argument, which is 0, 5 and 10.
                Singleton<ScreenManager>.Instance.ShowScreen(menuBackground3DScreenController, new ScreenManager.ShowParameters(0, 0, 0f, true, ScreenManager.ShowMode.ReplaceAll, 0f, null, null));
                Singleton<ScreenManager>.Instance.ShowScreen(menuMainScreenController, new ScreenManager.ShowParameters(5, 0, 0f, true, ScreenManager.ShowMode.ReplaceAll, 0f, null, null));
                Singleton<ScreenManager>.Instance.ShowScreen(menuHUDScreenController, new ScreenManager.ShowParameters(10, 0, 0f, true, ScreenManager.ShowMode.ReplaceAll, 0f, null, null));

                // Hides the 2D background, the car bars and the versus panels, removes the versus
                // car and resets the selected car, so the menu opens in its default state.
                menuBackground3DScreenController.ShowBackGround2D(false, false);
                menuBackground3DScreenController.ShowCarBarsPanel(false, false);
                menuBackground3DScreenController.ShowCarVersusPanels(false, false);
                MenuBackground3DScreenController.ScreenController.RemoveCarVersus();

                menuBackground3DScreenController.ResetSelectedCar();
                Singleton<AudioManager>.Instance.Paused = false;
            }
        }

        /// <summary>
        /// Reacts only to the user's car. Turning on plays the enter sound and a looping sound and
        /// shows the nitro text. Turning off resets nitro and combo, and it stops the loop and
        /// plays the end sound only if the loop is still playing.
        /// </summary>
        private void OnUberNitroStateChange(int playerIndex, bool isUser, bool isEnabled)
        {
            if (isUser)
            {
                _userIsInUberNitro = isEnabled;
                _gameHUDScreenView.SetUberNitroActive(isEnabled);
                if (!isEnabled)
                {
                    _gameHUDScreenView.ResetNitroAndCombo();
                }
                if (isEnabled)
                {
                    Singleton<AudioManager>.Instance.PlayAudio(Sounds.AudioUberNitroEnter, false, 1, 0);
                    Singleton<AudioManager>.Instance.PlayAudio(Sounds.AudioUberNitroLoop, true, 1, 0);
                    InGameTextEffect.CreateAndStartEffect(InGameTextEffect.EffectType.NITRO, gameObject, _gameHUDScreenView.InGameTextPositionTop, GlobalConstants.Text_InGame_EffectNitro);
                }
                else
                {
                    if (Sounds.AudioUberNitroLoop.AudioSource.isPlaying)
                    {
                        Singleton<AudioManager>.Instance.StopAudio(Sounds.AudioUberNitroLoop);
                        Singleton<AudioManager>.Instance.PlayAudio(Sounds.AudioUberNitroEnd, false, 1, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only to the user's combo. A rise to a positive value plays the success sound, and
        /// every multiple of five shows the combo effect unless the user is in uber mode. Any other
        /// change plays the fail sound and the fail effect. For example, 4 to 5 gives success and
        /// the combo effect, 3 to 3 gives a fail, and 5 to 0 gives a fail.
        /// </summary>
        private void OnComboChange(int playerIndex, bool isUser, int oldValue, int newValue, float newNitroValue)
        {
            if (isUser)
            {
                _gameHUDScreenView.ChangeCombo(oldValue, newValue, newNitroValue);
                if (newValue > 0 && newValue > oldValue)
                {
                    Singleton<AudioManager>.Instance.PlayAudioNewInstance(Sounds.AudioNitroButtonSuccess, 1, 0);
                    if (newValue % 5 == 0 && !Singleton<RaceManager>.Instance.UserInUberMode)
                    {
                        InGameTextEffect.CreateAndStartEffect(InGameTextEffect.EffectType.COMBO, gameObject, _gameHUDScreenView.InGameTextPositionCombo, string.Empty);
                        Singleton<AudioManager>.Instance.PlayAudio(Sounds.AudioCombo, false, 1, 0);
                    }
                }
                else
                {
                    Singleton<AudioManager>.Instance.PlayAudio(Sounds.AudioNitroButtonFail, false, 1, 0);
                    _gameHUDScreenView.FailEffect();
                }
            }
        }

        /// <summary>
        /// The nitro view is updated on every drift event from the user. A start plays the start
        /// sound and the drift loop. A finish stops the loop only if it is playing. A continue
        /// event only updates the view.
        /// </summary>
        private void OnDrift(int playerIndex, bool isUser, bool isStart, bool isContinue, bool isFinish, float trackPos, float driftAngle, float driftCompletionPercentage, float newNitroValue, float newUberNitroValue)
        {
            if (isUser)
            {
                _gameHUDScreenView.UpdateNitro(newNitroValue, newUberNitroValue, isStart, isContinue, isFinish);
                if (isStart)
                {
                    Singleton<AudioManager>.Instance.PlayAudio(Sounds.AudioDriftStart, false, 1, 0);
                    Singleton<AudioManager>.Instance.PlayAudio(Sounds.AudioDriftLoop, true, 1, 0);
                }
                else
                {
                    if (isFinish)
                    {
                        if (Sounds.AudioDriftLoop.AudioSource.isPlaying)
                        {
                            Singleton<AudioManager>.Instance.StopAudio(Sounds.AudioDriftLoop);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same start and finish pattern as drift, with a skid loop and no view update.
        /// </summary>
        private void OnSkid(int playerIndex, bool isUser, bool isStart, bool isContinue, bool isFinish)
        {
            if (isUser)
            {
                if (isStart)
                {
                    Singleton<AudioManager>.Instance.PlayAudio(Sounds.AudioSkidLoop, true, 1, 0);
                }
                else
                {
                    if (isFinish)
                    {
                        if (Sounds.AudioSkidLoop.AudioSource.isPlaying)
                        {
                            Singleton<AudioManager>.Instance.StopAudio(Sounds.AudioSkidLoop);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Straight turns on the per-frame AI distance check. Finished stops the uber nitro loop,
        /// plays the two finish sounds, hides the pause button and the UI, and shows win or lose
        /// text based on the user's result.
        /// </summary>
        private void OnRaceStateChange(int playerIndex, bool isUser, RaceManager.RaceState newState)
        {
            if (isUser && newState == RaceManager.RaceState.Straight)
            {
                _updateAIDistance = true;
            }

            if(isUser && newState == RaceManager.RaceState.Finished)
            {
                Singleton<AudioManager>.Instance.StopAudio(Sounds.AudioUberNitroLoop);
                Singleton<AudioManager>.Instance.PlayAudio(Sounds.AudioFinish , false, 1, 0);
                Singleton<AudioManager>.Instance.PlayAudio(Sounds.AudioFinishCar, false, 1, 1);
                _gameHUDScreenView.ButtonPause.gameObject.SetActive(false);
                _gameHUDScreenView.ShowUI(false);
                if (Singleton<RaceManager>.Instance.UserResult.Won)
                {
                    InGameTextEffect.CreateAndStartEffect(InGameTextEffect.EffectType.FINISH_WIN, gameObject, _gameHUDScreenView.InGameTextPositionTop, GlobalConstants.Text_InGame_YouWon);
                }
                else
                {
                    InGameTextEffect.CreateAndStartEffect(InGameTextEffect.EffectType.FINISH_LOSE, gameObject, _gameHUDScreenView.InGameTextPositionTop, GlobalConstants.Text_InGame_YouLost);
                }
            }
        }

        private void OnEnterFinishSlomo()
        {
            // Starts a fade on the circuit's music track and plays the slow-motion sound.
            Singleton<AudioManager>.Instance.StartFade(Singleton<AudioManager>.Instance.GetMusic(GameCircuitScreenController.ScreenController.AudioName), 0f, 0.5f, true);
            Singleton<AudioManager>.Instance.PlayAudio(Sounds.AudioSlomo, false, 1f, 0f);
        }

        public void OnBeginFinishCameraTakes()
        {
            // Hides the UI again and stops the AI distance checks, so nothing overlays the finish
            // camera takes.
            _gameHUDScreenView.ShowUI(false);
            _updateAIDistance = false;
        }
    }
}
