/*
 * Runs the post-race results screen. When it finishes transitioning in, it fills the view from the
 * race manager's user result, and on a fresh race it also counts the race and pays out winnings.
 * Its buttons then leave for the main menu, back into the race, or to the car upgrade screen.
 * Every leaving path first plays the view's exit tweens, and OnExitTweensFinished then picks the
 * next screen from two request flags, which also make the guarded buttons ignore further clicks.
 * The click handlers are attached in OnControlsActivate and rely on the view cast done in
 * OnScreenLoaded.
 */
using Game.Managers;
using TaldeNor.Audio;
using TaldeNor.DesignPatterns;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.UI
{
    public class GameEndResultScreenController : ScreenController
    {
        /// <summary>
        /// Set in OnScreenLoaded with an as-cast, so it is null if the loaded view is another type;
        /// every handler below dereferences it without a check.
        /// </summary>
        private GameEndResultScreenView _gameEndResultScreenView;
        /// <summary>
        /// An exit request sends OnExitTweensFinished to the main menu and a retry request sends it
        /// back to the race; when neither is set, that callback opens the upgrade screen instead.
        /// </summary>
        private bool _exitRequested;
        private bool _retryRequested;

        public override string SceneName
        {
            get { return "SCR_GameEndResult"; }
        }

        public override float AudioVolume
        {
            get { return 1f; }
        }

        public override bool AudioOverrides
        {
            get { return true; }
        }

        public override ScreenManager.PersistenceHint Persistence
        {
            get { return ScreenManager.PersistenceHint.KeepAlways; }
        }

        public static GameEndResultScreenController ScreenController
        {
            get { return ScreenManager.Instance.GetScreen<GameEndResultScreenController>(); }
        }

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();
            _gameEndResultScreenView = _screenView as GameEndResultScreenView;
        }

        public override void OnControlsActivate(bool isEnable)
        {
            base.OnControlsActivate(isEnable);
            if (isEnable)
            {
                // Removing each handler before adding it keeps exactly one subscription even if
                // controls are enabled twice in a row, since in C# removing a handler that isn't
                // attached does nothing.
                _gameEndResultScreenView.PanelSkip.OnInputClickEvent -= OnPanelSkipClick;
                _gameEndResultScreenView.PanelSkip.OnInputClickEvent += OnPanelSkipClick;

                _gameEndResultScreenView.ButtonUpgrade.OnInputClickEvent -= OnButtonUpgradeClick;
                _gameEndResultScreenView.ButtonUpgrade.OnInputClickEvent += OnButtonUpgradeClick;

                _gameEndResultScreenView.ButtonRetryFuel.OnInputClickEvent -= OnButtonRetryFuelClick;
                _gameEndResultScreenView.ButtonRetryFuel.OnInputClickEvent += OnButtonRetryFuelClick;

                _gameEndResultScreenView.ButtonRetryVideo.OnInputClickEvent -= OnButtonRetryVideoClick;
                _gameEndResultScreenView.ButtonRetryVideo.OnInputClickEvent += OnButtonRetryVideoClick;

                _gameEndResultScreenView.ButtonOK.OnInputClickEvent -= OnButtonOKClick;
                _gameEndResultScreenView.ButtonOK.OnInputClickEvent += OnButtonOKClick;
            }
            else
            {
                _gameEndResultScreenView.PanelSkip.OnInputClickEvent -= OnPanelSkipClick;
                _gameEndResultScreenView.ButtonUpgrade.OnInputClickEvent -= OnButtonUpgradeClick;
                _gameEndResultScreenView.ButtonRetryFuel.OnInputClickEvent -= OnButtonRetryFuelClick;
                _gameEndResultScreenView.ButtonRetryVideo.OnInputClickEvent -= OnButtonRetryVideoClick;
                _gameEndResultScreenView.ButtonOK.OnInputClickEvent -= OnButtonOKClick;
            }
        }

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();

            // Cleared on every activation so that a request from an earlier showing doesn't leave
            // the buttons below ignoring every click.
            _exitRequested = false;
            _retryRequested = false;

            MenuBackground3DScreenController.ScreenController.ShowCarNamePanel(false, true);
            MenuBackground3DScreenController.ScreenController.RemoveCarVersus();

            // The car entry animation plays only when GetTypeOfLastScreenClosed(5) reports the
            // circuit or HUD screen, not when coming from a menu.
            if (ScreenManager.Instance.GetTypeOfLastScreenClosed(5) == typeof(GameCircuitScreenController)
                || ScreenManager.Instance.GetTypeOfLastScreenClosed(5) == typeof(GameHUDScreenController))
            {
                MenuBackground3DScreenController.ScreenController.ShowCarWithAnimation(true);
            }

            // Starts the motor loop that the OK and retry handlers stop before leaving.
            AudioManager.Instance.PlayAudio(Sounds.AudioLoopMotor, true, 1f, 0f);
            AnalyticsManager.Instance.SendScreen("EndResult");
        }

        public override void OnTransitionEnd(bool isTransitionIn)
        {
            base.OnTransitionEnd(isTransitionIn);

            if (isTransitionIn)
            {
                MenuBackground3DScreenController.ScreenController.EnableCarRotationDragInput(false, 0f);

                // Coming back from the upgrade screen, which the upgrade button pushes over this
                // one, only rebuilds the view with StartTweens(false). This keeps the race
                // counter, tournament completion and coin payout in the other branch to once per
                // race instead of repeating them on each return.
                if (ScreenManager.Instance.GetTypeOfLastScreenClosed(5) == typeof(MenuCarUpgradeScreenController))
                {
                    _gameEndResultScreenView.Setup(RaceManager.Instance.UserResult);
                    _gameEndResultScreenView.StartTweens(false);
                    MenuBackground3DScreenController.ScreenController.ShowBackGround2D(true, true, 0.5f);
                    MenuBackground3DScreenController.ScreenController.SwitchCameraAngle(
                        MenuBackground3DScreenController.CameraAngle.Results, true, true);
                    MenuBackground3DScreenController.ScreenController.ShowCarNamePanel(false, true);
                }
                else
                {
                    // Each fresh arrival from a race counts exactly one race, whether it was won
                    // or lost.
                    UserManager.Instance.RaceCounter++;

                    _gameEndResultScreenView.Setup(RaceManager.Instance.UserResult);
                    MenuHUDScreenController.ScreenController.StopUpdatingCoins();

                    // Tournament progress and income are applied only on a win; a loss still
                    // counts the race and sends the finish event below.
                    if (RaceManager.Instance.UserResult.Won)
                    {
                        if (RaceManager.Instance.CurrentRace.IsTournament)
                        {
                            UserManager.Instance.CompleteTournamentRace(UserManager.Instance.GetCurrentTournamentIndex());
                        }

                        // The income is added to the balance and the same amount is reported, so a
                        // RaceIncome of 500 raises coins by 500 and logs 500 under WinRace.
                        UserManager.Instance.ModifyCoins(RaceManager.Instance.UserResult.RaceIncome);
                        AnalyticsManager.Instance.SendEventCoinsBalance("WinRace", RaceManager.Instance.UserResult.RaceIncome);
                    }

                    _gameEndResultScreenView.StartTweens(true);
                    MenuBackground3DScreenController.ScreenController.ShowBackGround2D(true, true);
                    MenuBackground3DScreenController.ScreenController.SwitchCameraAngle(MenuBackground3DScreenController.CameraAngle.Results, true, false);
                    AnalyticsManager.Instance.SendEventFinishRace(RaceManager.Instance.CurrentRace, RaceManager.Instance.UserResult);
                }
            }
        }

        private void OnPanelSkipClick(IControlInput controlInput, PointerEventData eventData)
        {
            // Tapping the skip panel stops any running tweens and does nothing else; it is not
            // guarded by the request flags.
            if (TweenManager.Instance.HasTweensActive)
                TweenManager.Instance.StopAll();
        }

        private void OnButtonUpgradeClick(IControlInput controlInput, PointerEventData eventData)
        {
            // Ignored while screens are changing or once an exit or retry has been requested, so a
            // second tap can't start another exit.
            if (ScreenManager.Instance.IsInTransitionOrLoadingState() || _exitRequested || _retryRequested)
                return;

            if (TweenManager.Instance.HasTweensActive)
                TweenManager.Instance.StopAll();

            // No flag is set here, so OnExitTweensFinished reaches its last branch and pushes the
            // upgrade screen.
            MenuBackground3DScreenController.ScreenController.ShowBackGround2D(false, true, 0.5f);
            _gameEndResultScreenView.StartExitTweens(OnExitTweensFinished);
        }

        private void OnButtonRetryFuelClick(IControlInput controlInput, PointerEventData eventData)
        {
            if (ScreenManager.Instance.IsInTransitionOrLoadingState() || _exitRequested || _retryRequested)
                return;

            // The cost is passed negated, so a FuelCost of 10 asks to subtract 10. If
            // TryModifyFuel reports false, the screen stays and the fuel purchase flow is opened
            // instead.
            if (UserManager.Instance.TryModifyFuel(-RaceManager.Instance.CurrentRace.FuelCost))
            {
                if (TweenManager.Instance.HasTweensActive)
                    TweenManager.Instance.StopAll();

                AudioManager.Instance.StopAudio(Sounds.AudioLoopMotor);
                AudioManager.Instance.StopAudio(Sounds.AudioResultPointsLoop);

                _gameEndResultScreenView.StartExitTweens(OnExitTweensFinished);

                // OnExitTweensFinished reads this flag to load the race screens again; the
                // analytics event reports the same negated cost.
                _retryRequested = true;
                AnalyticsManager.Instance.SendEventFuelBalance("EndResultRetryRace", -RaceManager.Instance.CurrentRace.FuelCost);
            }
            else
            {
                MenuHUDScreenController.ScreenController.BuyFuel();
            }
        }

        private void OnButtonRetryVideoClick(IControlInput controlInput, PointerEventData eventData)
        {
            if (ScreenManager.Instance.IsInTransitionOrLoadingState() || _exitRequested || _retryRequested)
                return;

            bool isFinished = true;
            AdsManager.Instance.ShowInterstitial("UNITY-retry-race");

            if (isFinished)
            {
                if (TweenManager.Instance.HasTweensActive)
                    TweenManager.Instance.StopAll();

                AudioManager.Instance.StopAudio(Sounds.AudioLoopMotor);
                AudioManager.Instance.StopAudio(Sounds.AudioResultPointsLoop);

                _gameEndResultScreenView.StartExitTweens(OnExitTweensFinished);

                _retryRequested = true;
            }
        }

        private void OnButtonOKClick(IControlInput controlInput, PointerEventData eventData)
        {
            if (ScreenManager.Instance.IsInTransitionOrLoadingState() || _exitRequested || _retryRequested)
                return;

            if (TweenManager.Instance.HasTweensActive)
                TweenManager.Instance.StopAll();

            AudioManager.Instance.StopAudio(Sounds.AudioLoopMotor);
            AudioManager.Instance.StopAudio(Sounds.AudioResultPointsLoop);

            MenuBackground3DScreenController.ScreenController.ShowBackGround2D(false, true, 0.5f);
            _gameEndResultScreenView.StartExitTweens(OnExitTweensFinished);
            // Marks this exit as a return to the main menu for OnExitTweensFinished.
            _exitRequested = true;
        }

        private void OnExitTweensFinished()
        {
            // Exit is checked before retry; the two are never set together, because each handler
            // that sets one returns early once either is set.
            if (_exitRequested)
            {
                // The main menu is shown with ReplaceAll, so the results screen is not left
                // beneath it.
                MenuMainScreenController menuMainScreenController =
                    ScreenManager.Instance.LoadAsyncOrGetScreen<MenuMainScreenController>(false);
                ScreenManager.Instance.ShowScreen(menuMainScreenController,
                    new ScreenManager.ShowParameters(5, 0f, 0f, true, ScreenManager.ShowMode.ReplaceAll, 0f, null, null));
            }
            else if (_retryRequested)
            {
                // Both race screens are loaded with true where the menu screens use false, then
                // shown circuit first and HUD second, with 5 and 10 as their first show parameter.
                GameCircuitScreenController gameCircuitScreenController =
                    ScreenManager.Instance.LoadAsyncOrGetScreen<GameCircuitScreenController>(true);
                GameHUDScreenController gameHUDScreenController =
                    ScreenManager.Instance.LoadAsyncOrGetScreen<GameHUDScreenController>(true);
                ScreenManager.Instance.ShowScreen(gameCircuitScreenController,
                    new ScreenManager.ShowParameters(5, 0f, 0f, true, ScreenManager.ShowMode.ReplaceAll, 0f, null, null));
                ScreenManager.Instance.ShowScreen(gameHUDScreenController,
                    new ScreenManager.ShowParameters(10, 0f, 0f, true, ScreenManager.ShowMode.ReplaceAll, 0f, null, null));
            }
            else
            {
                // The upgrade screen is pushed rather than replacing everything, with alpha
                // transitions both ways and a 0.3 argument. When it later closes, OnTransitionEnd
                // sees MenuCarUpgradeScreenController as the last closed screen and takes its
                // rebuild-only branch.
                MenuCarUpgradeScreenController menuCarUpgradeScreenController =
                    ScreenManager.Instance.LoadAsyncOrGetScreen<MenuCarUpgradeScreenController>(false);
                ScreenManager.Instance.ShowScreen(menuCarUpgradeScreenController,
                    new ScreenManager.ShowParameters(5, 0f, 0f, true,
                        ScreenManager.ShowMode.Push,
                        0.3f,
                        new ScreenTransitionAlpha(),
                        new ScreenTransitionAlpha()));
            }
        }
    }
}
