using Game.Documents;
using UnityEngine;
using Xunit;

namespace Game.Tests.Race
{
    public class OpponentTests : RaceTest
    {
        /// <summary>The first tournament race's pattern has three tokens, then a drift lane over the turn.</summary>
        [Theory]
        [InlineData(100f, 3, 0, true)]
        [InlineData(0f, 0, 3, false)]
        public void TheOpponentHitsTokensAndDriftsByItsParameters(float successPercent, int hits, int fails, bool drifts)
        {
            TournamentRace race = TournamentRace(successPercent);
            GoToGame(race);
            bool drifted = false;
            Race.OnDrift += (player, isUser, isStart, isContinue, isFinish, trackPos, angle, percent, nitro, uberNitro) => drifted |= !isUser && isStart;

            RunUntil(() => Race.OpponentRaceState == RaceManager.RaceState.Turn);
            Host.RunSeconds(2f);

            Assert.Equal(hits, Race.OpponentResult.NitroTokensSuccess);
            Assert.Equal(fails, Race.OpponentResult.Fails);
            Assert.Equal(drifts, drifted);
        }

        /// <summary>Random and tutorial races give no parameters: the opponent plays by those of the race's difficulty.</summary>
        [Theory]
        [InlineData(0, "AITokenSuccesPercentEasy")]
        [InlineData(1, "AITokenSuccesPercentMedium")]
        [InlineData(2, "AITokenSuccesPercentHard")]
        public void AnOpponentWithoutParametersPlaysByTheRaceDifficulty(int difficulty, string parameter)
        {
            foreach (string name in new[] { "AITokenSuccesPercentEasy", "AITokenSuccesPercentMedium", "AITokenSuccesPercentHard" })
                Start.StartScene.Wire(Parameters, name, name == parameter ? 100f : 0f);
            TournamentRace race = TournamentRace(0);
            race.OpponentCarAIParameters = null;
            race.Race.Difficulty = difficulty;
            GoToGame(race);

            RunUntil(() => Race.OpponentRaceState == RaceManager.RaceState.BrakingZone);

            Assert.Equal(3, Race.OpponentResult.NitroTokensSuccess);
        }
    }
}
