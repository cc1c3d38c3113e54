using System;
using System.Collections.Generic;
using System.IO;
using Game.Documents;
using UnityEngine;
using Xunit;

namespace Game.Tests.Data
{
    public class PlayerTests : DataTest
    {
        [Fact]
        public void ANewProfileIsSavedEncryptedAndLoadedOnTheNextStart()
        {
            StartGame();
            Assert.Equal(1000, Users.UserCoins);
            Assert.Equal(5, Users.UserFuel);
            Assert.Equal("CarA", Users.UserCarModel);
            Guid player = Users.UserGuid;
            CarInstance car = Users.UserSelectedCarInstance;
            Users.TryToBuyCar(car);
            Users.TryToBuyUpgrade(car, "NITRO");
            Users.TryModifyFuel(-1);

            RestartGame();

            Assert.DoesNotContain("NITRO", File.ReadAllText(Path.Combine(DataPath, "prefs")));
            Assert.Equal(player, Users.UserGuid);
            Assert.Equal(1000 - 600 - 120, Users.UserCoins);
            Assert.Equal(4, Users.UserFuel);
            Assert.Equal(1, Users.UserSelectedCarInstance.GetUpgradeCurrentLevel("NITRO"));
        }

        [Fact]
        public void ADamagedProfileGivesANewOne()
        {
            StartGame();
            Guid player = Users.UserGuid;
            PlayerPrefs.SetString("ud", PlayerPrefs.GetString("ud").Substring(4));

            RestartGame();

            Assert.NotEqual(player, Users.UserGuid);
        }

        [Fact]
        public void BuysACarAndItsUpgradesWithTheCoinsItHas()
        {
            StartGame();
            var bought = new List<CarInstance>();
            Users.OnBuyCarSuccess += bought.Add;
            CarInstance car = new CarInstance(Documents.GetCarClass("CarA"), Guid.Empty);

            Assert.True(Users.TryToBuyCar(car));
            Assert.False(Users.TryToBuyCar(new CarInstance(Documents.GetCarClass("CarB"), Guid.Empty)));

            Assert.Equal(new[] { car }, bought);
            Assert.Equal(new[] { "CarA" }, Users.UserBoughtCars.Keys);
            Assert.Equal(Users.UserGuid, car.OwnerGUID);
            Assert.Equal(400, Users.UserCoins);

            Assert.True(Users.TryToBuyUpgrade(car, "ENGINE"));
            Assert.Equal(400 - 120, Users.UserCoins);
            Users.ModifyCoins(10000);
            Assert.True(Users.TryToBuyUpgrade(car, "ENGINE"));
            Assert.True(Users.TryToBuyUpgrade(car, "ENGINE"));
            Assert.False(Users.TryToBuyUpgrade(car, "ENGINE"));
            Assert.Equal(10280 - 250 - 500, Users.UserCoins);
            Assert.Equal(3, car.GetUpgradeCurrentLevel("ENGINE"));
        }

        [Fact]
        public void SpendsFuelAndRefillsItOverTimeUpToTheMaximum()
        {
            StartGame();
            Host.RunFrame();

            Assert.True(Users.TryModifyFuel(-3));
            Assert.False(Users.TryModifyFuel(-3));
            Assert.Equal(2, Users.UserFuel);
            Assert.InRange(Users.GetTimeSpanForCompleteFuelRefill().TotalMinutes, 29.9, 30);

            Profile.LastRefillDate = DateTime.Now.AddMinutes(-10);
            Host.RunFrame();
            Assert.Equal(3, Users.UserFuel);
            for (int i = 0; i < 4; i++)
            {
                Profile.LastRefillDate = DateTime.Now.AddMinutes(-10);
                Host.RunFrame();
            }
            Assert.Equal(5, Users.UserFuel);
        }

        [Fact]
        public void RefillsTheFuelOfTheTimeAwayOnResume()
        {
            StartGame();
            Users.TryModifyFuel(-4);
            DateTime away = DateTime.Now.AddMinutes(-25);
            Profile.LastRefillDate = away;

            Host.SendApplicationPause(false);

            Assert.Equal(3, Users.UserFuel);
            Assert.Equal(away.AddMinutes(20), Users.UserLastRefillDate);
        }

        [Fact]
        public void CompletingTheRacesOfATournamentMovesOnToTheNext()
        {
            StartGame();
            var completed = new List<Tournament>();
            int gameCompleted = 0;
            Users.OnTournamentCompleted += (index, tournament) => completed.Add(tournament);
            Users.OnGameCompleted += () => gameCompleted++;
            IList<Tournament> tournaments = Documents.TournamentsList;

            Users.CompleteTournamentRace(0);
            Assert.Same(tournaments[0].RacesList[1], Users.GetCurrentTournamentRace());
            for (int i = 1; i < 4; i++)
                Users.CompleteTournamentRace(0);

            Assert.Equal(new[] { tournaments[0] }, completed);
            Assert.Equal(1, Users.GetCurrentTournamentIndex());
            Assert.Same(tournaments[1].RacesList[0], Users.GetCurrentTournamentRace());
            for (int i = 0; i < 4; i++)
                Users.CompleteTournamentRace(1);
            Assert.Equal(1, gameCompleted);
            Assert.Null(Users.GetCurrentTournamentRace());
        }

        [Fact]
        public void TheTutorialStepsFollowInOrderAndAreSaved()
        {
            StartGame();
            var finished = new List<User.TutorialStep>();
            Users.OnTutorialFinished += finished.Add;

            for (int i = 0; i < 4; i++)
                Users.CurrentTutorialFinished();
            RestartGame();

            Assert.Equal(new[] { User.TutorialStep.INGAME1, User.TutorialStep.MENUS1, User.TutorialStep.INGAME2, User.TutorialStep.MENUS2 }, finished);
            Assert.Equal(User.TutorialStep.NONE, Users.CurrentTutorial);
        }

        [Fact]
        public void ARaceClearedFromATournamentStaysClearedOnTheNextStart()
        {
            StartGame();
            Users.CompleteTournamentRace(0);
            Users.CompleteTournamentRace(0);

            Users.ClearLastTournamentRace(0);
            RestartGame();

            Assert.Equal(1, Users.GetTournamentHighestCompletedRace(0));
        }
    }
}
