using Game.UI;
using Xunit;

namespace Game.Tests.Menus
{
    public class BuyFuelTests : MenuFixture
    {
        private static MenuBuyFuelScreenView OpenBuyFuel(int fuel)
        {
            StartMenus(fuel: fuel);
            Click(((MenuHUDScreenView)MenuHUDScreenController.ScreenController.View).ButtonFuel);
            return (MenuBuyFuelScreenView)MenuBuyFuelScreenController.ScreenController.View;
        }

        [Theory]
        [InlineData(2, true)]
        [InlineData(5, false)]
        public void ShowsTheTimeToTheNextRefillAndOffersAVideoUnlessFull(int fuel, bool video)
        {
            MenuBuyFuelScreenView popup = OpenBuyFuel(fuel);

            Assert.NotNull(Shown<MenuBuyFuelScreenController>(10000));
            Assert.Matches(@"^9m 5\ds$", TextOf(popup, "_textNextRefillTime"));
            Assert.Equal("Watch a video to get 2 fuel.", TextOf(popup, "_textExplanation"));
            Assert.Equal(video, popup.ButtonVideo.Enabled);
        }

        [Theory]
        [InlineData(1, 3)]
        [InlineData(4, 5)]
        public void TheVideoAddsFuelUpToTheTankAfterTheAdAndCloses(int fuel, int filled)
        {
            MenuBuyFuelScreenView popup = OpenBuyFuel(fuel);

            Click(popup.ButtonVideo);

            Assert.Contains(Log, line => line.Contains("ShowInterstitial"));
            Assert.Equal(filled, Saved().Fuel);
            Assert.False(MenuBuyFuelScreenController.ScreenController.gameObject.activeSelf);
        }
    }
}
