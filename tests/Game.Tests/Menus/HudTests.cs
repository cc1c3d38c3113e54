using System.Linq;
using Game.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Menus
{
    public class HudTests : MenuFixture
    {
        private static MenuHUDScreenView Hud { get { return (MenuHUDScreenView)MenuHUDScreenController.ScreenController.View; } }

        /// <summary>The share of the fuel bar that is full.</summary>
        private static float FuelShown()
        {
            float left = GetField<RectTransform>(Hud, "_fuelLeft").sizeDelta.x;
            return left / (left + GetField<RectTransform>(Hud, "_fuelRight").sizeDelta.x);
        }

        private static FuelEffect[] Effects() { return MenuHUDScreenController.ScreenController.GetComponentsInChildren<FuelEffect>(true); }

        [Fact]
        public void ShowsCoinsAndFuelAndFollowsTheProfile()
        {
            StartMenus(coins: 400, fuel: 2);
            Assert.Equal("400", TextOf(Hud, "_textCoins"));
            Assert.Equal(2f / 5f, FuelShown(), 3);

            User.ModifyCoins(-150);
            User.TryModifyFuel(-1);

            Assert.Equal("250", TextOf(Hud, "_textCoins"));
            Assert.Equal(1f / 5f, FuelShown(), 3);
        }

        [Fact]
        public void AFuelChangeAnimatesOneEffectAUnitTakenFromThePool()
        {
            StartMenus(fuel: 1);
            Assert.Equal(3, Effects().Length);
            Assert.All(Effects(), e => Assert.False(e.gameObject.activeSelf));

            User.TryModifyFuel(2);

            FuelEffect[] playing = Effects().Where(e => e.gameObject.activeSelf).ToArray();
            Assert.Equal(2, playing.Length);
            Assert.Equal(3, Effects().Length);
            Assert.All(playing, e => Assert.Same(GetField<RectTransform>(Hud, "_fuelLeft"), e.transform.parent));
            Assert.All(playing, e => Assert.Same(GetField<Sprite>(e, "_spriteWin"), e.GetComponent<Image>().overrideSprite));

            Host.RunSeconds(1f);
            Assert.All(Effects(), e => Assert.False(e.gameObject.activeSelf));
        }
    }
}
