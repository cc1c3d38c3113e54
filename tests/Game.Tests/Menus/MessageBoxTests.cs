using System.Collections.Generic;
using System.Linq;
using Game.UI;
using TaldeNor.UI;
using Xunit;

namespace Game.Tests.Menus
{
    public class MessageBoxTests : MenuFixture
    {
        private static GenericMessageScreenView Box { get { return (GenericMessageScreenView)GenericMessageScreenController.Global.View; } }

        [Theory]
        [InlineData(0, new[] { false, false, true, true, false })]
        [InlineData(1, new[] { true, false, false, false, true })]
        [InlineData(2, new[] { true, true, false, false, false })]
        public void ShowsTheTextAndItsButtons(int buttons, bool[] shown)
        {
            StartMenus();
            GenericMessageScreenController box = GenericMessageScreenController.Global;
            bool character = shown[4];
            if (buttons == 0)
                box.Configure0Buttons("Well done!", true, null, character);
            else if (buttons == 1)
                box.Configure1Button("Well done!", "Yes", false, true, null, null, character);
            else
                box.Configure2Buttons("Well done!", "Yes", "No", false, true, null, null, null, character);

            box.ShowWithAlphaTransition();
            Settle();

            Assert.NotNull(Shown<GenericMessageScreenController>(10000));
            Assert.Equal(new[] { "Well done!", buttons > 0 ? "Yes" : "" }, new[] { "_text", "_textButton1" }.Select(f => TextOf(Box, f)));
            Assert.Equal(shown, new[] { "_button1", "_button2", "_textTapToContinue", "_backgroundButton", "_characterImage" }.Select(f => Showing(Box, f)));
        }

        [Theory]
        [InlineData("Button1")]
        [InlineData("Button2")]
        [InlineData("BackgroundButton")]
        public void EachButtonClosesTheBoxAndCallsItsCallback(string button)
        {
            StartMenus();
            var called = new List<string>();
            GenericMessageScreenController.Global.Configure2Buttons("Sure?", "Yes", "No", true, true,
                () => called.Add("Button1"), () => called.Add("Button2"), () => called.Add("BackgroundButton"));
            GenericMessageScreenController.Global.ShowWithAlphaTransition();
            Settle();

            Click((ControlInput)typeof(GenericMessageScreenView).GetProperty(button).GetValue(Box));

            Assert.Equal(new[] { button }, called);
            Assert.False(GenericMessageScreenController.Global.gameObject.activeSelf);
        }
    }
}
