using System.Linq;
using Game.Managers;
using Game.UI;
using TaldeNor.Audio;
using TaldeNor.UI;
using Xunit;

namespace Game.Tests
{
    public class StartTests : EngineTest
    {
        [Fact]
        public void TheFirstRunRacesInTheTutorialAndTheNextRunPastItShowsTheMenus()
        {
            Start.Program.Main();

            Assert.Equal(Documents.User.TutorialStep.INGAME1, UserManager.Instance.CurrentTutorial);
            Assert.Equal(DocumentManager.GlobalParameters.StartCoins, UserManager.Instance.UserCoins);
            Assert.DoesNotContain(Log, l => l.StartsWith("Error") || l.StartsWith("Exception"));
            ScreenManager first = ScreenManager.Instance;
            Assert.Equal(5, first.GetScreenChannel(GameCircuitScreenController.ScreenController));
            Assert.Equal(10, first.GetScreenChannel(GameHUDScreenController.ScreenController));
            Assert.Equal(20, first.GetScreenChannel(TutorialScreenController.ScreenController));
            Assert.False(first.IsInTransitionOrLoadingState());
            Assert.Contains("Log: Analytics: screen LoadScreen [1000, 5, CarA, T1_0_0, 0]", Log);
            Assert.Contains(Log, l => l.StartsWith("Log: Local notification scheduled"));
            Assert.Equal("Log: Local notifications cancelled", Log.Last(l => l.Contains("Local notification")));

            while (UserManager.Instance.CurrentTutorial != Documents.User.TutorialStep.NONE)
                UserManager.Instance.CurrentTutorialFinished();
            UnityEngine.Host.Quit();
            UnityEngine.Host.Reset();
            ForgetSingletons();
            Start.Program.Main();

            ScreenManager screens = ScreenManager.Instance;
            Assert.Equal(0, screens.GetScreenChannel(MenuBackground3DScreenController.ScreenController));
            Assert.Equal(5, screens.GetScreenChannel(MenuMainScreenController.ScreenController));
            Assert.Equal(10, screens.GetScreenChannel(MenuHUDScreenController.ScreenController));
            Assert.True(AudioManager.Instance.GetMusic("Audio/Music/music_menu_loop_1").AudioSource.isPlaying);
        }
    }
}
