using System.Collections.Generic;
using System.Linq;
using Game.UI;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Menus
{
    public class GarageTests : MenuFixture
    {
        private static MenuCarGarageScreenView Garage { get { return (MenuCarGarageScreenView)MenuCarGarageScreenController.ScreenController.View; } }

        /// <summary>The menus, then the garage opened from the main menu and car B's thumbnail tapped.</summary>
        private static void BrowseToCarB(int coins)
        {
            StartMenus(coins);
            Click(MainMenu.ButtonGarage);
            Click(GetField<List<CarGarageThumbnail>>(Garage, "_listThumbnails")[1].SelectButton);
            Host.RunSeconds(0.3f);
        }

        [Fact]
        public void BrowsingShowsTheCarAndItsPrice()
        {
            BrowseToCarB(coins: 400);

            Assert.Same(MenuBackground3DScreenController.ScreenController.CarBehaviours[1], GetField<Component>(MenuBackground3DScreenController.ScreenController.View, "_currentCar"));
            Assert.Equal("5000", TextOf(Garage, "_textCarPrice"));
            Assert.True(Showing(Garage, "_buttonBuyCar"));
            Assert.False(Showing(Garage, "_buttonSelectCar"));
        }

        [Fact]
        public void BuyingSpendsTheCoinsAndOwnsAndSelectsTheCar()
        {
            BrowseToCarB(coins: 5000);

            Click(Garage.ButtonBuyCar);

            Assert.Equal(0, User.UserCoins);
            Assert.Equal(User.UserGuid, Saved().BoughtCars["CarB"].OwnerGUID);
            Assert.Equal("CarB", Saved().CarModel);
            Assert.Equal("0", TextOf(MenuHUDScreenController.ScreenController.View, "_textCoins"));
            Assert.False(Showing(Garage, "_buttonBuyCar"));
            Assert.True(Showing(Garage, "_textSelectedCar"));
        }

        [Fact]
        public void BuyingIsRefusedWithoutTheCoins()
        {
            BrowseToCarB(coins: 4999);

            Assert.False(Garage.ButtonBuyCar.Enabled);
            Click(Garage.ButtonBuyCar);

            Assert.Equal(4999, User.UserCoins);
            Assert.False(User.UserBoughtCars.ContainsKey("CarB"));
            Assert.Equal("CarA", User.UserCarModel);
        }

        [Fact]
        public void SelectingAnOwnedCarKeepsItWhenLeaving()
        {
            BrowseToCarB(coins: 6000);
            Click(Garage.ButtonBuyCar);
            Click(GetField<List<CarGarageThumbnail>>(Garage, "_listThumbnails")[0].SelectButton);
            Assert.True(Showing(Garage, "_buttonSelectCar"));

            Click(GetField<ControlInput>(Garage, "_buttonSelectCar"));
            Click(Garage.ButtonClose);
            Host.RunSeconds(0.3f);

            Assert.Equal("CarA", Saved().CarModel);
            Assert.NotNull(Shown<MenuMainScreenController>(5));
            Assert.Same(MenuBackground3DScreenController.ScreenController.CarBehaviours[0], GetField<Component>(MenuBackground3DScreenController.ScreenController.View, "_currentCar"));
        }

        [Fact]
        public void AStarsBarKeepsItsStarsWhenHiddenAndShownAgain()
        {
            var bar = new GameObject("Stars");
            bar.SetActive(false);
            CarStarsBar stars = bar.AddComponent<CarStarsBar>();
            Image[] images = { Create<Image>(), Create<Image>(), Create<Image>(), Create<Image>(), Create<Image>() };
            Start.StartScene.Wire(stars, "_stars", images);
            Start.StartScene.Wire(stars, "_colorActive", Color.yellow);
            bar.SetActive(true);
            Host.RunFrame();

            stars.SetStars(2);
            bar.SetActive(false);
            bar.SetActive(true);

            Assert.Equal(2, images.Count(image => image.color.Equals(Color.yellow)));
        }
    }
}
