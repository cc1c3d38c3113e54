using System;
using System.Collections.Generic;
using Game.Documents;
using Game.Managers;
using Game.Start;
using Game.UI;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using State = Game.RaceManager.RaceState;

namespace Game.Tests.Race
{
    public class FinishTests : RaceTest
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CrossingTheFinishLineEndsTheRaceWithItsResult(bool won)
        {
            GoToGame(won ? TournamentRace(0f) : StrongerOpponent());
            float racing = 0f, finished = 0f;
            Race.OnStateChange += (player, isUser, state) =>
            {
                racing = isUser && state == State.Straight && racing == 0f ? Time.time : racing;
                finished = isUser && state == State.Finished ? Time.time : finished;
            };

            RunUntil(() => finished > 0f);

            RaceResult result = Race.UserResult;
            Assert.Equal(won, result.Won);
            Assert.Equal(finished - racing, result.TotalSeconds, 1);
            Assert.Equal(won ? Race.CurrentRace.Reward : (int)(Parameters.RewardLostRace * Race.CurrentRace.Reward), result.RaceIncome);
            Assert.Equal(won, result.OpponentDistance > 0f);
            RunUntil(() => ScreenManager.Instance.IsScreenVisible<GameEndResultScreenController>());
            Assert.Equal(RaceManager.RaceMode.None, Race.Mode);
        }

        [Fact]
        public void TheEndResultPaysAWonRaceAndCompletesTheTournamentRace()
        {
            int coins = UserManager.Instance.UserCoins;
            GoToGame(TournamentRace(0f));

            EndResult();

            Assert.Equal(coins + Race.CurrentRace.Reward, UserManager.Instance.UserCoins);
            Assert.Equal(1, UserManager.Instance.GetCurrentTournamentRaceIndex());
            Assert.Equal(GlobalConstants.Text_InGame_YouWon, GetField<Text>(EndView, "_textResultTitle").text);
            Assert.False(EndView.ButtonRetryFuel.gameObject.activeSelf);
        }

        [Theory]
        [InlineData("ButtonOK", typeof(MenuMainScreenController))]
        [InlineData("ButtonRetryFuel", typeof(GameCircuitScreenController))]
        [InlineData("ButtonUpgrade", typeof(MenuCarUpgradeScreenController))]
        public void TheEndResultOfALostRaceOffersOkUpgradeAndRetry(string button, Type screen)
        {
            int fuel = UserManager.Instance.UserFuel;
            GoToGame(StrongerOpponent());
            EndResult();
            Assert.True(EndView.ButtonRetryFuel.gameObject.activeSelf);

            Click((ControlInput)typeof(GameEndResultScreenView).GetProperty(button).GetValue(EndView));
            RunUntil(() => ScreenManager.Instance.GetScreen(screen) != null && ScreenManager.Instance.GetScreen(screen).gameObject.activeSelf
                && !ScreenManager.Instance.IsInTransitionOrLoadingState());

            Assert.Equal(5, ScreenManager.Instance.GetScreenChannel(ScreenManager.Instance.GetScreen(screen)));
            Assert.Equal(button == "ButtonRetryFuel" ? fuel - Race.CurrentRace.FuelCost : fuel, UserManager.Instance.UserFuel);
            Assert.Equal(button == "ButtonRetryFuel", Race.Mode == RaceManager.RaceMode.Race);
        }

        [Fact]
        public void FloatingTextsAppearAndAreReleasedToThePool()
        {
            GoToGame(SoloRace("20 ooooo"));
            for (int i = 0; i < 5; i++)
                TapOnToken(i);
            InGameTextEffect combo = HUD.InGameTextPositionCombo.GetComponentInChildren<InGameTextEffect>();
            Host.RunSeconds(0.5f);
            Tap();
            InGameCursorTextEffect miss = UnityEngine.Object.FindObjectOfType<InGameCursorTextEffect>();
            RectTransform missText = GetField<Text>(miss, "_text").rectTransform;
            Vector2 start = missText.anchoredPosition;
            StartScene.Wire(miss, "_slideEffectPositionD", new Vector3(0f, 40f, 0f)); // where the text slides out to

            Assert.True(combo.gameObject.activeSelf);
            Assert.Equal(GlobalConstants.Text_InGame_Miss, GetField<Text>(miss, "_text").text);
            Host.RunSeconds(2f);
            Assert.False(combo.gameObject.activeSelf);
            Assert.Same(GameHUDScreenController.ScreenController.transform, combo.transform.parent);
            Assert.False(miss.gameObject.activeSelf);
            Assert.Same(GameCircuitScreenController.ScreenController.transform, miss.transform.parent);

            Tap();
            Assert.True(miss.gameObject.activeSelf);
            Assert.Equal(start, missText.anchoredPosition);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReplayPlaysBackTheRecordedRace(bool retried)
        {
            GoToGame(SoloRace());
            if (retried)
            {
                RunUntil(() => Race.UserIsRacing);
                Tap(); // a miss: this attempt slows down, the next one does not
                Host.RunSeconds(1f);
                Click(HUD.ButtonPause);
                Click(HUD.ButtonPauseRetry);
            }
            var path = new List<Vector3>();
            while (Race.UserRaceState != State.Finished)
            {
                Host.RunFrame();
                path.Add(Race.UserCarBehaviour.transform.position);
            }
            RunUntil(() => Time.timeScale == 1f);

            Race.BeginRace(RaceManager.RaceMode.Replay);
            var replayed = new List<Vector3>();
            for (int i = 0; i < 50; i++)
            {
                Host.RunFrame();
                replayed.Add(Race.UserCarBehaviour.transform.position);
            }

            // Each step shows the sample recorded at the step's start time: the position one step on.
            Assert.Equal(path.GetRange(1, 50), replayed);
        }

        private static GameEndResultScreenView EndView { get { return (GameEndResultScreenView)GameEndResultScreenController.ScreenController.View; } }

        /// <summary>An opponent thirty points better than the player's car, that hits every token and holds every lane.</summary>
        private static TournamentRace StrongerOpponent() { return TournamentRace(100f, 30); }

        /// <summary>Runs the race to its end and until the end result has come in.</summary>
        private static void EndResult()
        {
            RunUntil(() => ScreenManager.Instance.IsScreenVisible<GameEndResultScreenController>() && !ScreenManager.Instance.IsInTransitionOrLoadingState());
        }
    }
}
