using Game.Documents;
using Game.Managers;
using Game.Start;
using Game.UI;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game started as the engine starts it, for a player past the tutorials, in the menus; a race is then
    /// entered as the versus menu enters it, on the start's circuit of the race's scene.
    /// </summary>
    public abstract class RaceTest : EngineTest
    {
        private int _token = -1;
        private bool _onToken;

        protected static RaceManager Race { get { return RaceManager.Instance; } }

        protected static GlobalParameters Parameters { get { return DocumentManager.GlobalParameters; } }

        /// <summary>The game values of the player's car.</summary>
        protected static CarGameValues UserCar { get { return UserManager.Instance.UserSelectedCarInstance.GetCarGameValuesWithCurrentUpgrades(); } }

        protected static GameHUDScreenView HUD { get { return (GameHUDScreenView)GameHUDScreenController.ScreenController.View; } }

        protected RaceTest()
        {
            StartScene.Load();
            UserManager.Instance.CurrentTutorial = User.TutorialStep.NONE;
            Assert.True(Host.RunUntil(() => ScreenManager.Instance.IsScreenVisible<MenuMainScreenController>() && !ScreenManager.Instance.IsInTransitionOrLoadingState(), 100));
        }

        /// <summary>
        /// The player's current tournament race, its opponent made as the mode menu makes it (stronger or weaker by
        /// opponentOffset points), tapping tokens and holding drift lanes with that success percentage.
        /// </summary>
        protected static TournamentRace TournamentRace(float aiSuccessPercent, int opponentOffset = 0)
        {
            TournamentRace race = UserManager.Instance.GetCurrentTournamentRace();
            race.EnemyOffsetEasy += opponentOffset;
            race.GenerateTournamentOpponent(UserManager.Instance.UserSelectedCarInstance);
            race.OpponentCarAIParameters = new CarAIParameters(aiSuccessPercent, aiSuccessPercent);
            return race;
        }

        /// <summary>A race alone, as only the first in-game tutorial has it: the tournament's race, or on its circuit with that pattern.</summary>
        protected static TournamentRace SoloRace(string pattern = null)
        {
            UserManager.Instance.CurrentTutorial = User.TutorialStep.INGAME1;
            Documents.Race track = UserManager.Instance.GetCurrentTournamentRace().Race;
            if (pattern != null)
                track = new Documents.Race { RaceId = "TEST", Scene = track.Scene, Circuit = track.Circuit, Pattern = pattern, InitSpeed = 80 };
            return new TournamentRace(track, 100, 1);
        }

        /// <summary>
        /// Shows the race's circuit on channel 5 and the HUD on channel 10, replacing all, as
        /// MenuRaceVersusScreenController.GoToGame does; runs frames until the race has begun.
        /// </summary>
        protected void GoToGame(TournamentRace race)
        {
            Race.CurrentRace = race;
            ScreenManager screens = ScreenManager.Instance;
            GameCircuitScreenController circuit = screens.LoadAsyncOrGetScreen<GameCircuitScreenController>(true);
            GameHUDScreenController hud = screens.LoadAsyncOrGetScreen<GameHUDScreenController>(true);
            screens.ShowScreen(circuit, new ScreenManager.ShowParameters(5, 0f, 0f, true, ScreenManager.ShowMode.ReplaceAll, 0f, null, null));
            screens.ShowScreen(hud, new ScreenManager.ShowParameters(10, 0f, 0f, true, ScreenManager.ShowMode.ReplaceAll, 0f, null, null));
            Assert.True(Host.RunUntil(() => Race.UserRaceState != RaceManager.RaceState.None, 300));
            Race.OnHoverNitroToken += (player, isUser, token, total, isStart, isContinue, isFinish, firstHalfPassed) =>
            {
                if (isUser)
                {
                    _token = token;
                    _onToken = !isFinish;
                }
            };
        }

        /// <summary>The player's finger on the HUD's touch panel: down or up.</summary>
        public static void Touch(bool down)
        {
            if (down)
                ExecuteEvents.Execute(HUD.TouchPanel.gameObject, new PointerEventData(null), ExecuteEvents.pointerDownHandler);
            else
                ExecuteEvents.Execute(HUD.TouchPanel.gameObject, new PointerEventData(null), ExecuteEvents.pointerUpHandler);
        }

        /// <summary>A tap: down for one frame, then up.</summary>
        protected static void Tap()
        {
            Touch(true);
            Host.RunFrame();
            Touch(false);
        }

        /// <summary>Runs until the player's cursor is on the token, then taps.</summary>
        protected void TapOnToken(int index) { TapWhen(index, true); }

        /// <summary>Runs until the player's cursor has just left the token, then taps.</summary>
        protected void TapAfterToken(int index) { TapWhen(index, false); }

        private void TapWhen(int token, bool onToken)
        {
            RunUntil(() => _token == token && _onToken == onToken);
            Tap();
        }

        protected static void Click(ControlInput button)
        {
            ExecuteEvents.Execute(button.gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);
        }

        protected static void RunUntil(System.Func<bool> condition, int maxFrames = 3000)
        {
            Assert.True(Host.RunUntil(condition, maxFrames));
        }
    }
}
