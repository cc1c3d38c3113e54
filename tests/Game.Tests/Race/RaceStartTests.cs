using System.Collections.Generic;
using Game.Behaviours;
using Game.Start;
using Game.UI;
using UnityEngine;
using Xunit;
using State = Game.RaceManager.RaceState;

namespace Game.Tests.Race
{
    public class RaceStartTests : RaceTest
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ARaceStartsWithItsCarsOnTheLineAndAnIntroOnlyAgainstAnOpponent(bool versus)
        {
            GoToGame(versus ? TournamentRace(60) : SoloRace());
            CarBehaviour[] cars = GameCircuitScreenController.ScreenController.GetComponentsInChildren<CarBehaviour>();
            float begun = Time.time, racing = -1f;
            Race.OnStateChange += (player, isUser, state) => racing = isUser && state == State.Straight ? Time.time : racing;

            Assert.Equal(versus ? 2 : 1, cars.Length);
            Assert.All(cars, car => Assert.InRange(car.transform.position.z, 0f, 1f));
            PatternCursorBehaviour cursor = Race.UserCarBehaviour.GetComponentInChildren<PatternCursorBehaviour>();
            Assert.Equal(cursor.Thickness, GetField<GameObject>(cursor, "_Quad").transform.localScale.y); // the bar shows the span the rays test
            if (versus)
                Assert.Equal(6f, Vector3.Distance(cars[0].transform.position, cars[1].transform.position), 3);
            Host.RunSeconds(0.5f);
            Assert.Equal(versus, CameraIsAheadOfTheCar());

            RunUntil(() => racing > 0f);
            float intro = versus ? Parameters.CameraIntroDuration : 0f;
            Assert.InRange(racing - begun, intro, intro + 0.1f);
            Host.RunSeconds(0.5f);
            Assert.False(CameraIsAheadOfTheCar());
        }

        [Fact]
        public void TheCarDrivesItselfAlongTheTrackBrakingBeforeTheTurnAndDriftingThroughIt()
        {
            GoToGame(SoloRace());
            var speeds = new Dictionary<State, float>();
            Race.OnStateChange += (player, isUser, state) => speeds[state] = Race.UserSpeedKmh;
            CarBehaviour car = Race.UserCarBehaviour;

            RunUntil(() => Race.UserRaceState == State.BrakingZone);
            Host.RunFrame();
            Assert.True(speeds[State.BrakingZone] > Race.CurrentRace.Race.InitSpeed);
            Assert.True(car.BrakeLightsEnabled);

            RunUntil(() => Race.UserRaceState == State.Turn);
            float turnSpeed = RaceScenes.ReferenceSpeedKmh * Mathf.Lerp(Parameters.MaxTurnSpeedPercentageMin, Parameters.MaxTurnSpeedPercentageMax, UserCar.SpeedInCurve / 100f) / 100f;
            Assert.InRange(speeds[State.Turn], turnSpeed - 2f, turnSpeed + 1f);

            Host.RunSeconds(2f);
            Assert.InRange(car.DriftAngle, RaceScenes.ReferenceDriftAngle - 5f, RaceScenes.ReferenceDriftAngle);
            Assert.True(car.SkidVisualFXEnabled);
            Assert.True(Sounds.AudioSkidLoop.AudioSource.isPlaying);

            RunUntil(() => Race.UserRaceState == State.Straight);
            Host.RunSeconds(1f);
            Assert.True(Vector3.Dot(car.transform.forward, Vector3.right) > 0.99f);
            Assert.InRange(car.DriftAngle, -1f, 1f);
            Assert.False(Sounds.AudioSkidLoop.AudioSource.isPlaying);
            Assert.True(Race.UserSpeedKmh > speeds[State.Straight]);
        }

        [Fact]
        public void ASkidMarkResetWhileDriftingStartsAfresh()
        {
            GoToGame(SoloRace());
            RunUntil(() => Race.UserRaceState == State.Turn);
            Host.RunSeconds(1f);
            SkidMarkBehaviour mark = Object.FindObjectOfType<SkidMarkBehaviour>();
            Assert.True(mark.Emitting);

            mark.Reset();
            Host.RunFrames(10);

            Assert.InRange(mark.GetComponent<MeshFilter>().sharedMesh.triangles.Length, 4, 4 * 10); // at most a quad a frame since the reset
        }

        [Fact]
        public void TheRaceCameraUpdatesBeforeACarIsLinked()
        {
            GoToGame(SoloRace());
            RaceCameraBehaviour camera = Object.Instantiate(Race.RaceCamera);
            Vector3 position = camera.Camera.transform.position;

            camera.UpdateCamera(Time.fixedDeltaTime, State.None);

            Assert.Equal(position, camera.Camera.transform.position);
        }

        private static bool CameraIsAheadOfTheCar()
        {
            Transform car = Race.UserCarBehaviour.transform;
            return Vector3.Dot(car.forward, Race.RaceCamera.Camera.transform.position - car.position) > 0f;
        }
    }
}
