using TaldeNor.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests.Framework
{
    public class ScreenNavigationTests : EngineTest
    {
        [Fact]
        public void LoadsARegisteredSceneAndShowsItOnAChannel()
        {
            ScreenManager screens = Create<ScreenManager>();
            Host.RegisterScreenScene("TheScene", typeof(TemplateScreenView), typeof(Canvas));

            TemplateScreenController screen = screens.LoadAsyncOrGetScreen<TemplateScreenController>();
            screens.ShowScreen(screen, new ScreenManager.ShowParameters(5));
            Host.RunFrames(3);

            Assert.True(screens.HasScreenFinishedLoading(screen));
            Assert.True(screen.gameObject.activeSelf);
            Assert.IsType<TemplateScreenView>(screen.View);
            Assert.Equal(5, screens.GetScreenChannel(screen));
            Assert.Equal(5, screen.View.GetCanvasList()[0].sortingOrder);
        }
    }
}
