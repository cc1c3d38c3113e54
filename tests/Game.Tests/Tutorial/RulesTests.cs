using System.Linq;
using Game.Documents;
using Game.UI;
using TaldeNor.Audio;
using UnityEngine;
using Xunit;
using Step = Game.Documents.User.TutorialStep;

namespace Game.Tests.Tutorial
{
    public class RulesTests : TutorialTest
    {
        [Fact]
        public void TheDriftLessonPausesMutedUntilThePlayerHoldsAndAsksAgainWhenADriftFallsShortOfItsMeters()
        {
            StartAt(Step.INGAME1);
            RunUntil(() => Time.timeScale == 0f);
            Assert.Equal(0f, AudioManager.Instance.VolumeSoundFX);
            RaceTest.Touch(true);
            Host.RunFrames(5);
            Assert.Equal(1f, AudioManager.Instance.VolumeSoundFX);

            RaceTest.Touch(false);
            Host.RunFrame();
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Overlay.TextInGameShown);
            Assert.True(Showing(Overlay, "_pointerDriftInGame"));
            HoldThroughTheFirstLane();

            bool inLane = false;
            Race.OnHoverDriftZone += (player, isUser, t, zone, zones, isStart, isContinue, isFinish) => inLane = isUser ? !isFinish : inLane;
            RunUntil(() => TutorialEvents().Contains("Step3") && inLane);
            RaceTest.Touch(true);
            Host.RunFrames(10);
            RaceTest.Touch(false);
            RunUntil(() => TutorialEvents().Contains("Step3.1"));
            Assert.True(GetField<bool>(Race.UserPattern, "_blinkDriftZone"));
            Assert.DoesNotContain("Step4", TutorialEvents());

            PlayUntil(() => TutorialEvents().Contains("Step4"));
            Assert.False(GetField<bool>(Race.UserPattern, "_blinkDriftZone"));
        }

        [Fact]
        public void ANitroTokenPassedHalfWayUntappedPausesTheRaceUntilThePlayerTapsIt()
        {
            StartAt(Step.INGAME1);
            RunUntil(() => Time.timeScale == 0f);
            HoldThroughTheFirstLane();
            PlayUntil(() => TutorialEvents().Contains("Step5"));

            RunUntil(() => Time.timeScale == 0f);
            Assert.Equal(GlobalConstants.Text_Tutorial_InGame01Text_09, TextOf(Overlay, "_textMessageInGame"));
            Assert.True(Showing(Overlay, "_pointerDriftInGame"));
            RaceTest.Touch(true);
            Host.RunFrame();
            RaceTest.Touch(false);
            Host.RunFrames(3);

            Assert.Equal(1, Race.UserCombo);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Overlay.TextInGameShown);
            Assert.False(Showing(Overlay, "_pointerDriftInGame"));
            Assert.Equal("Step6", TutorialEvents().Last());
        }

        [Fact]
        public void ALostSecondRaceIsRetriedAtNoFuelUntilWon()
        {
            StartAt(Step.INGAME2, BuyFirstCar);
            Race.CurrentRace.OpponentCar = FirstCar; // the player's car, driven by an opponent who hits every token and lane
            Race.CurrentRace.OpponentCarAIParameters = new CarAIParameters(100f, 100f);
            int fuel = User.UserFuel;
            RunUntil(() => Time.timeScale == 0f);
            Click(Overlay.TextControlInput);

            var result = (GameEndResultScreenView)GameEndResultScreenController.ScreenController.View;
            RunUntil(() => Masked == result.ButtonRetryFuel);
            Assert.False(Race.UserResult.Won);
            RunUntil(() => TextOf(Overlay, "_maskMessageText") == GlobalConstants.Text_Tutorial_InGame02Text_03);
            Race.CurrentRace.OpponentCarAIParameters = new CarAIParameters(0f, 0f);
            Click(Masked);
            RunUntil(() => Time.timeScale == 0f);
            Click(Overlay.TextControlInput);
            PlayUntil(() => Shown<GameEndResultScreenController>(5) != null && Showing(Overlay, "_objectMessage"));

            Assert.True(Race.UserResult.Won);
            Assert.Equal(fuel, User.UserFuel);
            Assert.Equal(new[] { "Step15", "Step16.1" }, TutorialEvents());
        }

        [Fact]
        public void AMaskRemovedBeforeItsTextHasRunLeavesNoPointerBehind()
        {
            StartAt(Step.MENUS1, BuyFirstCar);
            Settle();
            RunUntil(() => Masked != null);

            Overlay.DisableMask(); // as a tap on the masked button does
            Host.RunSeconds(0.5f);

            Assert.False(Showing(Overlay, "_pointerCenter"));
        }
    }
}
