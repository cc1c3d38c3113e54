using System.Collections.Generic;
using System.Linq;
using Game.Documents;
using Game.Managers;
using Game.UI;
using Xunit;

namespace Game.Tests.Menus
{
    public class UpgradeTests : MenuFixture
    {
        private static MenuCarUpgradeScreenView Upgrades { get { return (MenuCarUpgradeScreenView)MenuCarUpgradeScreenController.ScreenController.View; } }

        private static List<CarUpgradeThumbnail> Thumbnails { get { return GetField<List<CarUpgradeThumbnail>>(Upgrades, "_listThumbnails"); } }

        private static string Price { get { return TextOf(Upgrades, "_textButtonBuyUpgrade"); } }

        /// <summary>The menus, the selected car's engine at that level, the upgrades opened and the engine chosen.</summary>
        private static void ChooseEngine(int coins, int engineLevel)
        {
            StartMenus(coins);
            User.UserSelectedCarInstance.UpgradesLevels["ENGINE"] = engineLevel;
            Click(MainMenu.ButtonUpgrade);
            Assert.Equal("120", Price);
            Click(Thumbnails[1].SelectButton);
        }

        [Fact]
        public void ShowsTheLevelOfEachUpgradeAndTheNextPriceOfTheChosenOne()
        {
            ChooseEngine(coins: 400, engineLevel: 2);

            Assert.Equal(new[] { "0/3", "2/3", "0/3", "0/3", "0/3", "0/3" }, Thumbnails.Select(t => TextOf(t, "_textUpgradeLevel")));
            Assert.Equal("Engine", TextOf(Thumbnails[1], "_textUpgradeName"));
            Assert.Equal("500", Price);
        }

        [Fact]
        public void BuyingALevelSpendsItsPrice()
        {
            ChooseEngine(coins: 400, engineLevel: 1);

            Click(Upgrades.ButtonBuyUpgrade);

            Assert.Equal(150, User.UserCoins);
            Assert.Equal(2, Saved().BoughtCars["CarA"].UpgradesLevels["ENGINE"]);
            Assert.Equal("2/3", TextOf(Thumbnails[1], "_textUpgradeLevel"));
            Assert.Equal("500", Price);
            Assert.False(Upgrades.ButtonBuyUpgrade.Enabled);
        }

        [Theory]
        [InlineData(3, 10000)]
        [InlineData(1, 249)]
        public void BuyingIsRefusedAtTheLastLevelOrWithoutTheCoins(int engineLevel, int coins)
        {
            ChooseEngine(coins, engineLevel);
            Assert.False(Upgrades.ButtonBuyUpgrade.gameObject.activeSelf && Upgrades.ButtonBuyUpgrade.Enabled);
            Assert.Equal(engineLevel == 3, Showing(Upgrades, "_textMaxUpgrade"));

            Click(Upgrades.ButtonBuyUpgrade);

            Assert.Equal(coins, User.UserCoins);
            Assert.Equal(engineLevel, User.UserSelectedCarInstance.GetUpgradeCurrentLevel("ENGINE"));
        }

        [Theory]
        [InlineData("CarB", 1, 10000, false)]
        [InlineData("CarA", 3, 10000, false)]
        [InlineData("CarA", 1, 249, false)]
        [InlineData("CarA", 1, 250, true)]
        public void ALevelIsSoldOnlyForAnOwnedCarBelowTheLastLevelAndForItsPrice(string car, int level, int coins, bool sold)
        {
            StartMenus(coins);
            CarInstance instance = User.UserBoughtCars.TryGetValue(car, out CarInstance owned) ? owned : new CarInstance(DocumentManager.Instance.GetCarClass(car), System.Guid.Empty);
            instance.UpgradesLevels["ENGINE"] = level;

            Assert.Equal(sold, User.TryToBuyUpgrade(instance, "ENGINE"));

            Assert.Equal(sold ? coins - 250 : coins, User.UserCoins);
            Assert.Equal(sold ? level + 1 : level, instance.GetUpgradeCurrentLevel("ENGINE"));
        }
    }
}
