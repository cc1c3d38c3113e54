using Game.Managers;
using Game.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests.Menus
{
    public class VersusTests : MenuFixture
    {
        private static MenuRaceVersusScreenView Versus { get { return (MenuRaceVersusScreenView)MenuRaceVersusScreenController.ScreenController.View; } }

        private static MenuBackground3DScreenView Background { get { return (MenuBackground3DScreenView)MenuBackground3DScreenController.ScreenController.View; } }

        /// <summary>The menus with that many races of the first tournament won, then its next race entered.</summary>
        private static void EnterTournament(int fuel = 5, int racesWon = 0)
        {
            StartMenus(fuel: fuel);
            for (int i = 0; i < racesWon; i++)
                User.CompleteTournamentRace(0);
            Click(MainMenu.ButtonRace);
            Click(((MenuSelectGameModeScreenView)MenuSelectGameModeScreenController.ScreenController.View).ButtonsEnterTournament[0]);
        }

        [Fact]
        public void ShowsTheOpponentAndTheFuelCost()
        {
            EnterTournament(racesWon: 3);
            Host.RunSeconds(2f);

            Assert.Equal("X2", TextOf(Versus, "_textFuelCost"));
            Assert.Equal("Pro", TextOf(GetField<CarBarsPanel>(Background, "_barsPanelCar2"), "_textCarName"));
            Assert.Same(Background.CarBehaviours[1], GetField<Component>(Background, "_currentCarVS"));
            Assert.Equal(GetField<Transform>(Background, "_carInstancePositionVS").position, Background.CarBehaviours[1].transform.position);
        }

        [Fact]
        public void OkSpendsTheFuelAndLoadsTheRace()
        {
            EnterTournament(fuel: 5);
            Host.RegisterScreenScene("LVL_Circuit01", typeof(GameCircuitScreenView), typeof(Canvas));

            Click(Versus.ButtonOK);
            Assert.Equal(4, Saved().Fuel);

            Assert.True(Host.RunUntil(() => Shown<GameHUDScreenController>(10) != null, 200));
            Assert.True(GameCircuitScreenController.ScreenController.gameObject.activeSelf);
        }

        [Fact]
        public void OkWithoutEnoughFuelOffersFuel()
        {
            EnterTournament(fuel: 0);

            Click(Versus.ButtonOK);
            Host.RunSeconds(1.5f);

            Assert.NotNull(Shown<MenuBuyFuelScreenController>(10000));
            Assert.Null(GameCircuitScreenController.ScreenController);
            Assert.Equal(0, User.UserFuel);
        }

        [Fact]
        public void OkIsRefusedWhileTheCarLacksTheUpgradesTheRaceRequires()
        {
            EnterTournament(racesWon: 3);

            Click(Versus.ButtonOK);

            Assert.NotNull(Shown<GenericMessageScreenController>(10000));
            Assert.Equal("Your car is not ready. Buy 2 more upgrades to enter this race.", TextOf(GenericMessageScreenController.Global.View, "_text"));
            Assert.Equal(5, User.UserFuel);
        }

        [Fact]
        public void UpgradingFromTheVersusMakesTheRaceEasier()
        {
            EnterTournament(racesWon: 3);
            Click(Versus.ButtonUpgrade);
            var upgrades = (MenuCarUpgradeScreenView)MenuCarUpgradeScreenController.ScreenController.View;
            Click(upgrades.ButtonBuyUpgrade);
            Click(upgrades.ButtonBuyUpgrade);

            Click(upgrades.ButtonClose);
            Click(Versus.ButtonOK);

            Assert.Equal(2, RaceManager.Instance.CurrentRace.Race.Difficulty);
            Assert.Equal(3, User.UserFuel);
        }

        [Fact]
        public void BackReturnsToTheGameModes()
        {
            EnterTournament();

            Click(Versus.ButtonBack);
            Host.RunSeconds(2f);

            Assert.NotNull(Shown<MenuSelectGameModeScreenController>(5));
            Assert.False(MenuRaceVersusScreenController.ScreenController.gameObject.activeSelf);
            Assert.False(Showing(Background, "_background2D"));
            Assert.Null(GetField<Component>(Background, "_currentCarVS"));
        }

        [Theory]
        [InlineData(1, 3)]
        [InlineData(2, 2)]
        [InlineData(4, 1)]
        [InlineData(6, 0)]
        public void ATournamentRaceIsHarderTheFewerUpgradesTheCarHas(int upgrades, int difficulty)
        {
            StartMenus();
            User.UserSelectedCarInstance.UpgradesLevels["ENGINE"] = upgrades / 2;
            User.UserSelectedCarInstance.UpgradesLevels["NITRO"] = upgrades - upgrades / 2;
            var race = DocumentManager.Instance.TournamentsList[0].RacesList[3];

            race.GenerateTournamentOpponent(User.UserSelectedCarInstance);

            Assert.Equal(difficulty, race.Race.Difficulty);
            Assert.Equal(difficulty, race.GetDifficulty(User.UserSelectedCarInstance));
        }
    }
}
