using System.Collections.Generic;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Framework
{
    public class TransitionAndTweenTests : FrameworkTest
    {
        [Fact]
        public void APushWithTransitionsFadesTheNewScreenInAndSlidesTheOldOneOut()
        {
            var (first, second) = FirstShownSecondLoaded();
            var ended = new List<string>();
            Screens.OnScreenTransitionEnd += (screen, isIn) => ended.Add(screen.name + (isIn ? " in" : " out"));

            Show(second, 5, ScreenManager.ShowMode.Push, 0.5f, new ScreenTransitionAlpha(), new ScreenTransitionHorizontal(-960));
            RunSeconds(0.25f);
            CanvasGroup fade = second.View.GetCanvasList()[0].GetComponent<CanvasGroup>();
            Assert.InRange(fade.alpha, 0.2f, 0.8f);
            Assert.InRange(first.transform.position.x, -800f, -100f);
            Assert.True(Screens.IsBusyScreenChannel(5));
            Assert.Empty(ended);

            RunSeconds(0.3f);
            Assert.Equal(1f, fade.alpha);
            Assert.True(second.gameObject.activeSelf);
            Assert.False(first.gameObject.activeSelf);
            Assert.Equal(Vector3.zero, first.transform.position);
            Assert.False(Screens.IsBusyScreenChannel(5));
            Assert.Equal(new[] { "SCR_ScreenA out", "SCR_ScreenB in" }, ended);
        }

        [Fact]
        public void AScreenShownOnABusyChannelWaitsForTheTransitionToEnd()
        {
            ScreenA first = Load<ScreenA>();
            ScreenB second = Load<ScreenB>();
            Show(first, 5, ScreenManager.ShowMode.Push, 0.5f, new ScreenTransitionAlpha());

            Show(second, 5);
            Assert.False(second.gameObject.activeSelf);
            Assert.False(Screens.CloseScreen(5));
            Assert.False(Screens.CloseAllScreens(5));

            RunSeconds(0.6f);
            Assert.True(second.gameObject.activeSelf);
            Assert.False(first.gameObject.activeSelf);
        }

        [Fact]
        public void ClosingAllScreensLetsTheirCloseTransitionsEndAndClosesThem()
        {
            ScreenA first = Load<ScreenA>();
            first.Hint = ScreenManager.PersistenceHint.UnloadAlways;
            Show(first, 5, ScreenManager.ShowMode.Push, 0.2f, new ScreenTransitionAlpha());
            RunSeconds(0.3f);

            Assert.True(Screens.CloseAllScreens());
            RunSeconds(0.3f);
            Assert.True(first == null);
        }

        [Fact]
        public void TweensReachTheirEndValuesAfterTheirDurationAndCallBack()
        {
            TweenManager tweens = Create<TweenManager>();
            Image image = Create<Image>();
            CanvasGroup group = image.gameObject.AddComponent<CanvasGroup>();
            int finished = 0;
            tweens.NewCanvasGroupAlphaCurve(group, 0f, 1f, 0.5f, TweenManager.Easing.Linear, onFinishedCallback: () => finished++);
            tweens.NewPositionCurve(image, Vector3.zero, new Vector3(100f, 50f), 0.5f, TweenManager.Easing.EaseOutCubic, onFinishedCallback: () => finished++);
            tweens.NewFillCurve(image, 1f, 0f, 0.5f, TweenManager.Easing.Linear, onFinishedCallback: () => finished++);

            RunSeconds(0.3f);
            Assert.Equal(0.6f, group.alpha, 2);
            Assert.InRange(image.rectTransform.anchoredPosition.x, 61f, 99f);
            Assert.Equal(0.4f, image.fillAmount, 2);
            Assert.Equal(0, finished);

            RunSeconds(0.3f);
            Assert.Equal(1f, group.alpha);
            Assert.Equal(new Vector2(100f, 50f), image.rectTransform.anchoredPosition);
            Assert.Equal(0f, image.fillAmount);
            Assert.Equal(3, finished);
            Assert.False(tweens.HasTweensActive);
        }

        [Theory]
        [InlineData(TweenManager.LoopMode.Loop, 0.3f)]
        [InlineData(TweenManager.LoopMode.PingPong, 0.7f)]
        public void ALoopingTweenRepeatsUntilItsLoopedDurationThenEnds(TweenManager.LoopMode mode, float fillAfterOneCycleAndAThird)
        {
            TweenManager tweens = Create<TweenManager>();
            Image image = Create<Image>();
            int finished = 0;
            tweens.NewFillCurve(image, 0f, 1f, 0.2f, TweenManager.Easing.Linear, 0f, mode, 1f, onFinishedCallback: () => finished++);

            RunSeconds(0.26f);
            Assert.Equal(fillAfterOneCycleAndAThird, image.fillAmount, 2);

            RunSeconds(0.76f);
            Assert.Equal(1f, image.fillAmount);
            Assert.Equal(1, finished);
            Assert.False(tweens.HasFillCurve(image));
        }

        [Theory]
        [InlineData(false, false, 1f, true)]
        [InlineData(true, false, 0.2f, true)]
        [InlineData(false, true, 1f, false)]
        public void WhatATweenLeavesWhenItEnds(bool restoreOriginal, bool disable, float alpha, bool active)
        {
            TweenManager tweens = Create<TweenManager>();
            CanvasGroup group = Create<CanvasGroup>();
            tweens.NewCanvasGroupAlphaCurve(group, 0.2f, 1f, 0.1f, TweenManager.Easing.Linear, 0f, TweenManager.LoopMode.None, 1f, restoreOriginal, disable);

            RunSeconds(0.2f);

            Assert.Equal(alpha, group.alpha);
            Assert.Equal(active, group.gameObject.activeSelf);
        }

        [Fact]
        public void ADelayedTweenLeavesItsTargetAloneUntilTheDelayPasses()
        {
            TweenManager tweens = Create<TweenManager>();
            Image image = Create<Image>();
            image.fillAmount = 0.4f;
            tweens.NewFillCurve(image, 0f, 1f, 0.2f, TweenManager.Easing.Linear, 0.5f);

            RunSeconds(0.4f);
            Assert.Equal(0.4f, image.fillAmount);

            RunSeconds(0.2f);
            Assert.Equal(0.5f, image.fillAmount, 1);
        }

        [Fact]
        public void ANewTweenOnATargetAlreadyTweeningIsIgnoredUntilItIsStopped()
        {
            TweenManager tweens = Create<TweenManager>();
            Image image = Create<Image>();
            tweens.NewFillCurve(image, 0f, 1f, 1f, TweenManager.Easing.Linear);

            tweens.NewFillCurve(image, 0f, 0.5f, 0.1f, TweenManager.Easing.Linear);
            RunSeconds(0.2f);
            Assert.Equal(0.2f, image.fillAmount, 2);

            tweens.TryStopFillCurve(image);
            tweens.NewFillCurve(image, 0f, 0.5f, 0.1f, TweenManager.Easing.Linear);
            RunSeconds(0.2f);
            Assert.Equal(0.5f, image.fillAmount);
        }
    }
}
