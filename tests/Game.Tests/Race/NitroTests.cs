using Game.Behaviours;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Race
{
    public class NitroTests : RaceTest
    {
        /// <summary>Ten tokens in a row, then a drift lane of 120 m through the turn.</summary>
        private const string TokensThenLane = "20 oooooooooo 10 ------------";

        private static float NitroPerToken { get { return Mathf.Lerp(Parameters.N2OIncreaseMin, Parameters.N2OIncreaseMax, UserCar.NitroAccum / 100f); } }

        [Fact]
        public void TappingOnNitroTokensBuildsComboAndNitro()
        {
            GoToGame(SoloRace("20 o o o"));

            for (int i = 0; i < 3; i++)
                TapOnToken(i);
            Host.RunSeconds(0.5f);

            Assert.Equal(3, Race.UserCombo);
            Assert.Equal(NitroPerToken * (1f + 1.1f + 1.2f), Race.UserNitroAmount, 4);
            Assert.All(Tokens(), token => Assert.False(token.Pressed)); // Pressed: the token is still there to be hit
            Assert.Equal("x3", GetField<Text>(HUD, "_textCombo").text);
            Assert.Equal(Race.UserNitroAmount, GetField<Image>(HUD, "_imageProgressNitro").fillAmount, 4);
        }

        [Fact]
        public void AWrongTapCostsSpeedComboAndNitro()
        {
            GoToGame(SoloRace("20 o o o"));
            for (int i = 0; i < 3; i++)
                TapOnToken(i);
            float nitro = Race.UserNitroAmount, speed = Race.UserSpeedKmh;

            TapAfterToken(2);

            Assert.InRange(Race.UserSpeedKmh, speed - Parameters.KmhLoseOnPressFail, speed - Parameters.KmhLoseOnPressFail + 1f);
            Assert.Equal(0, Race.UserCombo);
            Assert.Equal(nitro - Parameters.N2OLosePercentOnPressFail / 100f, Race.UserNitroAmount, 4);
            Assert.Equal(1, Race.UserResult.Fails);
            Assert.True(GetField<GameObject>(HUD, "_imageNitroDissapear").activeSelf);
        }

        [Fact]
        public void HoldingInADriftLaneTurnsNitroIntoUberNitro()
        {
            GoToGame(SoloRace(TokensThenLane));
            for (int i = 0; i < 10; i++)
                TapOnToken(i);
            Assert.Equal(1f, Race.UserNitroAmount);

            HoldInTheLane();
            Host.RunSeconds(1f);

            float converted = Race.UserUberNitroAmount;
            Assert.InRange(converted, 0.3f, 0.5f);
            Assert.Equal(1f - converted, Race.UserNitroAmount, 4);
            float boost = Mathf.Lerp(Parameters.SpeedKmhIncreaseDriftMin, Parameters.SpeedKmhIncreaseDriftMax, UserCar.SpeedInDrift / 100f);
            Assert.Equal(boost, Race.UserCarBehaviour.BoostDriftKmh);
            Assert.Equal(Race.UserCarBehaviour.SpeedKmhNoBoost + boost, Race.UserSpeedKmh);
            Assert.Equal(converted, GetField<Image>(HUD, "_imageProgressUberNitro").fillAmount, 4);

            Touch(false);
            Host.RunFrame();
            Assert.Equal(converted, Race.UserUberNitroAmount, 2);
            Assert.Equal(0f, Race.UserCarBehaviour.BoostDriftKmh);
        }

        [Fact]
        public void UberNitroBoostsTheSpeedUntilItRunsOut()
        {
            GoToGame(SoloRace(TokensThenLane));
            for (int i = 0; i < 10; i++)
                TapOnToken(i);
            HoldInTheLane();
            RunUntil(() => Race.UserInUberMode);
            float began = Time.time;

            float boost = Mathf.Lerp(Parameters.SpeedKmhIncreaseNitroMin, Parameters.SpeedKmhIncreaseNitroMax, UserCar.NitroSpeed / 100f);
            Assert.Equal(boost, Race.UserCarBehaviour.BoostUberNitroKmh);
            Assert.Equal(0f, Race.UserNitroAmount);
            Assert.True(Race.UserSpeedKmh >= Race.UserCarBehaviour.SpeedKmhNoBoost + boost);
            Assert.True(GetField<Graphic>(HUD, "_rootTopUIUberNitro").gameObject.activeSelf);

            Touch(false);
            RunUntil(() => !Race.UserInUberMode);
            float drain = Mathf.Lerp(Parameters.NitroLosePercentPerSecondMin, Parameters.NitroLosePercentPerSecondMax, UserCar.NitroConver / 100f) / 100f;
            Assert.InRange(Time.time - began, 0.9f / drain, 1.1f / drain);
            Assert.Equal(0f, Race.UserCarBehaviour.BoostUberNitroKmh);
            Assert.Equal(0f, Race.UserUberNitroAmount);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(GetField<Graphic>(HUD, "_rootTopUIUberNitro").gameObject.activeSelf);
        }

        private static NitroTokenBehaviour[] Tokens()
        {
            return Race.UserPattern.GetComponentsInChildren<NitroTokenBehaviour>();
        }

        /// <summary>Puts the finger down as the cursor enters the drift lane, and keeps it there.</summary>
        private static void HoldInTheLane()
        {
            bool inLane = false;
            Race.OnHoverDriftZone += (player, isUser, t, zone, total, isStart, isContinue, isFinish) => inLane |= isUser && isStart;
            RunUntil(() => inLane);
            Touch(true);
            Host.RunFrame();
        }
    }
}
