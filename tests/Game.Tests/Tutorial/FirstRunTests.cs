using Game.Documents;
using Game.Start;
using Game.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Step = Game.Documents.User.TutorialStep;

namespace Game.Tests.Tutorial
{
    public class FirstRunTests : TutorialTest
    {
        [Fact]
        public void TheFirstRaceTeachesDriftAndNitroAloneInTheTutorialCarThenSavesMenus1AndOpensTheMenus()
        {
            StartAt(Step.INGAME1);

            Assert.Equal(Parameters.Tutorial1Race01, Race.CurrentRace.Race.RaceId);
            Assert.Null(Race.CurrentRace.OpponentCar);
            Assert.Equal(Parameters.TutorialCarClassId, Race.UserCarInstance.CarClassId);
            Assert.Equal(Parameters.TutorialCarMaxSpeed, Race.UserCarInstance.GetCarGameValuesWithCurrentUpgrades().MaxSpeed);

            RunUntil(() => Time.timeScale == 0f);
            Assert.Equal(GlobalConstants.Text_Tutorial_InGame01Text_02, TextOf(Overlay, "_textMessageInGame"));
            Assert.True(Overlay.TextInGameShown);
            Assert.True(Showing(Overlay, "_pointerDriftInGame"));

            HoldThroughTheFirstLane();
            Assert.Equal(1f, Time.timeScale);

            PlayUntil(() => Masked != null);

            Assert.Equal(new[] { "Step1", "Step2", "Step3", "Step4", "Step5", "Step6", "Step7", "Step8", "Step9", "Step10" }, TutorialEvents());
            Assert.Equal(Step.MENUS1, Saved().CurrentTutorial);
            Assert.NotNull(Shown<MenuBackground3DScreenController>(0));
            Assert.NotNull(Shown<MenuHUDScreenController>(10));
            Assert.NotNull(Shown<TutorialScreenController>(20));
            Assert.Same(MainMenu.ButtonRace, Masked);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void TheMenusStartOverWithTheFirstCarAndMaskEachButtonOnTheWayToARaceUntilClickedThenSaveIngame2()
        {
            StartAt(Step.MENUS1, user =>
            {
                BuyFirstCar(user);
                user.ModifyCoins(7 - user.UserCoins);
            });
            Settle();
            RunUntil(() => Masked != null);

            Assert.Equal(Parameters.StartCoins - FirstCar.GetCarPrice(), User.UserCoins);
            Assert.Equal(new[] { FirstCar.ClassId }, User.UserBoughtCars.Keys);
            Assert.Same(MainMenu.ButtonRace, Masked);
            Click(Masked);
            Assert.NotNull(Shown<MenuSelectGameModeScreenController>(5));
            Assert.Same(((MenuSelectGameModeScreenView)MenuSelectGameModeScreenController.ScreenController.View).ButtonRegularRace, Masked);
            Click(Masked);
            Assert.NotNull(Shown<MenuRaceVersusScreenController>(5));
            Assert.Same(((MenuRaceVersusScreenView)MenuRaceVersusScreenController.ScreenController.View).ButtonOK, Masked);
            Click(Masked);
            Host.RunFrame();

            Assert.False(Showing(Overlay, "_maskObject"));
            Assert.Equal(new[] { "Step11", "Step12", "Step13", "Step14" }, TutorialEvents());
            Assert.Equal(Step.INGAME2, Saved().CurrentTutorial);
        }

        [Fact]
        public void TheSecondRaceIsAgainstAWeakerOpponentAndAWinLeadsToTheMenusAndSavesMenus2()
        {
            StartAt(Step.INGAME2, BuyFirstCar);
            Race.CurrentRace.OpponentCarAIParameters = new CarAIParameters(0f, 0f); // an opponent who taps nothing, for the player to win

            Assert.Equal(Parameters.Tutorial2Race, Race.CurrentRace.Race.RaceId);
            float weaker = Race.CurrentRace.OpponentCar.GetCarGameValuesWithNoUpgrades().GetScore() - User.UserSelectedCarInstance.GetCarGameValuesWithCurrentUpgrades().GetScore();
            Assert.InRange(weaker, Parameters.ScoreDifferenceTutorial, 0f);
            RunUntil(() => Time.timeScale == 0f);
            Assert.True(Showing(Overlay, "_objectMessage"));
            Click(Overlay.TextControlInput);
            Assert.Equal(1f, Time.timeScale);

            PlayUntil(() => Shown<GameEndResultScreenController>(5) != null && Showing(Overlay, "_objectMessage"));
            Assert.True(Race.UserResult.Won);
            Click(Overlay.TextControlInput);
            Assert.Same(((GameEndResultScreenView)GameEndResultScreenController.ScreenController.View).ButtonOK, Masked);
            Click(Masked);
            RunUntil(() => Masked != null);

            Assert.Equal(new[] { "Step15", "Step16", "Step17" }, TutorialEvents());
            Assert.Equal(Step.MENUS2, Saved().CurrentTutorial);
            Assert.NotNull(Shown<MenuMainScreenController>(5));
            Assert.Same(MainMenu.ButtonRace, Masked);
        }

        [Fact]
        public void TheLastMenusRefundTheUpgradesGuideThroughVersusAndUpgradeThenEndTheTutorialForGood()
        {
            StartAt(Step.MENUS2, user =>
            {
                BuyFirstCar(user);
                user.TryToBuyUpgrade(user.UserSelectedCarInstance, "ENGINE");
            });
            Settle();
            RunUntil(() => Masked != null);
            Assert.Equal(Parameters.StartCoins - FirstCar.GetCarPrice(), User.UserCoins);
            Assert.Equal(0, User.UserSelectedCarInstance.GetTotalUpgradesLevel());

            var versus = (MenuRaceVersusScreenView)MenuRaceVersusScreenController.ScreenController.View;
            var upgrade = (MenuCarUpgradeScreenView)MenuCarUpgradeScreenController.ScreenController.View;
            Assert.Same(MainMenu.ButtonRace, Masked);
            Click(Masked);
            Assert.Same(((MenuSelectGameModeScreenView)MenuSelectGameModeScreenController.ScreenController.View).ButtonsEnterTournament[0], Masked);
            Click(Masked);
            Assert.Same(versus.ButtonOK, Masked);
            Assert.True(GetField<Image>(Overlay, "_maskCenter").raycastTarget);
            Click(Overlay.ButtonMaskCenter);
            Assert.True(Showing(Overlay, "_objectMessage"));
            Click(Overlay.TextControlInput);
            Assert.Same(versus.ButtonUpgrade, Masked);
            Click(Masked);
            Assert.NotNull(Shown<MenuCarUpgradeScreenController>(5));
            Assert.Same(upgrade.ButtonBuyUpgrade, Masked);
            Click(Masked);
            Assert.Same(upgrade.ButtonClose, Masked);
            Click(Masked);
            Assert.Same(versus.ButtonOK, Masked);
            Click(Masked);
            Host.RunFrame();

            Assert.Equal(new[] { "Step18", "Step19", "Step20", "Step21", "Step22", "Step23", "Step24", "Step25" }, TutorialEvents());
            Assert.Equal(Step.NONE, Saved().CurrentTutorial);
            Assert.Null(Shown<TutorialScreenController>(20));

            Host.Quit();
            Host.Reset();
            ForgetSingletons();
            StartScene.Load();
            Settle();
            Assert.NotNull(Shown<MenuMainScreenController>(5));
            Assert.Null(TutorialScreenController.ScreenController);
        }
    }
}
