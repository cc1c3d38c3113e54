using System;
using Game.UI;
using TaldeNor.UI;
using Xunit;

namespace Game.Tests.Menus
{
    public class MainMenuTests : MenuFixture
    {
        [Theory]
        [InlineData("ButtonRace", typeof(MenuSelectGameModeScreenController), 5)]
        [InlineData("ButtonGarage", typeof(MenuCarGarageScreenController), 5)]
        [InlineData("ButtonUpgrade", typeof(MenuCarUpgradeScreenController), 5)]
        [InlineData("ButtonOptions", typeof(MenuOptionsScreenController), 10000)]
        public void AButtonOpensItsScreenOnItsChannel(string button, Type screen, int channel)
        {
            StartMenus();

            Click((ControlInput)typeof(MenuMainScreenView).GetProperty(button).GetValue(MainMenu));

            ScreenController opened = Screens.GetScreen(screen);
            Assert.True(opened.gameObject.activeSelf);
            Assert.Equal(channel, Screens.GetScreenChannel(opened));
            Assert.Equal(channel == 5, !MainMenu.gameObject.activeInHierarchy);
        }
    }
}
