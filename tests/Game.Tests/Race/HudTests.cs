using Game.UI;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Race
{
    public class HudTests : RaceTest
    {
        [Fact]
        public void TheHudFollowsTimeSpeedProgressAndTheDistanceToTheOpponent()
        {
            GoToGame(TournamentRace(0f));
            RunUntil(() => Race.UserDistanceToAI > 10f);

            Assert.Equal(GameHUDScreenView.FormatTime(Race.UserProgressSeconds), GetField<Text>(HUD, "_textTime").text);
            Assert.Equal("KMH: " + Mathf.RoundToInt(Race.UserSpeedKmh), GetField<Text>(HUD, "_textSpeed").text);
            Assert.True(GetField<GameObject>(HUD, "_aiDistanceRoot").activeSelf);
            Assert.Equal(string.Format(GlobalConstants.Text_InGameHUD_DistanceFormat, Mathf.RoundToInt(Race.UserDistanceToAI)), GetField<Text>(HUD, "_textAIDistance").text);
            Assert.True(GetField<GameObject>(HUD, "_ProgressBars").activeSelf);
            Assert.Equal(Race.UserProgressPercentage * 10f, GetField<Image>(HUD, "_UserProgressBar").rectTransform.sizeDelta.x, 3);
            Assert.Equal(Race.OpponentProgressPercentage * 10f, GetField<Image>(HUD, "_AIProgressBar").rectTransform.sizeDelta.x, 3);
        }

        [Fact]
        public void PauseStopsTheRaceAndResumeGoesOn()
        {
            GoToGame(TournamentRace(60f));
            RunUntil(() => Race.UserIsRacing);
            Host.RunSeconds(1f);

            Click(HUD.ButtonPause);
            float seconds = Race.UserProgressSeconds;
            Vector3 position = Race.UserCarBehaviour.transform.position;
            Host.RunSeconds(1f);

            Assert.Equal(0f, Time.timeScale);
            Assert.True(GetField<GameObject>(HUD, "_pausePanelRoot").activeSelf);
            Assert.Equal(seconds, Race.UserProgressSeconds);
            Assert.Equal(position, Race.UserCarBehaviour.transform.position);

            Click(HUD.ButtonPauseResume);
            Host.RunSeconds(1f);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(GetField<GameObject>(HUD, "_pausePanelRoot").activeSelf);
            Assert.Equal(seconds + 1f, Race.UserProgressSeconds, 1);
        }

        [Fact]
        public void RetryFromThePauseCostsFuelAndStartsTheRaceAgain()
        {
            GoToGame(TournamentRace(60f));
            TapOnToken(0);
            int fuel = Managers.UserManager.Instance.UserFuel;

            Click(HUD.ButtonPause);
            Click(HUD.ButtonPauseRetry);

            Assert.Equal(fuel - Race.CurrentRace.FuelCost, Managers.UserManager.Instance.UserFuel);
            Assert.Equal(RaceManager.RaceState.Intro, Race.UserRaceState);
            Assert.Equal(0f, Race.UserProgressSeconds);
            Assert.Equal(0, Race.UserCombo);
            Assert.True(Race.UserCarBehaviour.transform.position.z < 1f);
            Assert.All(Race.UserPattern.GetComponentsInChildren<Behaviours.NitroTokenBehaviour>(), token => Assert.True(token.Pressed)); // back to be hit
            RunUntil(() => Race.UserIsRacing);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void ExitFromThePauseGoesBackToTheMenus()
        {
            GoToGame(TournamentRace(60f));
            Host.RunSeconds(1f);

            Click(HUD.ButtonPause);
            Click(HUD.ButtonPauseExit);
            RunUntil(() => ScreenManager.Instance.IsScreenVisible<MenuMainScreenController>() && !ScreenManager.Instance.IsInTransitionOrLoadingState());

            Assert.Equal(RaceManager.RaceMode.None, Race.Mode);
            Assert.Null(ScreenManager.Instance.GetScreen<GameCircuitScreenController>());
            Assert.False(ScreenManager.Instance.IsScreenVisible<GameHUDScreenController>());
            Assert.True(ScreenManager.Instance.IsScreenVisible<MenuBackground3DScreenController>());
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
