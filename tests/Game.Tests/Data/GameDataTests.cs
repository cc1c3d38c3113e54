using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Game.Documents;
using Game.Managers;
using LabCave;
using NiceJson;
using SpreadsheetService;
using TaldeNor.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.Data
{
    public class GameDataTests : DataTest
    {
        [Fact]
        public void LoadsTheGameDataShippedWithTheGame()
        {
            StartGame();

            CarClass car = Documents.GetCarClass("CarA");
            Assert.Equal(new[] { "CarA", "CarB" }, Documents.CarClassesList.Select(c => c.ClassId));
            Assert.Equal(new[] { "BRAKES", "ENGINE", "TURBO", "TRANSMISSION", "WHEELS", "NITRO" }, car.Upgrades.Keys);
            Assert.Equal(3, car.GetUpgradeMaxLevel("ENGINE"));
            Assert.Equal(250, car.GetUpgradePriceAtLevel("ENGINE", 2));
            Assert.Equal(8f, car.GetUpgradeCarGameValuesAtLevel("ENGINE", 2).MaxSpeed);
            Assert.Equal(600, car.GetCarPrice());

            Assert.Equal(8, Documents.RacesList.Count);
            Assert.Equal(100f, Documents.GetRace("C02_B").InitSpeed);

            TournamentRace race = Documents.TournamentsList[1].RacesList[1];
            Assert.Equal(new[] { 4, 4 }, Documents.TournamentsList.Select(t => t.RacesList.Count));
            Assert.Same(Documents.GetRace("C01_B"), race.Race);
            Assert.Equal(500, race.Reward);
            Assert.Equal(6, race.UpgradesLimitMedium);
            Assert.Equal("CarB", race.OpponentCar.ClassId);
            Assert.Equal(80f, race.OpponentCarAIParameters.TokenSuccesPercent);

            Assert.Equal(1000, DocumentManager.GlobalParameters.StartCoins);
            Assert.Equal(10f, DocumentManager.GlobalParameters.MinutesBetweenFuelRefill);
            Assert.Equal(0.15f, DocumentManager.GlobalParameters.ScoreWeightAcceleration);
            Assert.Equal("TUT2_RACE", DocumentManager.GlobalParameters.Tutorial2Race);
        }

        [Theory]
        [InlineData(1, 123f)]
        [InlineData(2, 80f)]
        public void ATempCopyIsLoadedOnlyWhenItsVersionIsTheShippedOne(int tempVersion, float initSpeed)
        {
            WriteTempSheet("Version", "[{\"Value\": " + tempVersion + "}]");
            WriteTempSheet("Races", ShippedSheet("Races").Replace("\"InitSpeed\": 80", "\"InitSpeed\": 123"));

            StartGame();

            Assert.Equal(initSpeed, Documents.GetRace("C01_A").InitSpeed);
        }

        [Theory]
        [InlineData("Races", "]", "")]
        [InlineData("TournamentRaces", "\"Reward\": 200, ", "")]
        [InlineData("GlobalParameters", "\"Value\": 5}", "\"Value\": 2.5}")]
        public void ATempSheetThatFailsToLoadGivesTheShippedData(string sheet, string text, string damage)
        {
            StartGame();
            string shipped = LoadedData();
            WriteTempSheet("Version", ShippedSheet("Version"));
            WriteTempSheet(sheet, ShippedSheet(sheet).Replace(text, damage));

            RestartGame();

            Assert.Equal(shipped, LoadedData());
        }

        [Fact]
        public void AnOnlineRefreshOfTheShippedVersionSavesEverySheetThatTheNextStartLoads()
        {
            Dictionary<string, string> sheets = new[] { "Version", "GlobalParameters", "Races", "Tournaments", "TournamentRaces", "Cars", "CarA", "CarB" }.ToDictionary(s => s, ShippedSheet);
            sheets["Races"] = sheets["Races"].Replace("\"InitSpeed\": 80", "\"InitSpeed\": 123");
            using (Serve(sheets))
            {
                StartGame();
                Assert.Equal(80f, Documents.GetRace("C01_A").InitSpeed);
                Assert.True(RunUntilAnswered(() => sheets.Keys.All(s => File.Exists(TempSheetPath(s)))));
            }

            RestartGame();

            Assert.Equal(123f, Documents.GetRace("C01_A").InitSpeed);
        }

        [Fact]
        public void AServedVersionOtherThanTheShippedOneSavesNoSheetAndAsksForAnUpdate()
        {
            bool asked = false;
            using (Serve(new Dictionary<string, string> { { "Version", "[{\"Value\": 2}]" }, { "Races", ShippedSheet("Races") } }))
            {
                StartGame();
                Documents.OnShouldUpdateGame += () => asked = true;
                Assert.True(RunUntilAnswered(() => asked));
            }

            Assert.False(File.Exists(TempSheetPath("Races")));
        }

        [Theory]
        [InlineData("<html>Service unavailable</html>")]
        [InlineData(null)]
        public void AFailedFetchSavesNothingAndCallsNothingBack(string answer)
        {
            StartGame();
            bool calledBack = false;
            using (SheetService server = Serve(new Dictionary<string, string> { { "Races", answer } }))
            {
                GoogleSpreadsheet spreadsheet = Documents.GetComponent<GoogleSpreadsheet>();
                spreadsheet.webServiceUrl = server.Url;
                spreadsheet.worksheetName = "Races";
                spreadsheet.GetOnlineData(data => calledBack = true);
                Assert.True(RunUntilAnswered(() => Log.Any(l => l.StartsWith("Warning: GoogleSpreadsheet") && l.Contains("sheet Races"))));
            }

            Assert.False(calledBack);
            Assert.False(File.Exists(TempSheetPath("Races")));
        }

        [Fact]
        public void EveryTextOfTheGameHasItsTranslation()
        {
            StartGame();

            Assert.Equal("You won!", Documents.GetLocalizedString("InGame/Game_YouWon"));
            foreach (PropertyInfo text in typeof(GlobalConstants).GetProperties(BindingFlags.Public | BindingFlags.Static))
                Assert.DoesNotMatch(@"^\w+/\w+$", (string)text.GetValue(null));
        }

        [Fact]
        public void NumbersAreReadTheSameInEveryCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("es-ES");
            try
            {
                StartGame();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Equal(0.15f, DocumentManager.GlobalParameters.ScoreWeightAcceleration);
            Assert.Equal(2.5f, DocumentManager.GlobalParameters.CameraIntroDuration);
        }

        [Fact]
        public void ATextCellThatLooksLikeADateKeepsItsText()
        {
            JsonObject row = (JsonObject)JsonNode.ParseJsonString("{\"Value\": \"2017-06-01T10:00:00Z\"}");

            Assert.Equal("2017-06-01T10:00:00Z", (string)row["Value"]);
        }

        [Fact]
        public void LoadingTheDocumentsAgainCallsBackOnceTheyAreLoaded()
        {
            StartGame();
            WriteTempSheet("Version", ShippedSheet("Version"));
            WriteTempSheet("Races", ShippedSheet("Races").Replace("\"InitSpeed\": 80", "\"InitSpeed\": 123"));
            float initSpeed = 0f;

            Documents.LoadDocuments(false, () => initSpeed = Documents.GetRace("C01_A").InitSpeed);

            Assert.Equal(123f, initSpeed);
        }

        private static string LoadedData()
        {
            return JSON.Serialize(new object[] { DocumentManager.GlobalParameters, Documents.RacesList, Documents.TournamentsList, Documents.CarClassesList }, false, false);
        }
    }
}
