using System;
using System.Linq;
using System.Reflection;
using Game.Documents;
using TaldeNor.Utils;
using Xunit;

namespace Game.Tests.Data
{
    public class RulesTests : DataTest
    {
        [Theory]
        [InlineData("another key", 0, 0)]
        [InlineData("key", 1, 0)]
        [InlineData("key", 0, 16)]
        public void ATextIsDecryptedOnlyWithItsKeyAndUnchanged(string key, int byteChangedFromEnd, int bytesCut)
        {
            for (int i = 0; i < 1000; i++)
            {
                byte[] data = Convert.FromBase64String(StringEncryption.Encrypt("{\"Coins\": " + i + "}", "key"));
                if (byteChangedFromEnd > 0)
                    data[data.Length - byteChangedFromEnd] ^= 1;
                string text = Convert.ToBase64String(data, 0, data.Length - bytesCut);

                Assert.ThrowsAny<Exception>(() => StringEncryption.Decrypt(text, key));
            }
        }

        [Theory]
        [InlineData(-1, 100f, -10f)]
        [InlineData(0, 100f, -5f)]
        [InlineData(1, 50f, 0f)]
        [InlineData(2, 50f, 5f)]
        public void TheOpponentScoresAsMuchMoreAsTheDifficultyAsks(int difficulty, float values, float scoreDifference)
        {
            StartGame();
            var car = new CarGameValues();
            foreach (PropertyInfo value in typeof(CarGameValues).GetProperties())
                value.SetValue(car, values);

            CarClass opponent = CarClass.GetOpponent(car, difficulty, "CarB");

            Assert.Equal("CarB", opponent.ClassId);
            Assert.Equal(car.GetScore() + scoreDifference, opponent.GetCarGameValuesWithNoUpgrades().GetScore(), 0.001f);
        }

        [Theory]
        [InlineData(0, new[] { "C01_A", "C01_B" })]
        [InlineData(4, new[] { "C01_B", "C02_A" })]
        [InlineData(5, new[] { "C01_B", "C02_A", "C02_B" })]
        [InlineData(8, new[] { "C02_A", "C02_B" })]
        public void ARandomRaceIsOneOpenAtThePlayersProgress(int progress, string[] races)
        {
            StartGame();
            for (int i = 0; i < progress; i++)
                Users.CompleteTournamentRace(Users.GetCurrentTournamentIndex());

            Assert.Equal(races, races.Select((race, i) => TournamentRace.GetRandom(i, 0, 0, null).Race.RaceId));
            Assert.Contains(TournamentRace.GetRandom(0, 1, null).Race.RaceId, races);
        }
    }
}
