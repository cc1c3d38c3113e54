using System.Collections.Generic;
using System.Linq;
using Game.Behaviours;
using Game.Start;
using UnityEngine;
using Xunit;
using State = Game.RaceManager.RaceState;

namespace Game.Tests.Race
{
    public class RulesTests : RaceTest
    {
        [Theory]
        [InlineData(100f, 20f, 300f, 120f)]
        [InlineData(5f, -10f, 300f, 0f)]
        [InlineData(290f, 20f, 300f, 300f)]
        public void TheBaseSpeedStaysBetweenZeroAndTheMaximumWithTheBoostsOnTop(float speed, float change, float max, float expected)
        {
            CarBehaviour car = NewCar();
            car.SpeedKmh = speed;
            car.BoostDriftKmh = 11f;
            car.BoostUberNitroKmh = 42f;

            car.ModifySpeed(change);
            car.ClampSpeed(max);

            Assert.Equal(expected, car.SpeedKmhNoBoost);
            Assert.Equal(expected + 53f, car.SpeedKmh);
        }

        [Fact]
        public void AFishTailSwingsToTheOtherSideAndDiesOutInItsTime()
        {
            CarBehaviour car = NewCar();
            car.StartDriftFishTail(1f, 30f, 30f, 90f, 0.8f);
            var angles = new List<float>();
            while (car.HasFishTailActive)
            {
                angles.Add(car.FishTailAngle);
                Host.RunFrame();
            }

            Assert.InRange(angles.Count * Time.fixedDeltaTime, 1f, 1.03f);
            Assert.Equal(30f, angles[0]);
            Assert.All(angles, angle => Assert.InRange(angle, -30f, 30f));
            Assert.Contains(angles, angle => angle < -5f);
            Assert.InRange(angles.Last(), -1f, 1f);

            car.StartDriftFishTail(1f, 30f, 30f, 90f, 0.8f);
            car.InterruptDriftFishTail();
            Assert.False(car.HasFishTailActive);
        }

        [Fact]
        public void TheFinishIsFilmedInSlowMotionFromJustBeforeTheLineToJustAfterIt()
        {
            GoToGame(SoloRace());
            float takeAt = 0f, slowAt = 0f, scaleAtLine = 0f;
            Race.OnBeginFinishCameraTakes += () => takeAt = Meters();
            Race.OnEnterFinishSlomo += () => slowAt = Meters();
            Race.OnStateChange += (player, isUser, state) => scaleAtLine = state == State.Finished ? Time.timeScale : scaleAtLine;

            RunUntil(() => Race.UserRaceState == State.Finished);
            Assert.InRange(takeAt - (RaceScenes.FinishMeters - Parameters.CameraFinishLineDistanceStart), 0f, 1f);
            Assert.InRange(slowAt - (RaceScenes.FinishMeters - Parameters.CameraFinishSlomoMetersIn), 0f, 1f);
            Assert.Equal(0.1f, scaleAtLine);
            Assert.False(Race.UserCarBehaviour.GetComponentInChildren<PatternCursorBehaviour>(true).gameObject.activeSelf);

            RunUntil(() => Time.timeScale == 1f);
            Transform line = Object.FindObjectOfType<FinishLineBehaviour>().transform;
            Assert.InRange(Race.UserCarBehaviour.transform.position.x - line.position.x - Parameters.CameraFinishSlomoMetersOut, 0f, 1f);
            Assert.Equal(0.02f, Time.fixedDeltaTime);
            Assert.Equal(RaceManager.RaceMode.Race, Race.Mode);
        }

        [Theory]
        [InlineData("o o o", new[] { 5f, 25f, 45f }, 0f)]
        [InlineData("30 oo", new[] { 45f, 55f }, 0f)]
        [InlineData("oo--oo", new[] { 5f, 15f, 45f, 55f }, 19f)]
        [InlineData("10 --- 10 o", new[] { 85f }, 29f)]
        [InlineData("580 o o o", new[] { 595f }, 0f)]
        public void APatternLaysItsTokensAndLanesAlongTheTrackUpToTheFinish(string pattern, float[] tokens, float laneMeters)
        {
            GoToGame(SoloRace());

            PatternBehaviour created = Race.CreatePattern("Test", Race.UserPlayerIndex, pattern);

            Assert.Equal(tokens, created.GetComponentsInChildren<NitroTokenBehaviour>().Select(token => token.TrackPos));
            Assert.Equal(tokens.Length, created.TotalNitroTokens);
            Assert.Equal(laneMeters, created.TotalDriftLaneLength);
        }

        private static CarBehaviour NewCar()
        {
            return Object.Instantiate(Resources.Load<GameObject>("Cars/CarA")).GetComponent<CarBehaviour>();
        }

        /// <summary>How far the player has come along the test circuit.</summary>
        private static float Meters() { return Race.UserProgressPercentage * RaceScenes.FinishMeters / 100f; }
    }
}
