using System;
using System.Linq;
using Game.Behaviours;
using Game.Documents;
using Game.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using CameraAngle = Game.UI.MenuBackground3DScreenController.CameraAngle;

namespace Game.Tests.Menus
{
    public class Background3DTests : MenuFixture
    {
        private static MenuBackground3DScreenController Background { get { return MenuBackground3DScreenController.ScreenController; } }

        private static MenuBackground3DScreenView View { get { return (MenuBackground3DScreenView)Background.View; } }

        /// <summary>The fills of one bar of the showroom's bars panel: value, downgrade, upgrade.</summary>
        private static float[] Bar(int index)
        {
            object bar = ((Array)GetField<object>(GetField<CarBarsPanel>(View, "_carBarsPanel"), "_bars")).GetValue(index);
            return new[] { "_progressFill", "_progressDowngradeFill", "_progressUpgradeFill" }
                .Select(f => (float)Math.Round(((Image)bar.GetType().GetField(f).GetValue(bar)).fillAmount, 3)).ToArray();
        }

        [Fact]
        public void SwitchingTheCarSlidesTheOtherOneOntoThePlatform()
        {
            StartMenus();
            var cars = Background.CarBehaviours;
            Assert.True(cars[0].gameObject.activeSelf);
            Assert.False(cars[1].gameObject.activeSelf);

            Background.SwitchCar(cars[1], Background.CarInstances[1], true);
            Host.RunSeconds(0.3f);

            Assert.False(cars[0].gameObject.activeSelf);
            Assert.True(cars[1].gameObject.activeSelf);
            Assert.Equal(GetField<Transform>(View, "_carInstancePosition").position, cars[1].transform.position);
            Assert.Same(GetField<Transform>(View, "_carPlatformRoot"), cars[1].transform.parent);
            Assert.Equal("Pro", TextOf(View, "_textPanelCarName"));
        }

        [Fact]
        public void TheCameraMovesToTheAngleAndThePlatformTurnsBack()
        {
            StartMenus();
            Transform camera = View.CameraCarAnd2D.transform;
            Transform rear = GetField<Transform[]>(View, "_cameraAngles")[(int)CameraAngle.Rear];
            Transform platform = GetField<Transform>(View, "_carPlatformRoot");
            Background.EnableCarRotationDragInput(true, 90f);
            Host.RunSeconds(1f);
            Assert.NotEqual(Quaternion.identity, platform.rotation);

            Background.SwitchCameraAngle(CameraAngle.Rear, true);
            Host.RunSeconds(0.3f);
            Assert.NotEqual(rear.position, camera.position);
            Host.RunSeconds(0.4f);

            Assert.Equal(rear.position, camera.position);
            Assert.Equal(rear.rotation, camera.rotation);
            Assert.Equal(Quaternion.identity, platform.rotation);

            Background.EnableCarRotationDragInput(true, 90f);
            Host.RunSeconds(1f);
            Quaternion turned = platform.rotation;
            Background.SwitchCameraAngle(CameraAngle.Default, false, false);
            Assert.Equal(turned, platform.rotation);
        }

        [Fact]
        public void TheBarsShowTheCarAndWhatTheNextUpgradeLevelAdds()
        {
            StartMenus();

            Background.SwitchCar(Background.CarBehaviours[1], Background.CarInstances[1], true);
            Host.RunFrames(2);
            Assert.Equal(new[] { 0.5f, 0f, 0f }, Bar(0));

            Background.SwitchUpgrade(User.UserSelectedCarInstance, "ENGINE");
            Host.RunFrames(2);
            Assert.Equal(new[] { 0.30f, 0f, 0.356f }, Bar(0));
            Assert.Equal(new[] { 0.30f, 0f, 0.314f }, Bar(1));
            Assert.Equal(new[] { 0.30f, 0.30f, 0f }, Bar(2));
        }

        [Fact]
        public void AVersusCarShownAfterARemovedOneDrivesInAlone()
        {
            StartMenus();
            TournamentRace race = User.GetCurrentTournamentRace();
            race.GenerateTournamentOpponent(User.UserSelectedCarInstance);
            RaceManager.Instance.CurrentRace = race;
            CarBehaviour removed = Background.CarBehaviours[1];
            Background.ShowCarVersus(Background.CarInstances[1].CarClass);
            Host.RunSeconds(2.1f);

            Background.RemoveCarVersus();
            Background.ShowCarVersus(Background.CarInstances[0].CarClass);
            Host.RunSeconds(2.1f);

            Assert.False(removed.gameObject.activeSelf);
            Component shown = GetField<Component>(View, "_currentCarVS");
            Assert.True(shown.gameObject.activeSelf);
            Assert.Equal(GetField<Transform>(View, "_carInstancePositionVS").position, shown.transform.position);
        }
    }
}
