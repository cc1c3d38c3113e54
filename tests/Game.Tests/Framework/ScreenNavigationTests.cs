using System.Collections.Generic;
using TaldeNor.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests.Framework
{
    public class ScreenNavigationTests : FrameworkTest
    {
        [Fact]
        public void LoadsARegisteredSceneAndShowsItOnAChannel()
        {
            Host.RegisterScreenScene("TheScene", typeof(TemplateScreenView), typeof(Canvas));
            var requested = new List<ScreenController>();
            var shown = new List<ScreenController>();
            Screens.OnScreenLoadRequest += requested.Add;
            Screens.OnScreenTransitionEnd += (screen, isIn) => { if (isIn) shown.Add(screen); };

            TemplateScreenController template = Screens.LoadAsyncOrGetScreen<TemplateScreenController>();
            Screens.ShowScreen(template, new ScreenManager.ShowParameters(5));
            Host.RunFrames(3);

            Assert.True(Screens.HasScreenFinishedLoading(template));
            Assert.True(template.gameObject.activeSelf);
            Assert.IsType<TemplateScreenView>(template.View);
            Assert.Equal(5, Screens.GetScreenChannel(template));
            Assert.Equal(5, template.View.GetCanvasList()[0].sortingOrder);
            Assert.Same(template, Screens.LoadAsyncOrGetScreen<TemplateScreenController>());
            Assert.Equal(new ScreenController[] { template }, requested);
            Assert.Equal(new ScreenController[] { template }, shown);
        }

        [Fact]
        public void ClosingAPushedScreenBringsTheOneBelowBack()
        {
            var (first, second) = FirstShownSecondLoaded();

            Show(second, 5);
            Assert.False(first.gameObject.activeSelf);
            Assert.True(second.gameObject.activeSelf);

            Assert.True(Screens.CloseScreen(5));
            Host.RunFrame();
            Assert.True(first.gameObject.activeSelf);
            Assert.False(second.gameObject.activeSelf);
            Assert.Equal(-1, Screens.GetScreenChannel(second));
        }

        [Fact]
        public void APopupOpensOnItsOwnChannelAboveTheScreens()
        {
            var (menu, popup) = FirstShownSecondLoaded();
            ScreenC secondPopup = Load<ScreenC>();

            Screens.ShowScreenPopup(popup, new ScreenManager.ShowParametersPopup());
            Screens.ShowScreenPopup(secondPopup, new ScreenManager.ShowParametersPopup());
            Host.RunFrame();
            Assert.Equal(10000, Screens.GetScreenChannel(popup));
            Assert.Equal(10001, secondPopup.View.GetCanvasList()[0].sortingOrder);
            Assert.True(menu.gameObject.activeSelf && popup.gameObject.activeSelf && secondPopup.gameObject.activeSelf);

            Assert.True(Screens.CloseScreenPopup());
            Host.RunFrame();
            Assert.False(secondPopup.gameObject.activeSelf);
            Assert.True(menu.gameObject.activeSelf && popup.gameObject.activeSelf);
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void AShowThatWaitsForAllLoadsIsHeldUntilTheLastOneEnds(bool waitForAllLoads, bool shownBeforeTheOtherLoad)
        {
            ScreenA first = Screens.LoadAsyncOrGetScreen<ScreenA>();
            ScreenB other = Screens.LoadAsyncOrGetScreen<ScreenB>();
            Screens.ShowScreen(first, new ScreenManager.ShowParameters(5, 0, 0, waitForAllLoads));

            Host.RunFrame();
            Assert.True(Screens.HasScreenFinishedLoading(first));
            Assert.False(Screens.HasScreenFinishedLoading(other));
            Assert.Equal(shownBeforeTheOtherLoad, first.gameObject.activeSelf);

            Host.RunFrame();
            Assert.True(first.gameObject.activeSelf);
        }

        [Theory]
        [InlineData(ScreenManager.ShowMode.Replace, false, true)]
        [InlineData(ScreenManager.ShowMode.ReplaceAll, false, false)]
        [InlineData(ScreenManager.ShowMode.Replace, true, true)]
        [InlineData(ScreenManager.ShowMode.ReplaceAll, true, false)]
        public void TheShowModeDecidesWhatClosingTheNewScreenBringsBack(ScreenManager.ShowMode mode, bool fades, bool firstComesBack)
        {
            var (first, second) = FirstShownSecondLoaded();
            ScreenC third = Load<ScreenC>();
            Show(second, 5);

            Show(third, 5, mode, 0.2f, fades ? new ScreenTransitionAlpha() : null, fades ? new ScreenTransitionAlpha() : null);
            RunSeconds(0.3f);
            Assert.False(second.gameObject.activeSelf);
            Assert.True(Screens.CloseScreen(third));
            RunSeconds(0.3f);

            Assert.False(second.gameObject.activeSelf);
            Assert.Equal(firstComesBack, first.gameObject.activeSelf);
        }

        [Fact]
        public void RequestsAboutScreensTheManagerDoesNotHoldAreRefused()
        {
            ScreenA shown = FirstShownSecondLoaded().first;
            ScreenB stray = new GameObject("stray").AddComponent<ScreenB>();

            Assert.False(Screens.ShowScreen(stray, new ScreenManager.ShowParameters(5)));
            Assert.False(Screens.CloseScreen(stray));
            Assert.False(Screens.CloseScreen(6));
            Assert.False(Screens.CloseScreenPopup());
            Host.RunFrame();
            Assert.True(shown.gameObject.activeSelf);
        }

        [Fact]
        public void AScreenWhoseSceneIsNotInTheBuildIsLoggedAndNeverFinishes()
        {

            ScreenNotBuilt screen = Screens.LoadAsyncOrGetScreen<ScreenNotBuilt>();
            ScreenA other = Screens.LoadAsyncOrGetScreen<ScreenA>();
            Screens.ShowScreen(screen, new ScreenManager.ShowParameters(5));
            Host.RunFrames(10);

            Assert.Contains(Log, line => line.StartsWith("Error: Scene 'SCR_ScreenNotBuilt'") && line.Contains("not been added to the build"));
            Assert.False(Screens.HasScreenFinishedLoading(screen));
            Assert.Equal(-1, Screens.GetScreenChannel(screen));
            Assert.True(Screens.IsInTransitionOrLoadingState());
            Assert.True(Screens.HasScreenFinishedLoading(other));
        }

        [Fact]
        public void AFailureHandlingALoadedScreenIsLoggedOnceAndTheOtherLoadsGoOn()
        {
            Host.RegisterScene("SCR_ScreenC", () => new GameObject("NotTheScreenObjects"));
            Screens.LoadAsyncOrGetScreen<ScreenC>();
            ScreenA other = Screens.LoadAsyncOrGetScreen<ScreenA>();
            Host.RunFrames(10);

            Assert.Single(Log, line => line.StartsWith("Exception: System.NullReferenceException"));
            Assert.True(Screens.HasScreenFinishedLoading(other));
        }

        [Fact]
        public void AScreenStillLoadingWhenAllScreensCloseIsUnloadedOnceLoaded()
        {
            ScreenA loading = Screens.LoadAsyncOrGetScreen<ScreenA>();
            Assert.True(Screens.CloseAllScreens());
            Host.RunFrames(3);

            Assert.True(loading == null);
            Assert.False(Screens.IsInTransitionOrLoadingState());
        }
    }
}
