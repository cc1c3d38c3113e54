using System.Collections.Generic;
using System.Linq;
using Game.Managers;
using Game.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests.Menus
{
    public class GameModeTests : MenuFixture
    {
        private static MenuSelectGameModeScreenView GameMode { get { return (MenuSelectGameModeScreenView)MenuSelectGameModeScreenController.ScreenController.View; } }

        /// <summary>The menus with that many races won in each tournament, then the game modes opened.</summary>
        private static void OpenGameModes(params int[] racesWon)
        {
            StartMenus();
            for (int tournament = 0; tournament < racesWon.Length; tournament++)
                for (int race = 0; race < racesWon[tournament]; race++)
                    User.CompleteTournamentRace(tournament);
            Click(MainMenu.ButtonRace);
        }

        /// <summary>What a tournament panel shows: locked, completed, or the next race.</summary>
        private static string Shows(Transform panel)
        {
            var shows = panel.GetComponent<SelectModeTournamentPanel>();
            return Showing(shows, "_lockedTournamentGameObject") ? "locked" : Showing(shows, "_completedTournamentGameObject") ? "completed" : TextOf(shows, "_tournamentRaceNumber");
        }

        [Theory]
        [InlineData(new[] { 0 }, new[] { "Race 1/4", "locked" })]
        [InlineData(new[] { 2 }, new[] { "Race 3/4", "locked" })]
        [InlineData(new[] { 4, 1 }, new[] { "completed", "Race 2/4" })]
        public void TheTournamentPanelsShowTheStagesWon(int[] racesWon, string[] shown)
        {
            OpenGameModes(racesWon);

            Assert.Equal(shown, GetField<List<Transform>>(GameMode, "_tournamentPanelsTransforms").Select(Shows));
        }

        [Theory]
        [InlineData(new[] { 1 }, 0, 1)]
        [InlineData(new[] { 4 }, 1, 0)]
        [InlineData(new[] { 4, 3 }, 1, 3)]
        public void EnteringATournamentRacesItsNextRace(int[] racesWon, int tournament, int race)
        {
            OpenGameModes(racesWon);

            Click(GameMode.ButtonsEnterTournament[tournament]);

            Assert.Same(DocumentManager.Instance.TournamentsList[tournament].RacesList[race], RaceManager.Instance.CurrentRace);
            Assert.Equal("CarA", RaceManager.Instance.UserCarInstance.CarClassId);
            Assert.NotNull(Shown<MenuRaceVersusScreenController>(5));
        }

        [Fact]
        public void AWonTournamentIsAnnouncedOnTheNextVisit()
        {
            OpenGameModes(3);
            Click(GameMode.ButtonBack);
            User.CompleteTournamentRace(0);

            Click(MainMenu.ButtonRace);

            Assert.NotNull(Shown<GenericMessageScreenController>(10000));
            Assert.Equal("Tournament completed! Tournaments won: 1", TextOf(GenericMessageScreenController.Global.View, "_text"));
            Assert.False(Saved().PendingMessageTournamentCompleted);
        }

        [Fact]
        public void ARandomRaceAtTheChosenDifficultyHasItsRewardAndAnOpponentThatMuchBetter()
        {
            OpenGameModes();
            Click(GameMode.ButtonNextDifficulty);
            Click(GameMode.ButtonNextDifficulty);
            Click(GameMode.ButtonNextDifficulty);
            Assert.Equal("Hard", TextOf(GameMode, "_textRaceDifficulty"));
            Assert.Equal("150", TextOf(GameMode, "_textRaceReward"));

            Click(GameMode.ButtonRegularRace);

            var race = RaceManager.Instance.CurrentRace;
            Assert.False(race.IsTournament);
            Assert.Equal(new[] { 2, 150, 1 }, new[] { race.Race.Difficulty, race.Reward, race.FuelCost });
            Assert.Equal(User.UserSelectedCarInstance.GetCarGameValuesWithCurrentUpgrades().GetScore() + 5f, race.OpponentCar.GetCarGameValuesWithNoUpgrades().GetScore(), 3);
            Assert.NotNull(Shown<MenuRaceVersusScreenController>(5));
        }
    }
}
