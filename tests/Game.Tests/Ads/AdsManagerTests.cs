using System.Reflection;
using Game.Managers;
using Game.Start;
using TaldeNor.Audio;
using UnityEngine;
using Xunit;
using AdType = JallaTo.AdTypes;

namespace Game.Tests.Ads
{
    /// <summary>AdsManager joined to the mediation wrapper JallaTo, whose back end here is its editor implementation.</summary>
    public class AdsManagerTests : EngineTest
    {
        public AdsManagerTests()
        {
            // JallaTo keeps its shared instance in a static: a new player has none yet.
            typeof(JallaTo).GetField("sharedInstance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        private static AdsManager StartGame()
        {
            StartScene.CreateManagers();
            Host.RunFrame();
            return AdsManager.Instance;
        }

        /// <summary>The user's settings: sound on, music off; both volumes up as the game plays.</summary>
        private static void SoundOnMusicOff()
        {
            UserManager.Instance.UserSettingsSound = true;
            UserManager.Instance.UserSettingsMusic = false;
            AudioManager.Instance.VolumeSoundFX = 1f;
            AudioManager.Instance.VolumeMusic = 1f;
        }

        /// <summary>Time and sound stopped, or back as the settings say (the music stays off).</summary>
        private static void AssertPaused(bool paused)
        {
            Assert.Equal(paused ? 0f : 1f, Time.timeScale);
            Assert.Equal(paused ? 0f : 1f, AudioManager.Instance.VolumeSoundFX);
            Assert.Equal(0f, AudioManager.Instance.VolumeMusic);
        }

        [Fact]
        public void AtStartTheMediationIsInitialised()
        {
            StartGame();

            Assert.NotNull(JallaTo.SharedInstance);
            Assert.Contains("Log: InitAlleTroWithAppId", Log);
        }

        [Fact]
        public void BannerAndInterstitialReachTheBackEnd()
        {
            AdsManager ads = StartGame();
            Log.Clear();

            ads.ShowBanner("Banner-begin-race");
            ads.ShowInterstitial("Unity-end-race");
            ads.HideBanner();

            Assert.Equal(new[] { "Log: ShowBannerWithZoneId", "Log: ShowInterstitialWithZoneId", "Log: Hide" }, Log);
        }

        [Theory]
        [InlineData(AdType.INTERSTITIAL, false)]
        [InlineData(AdType.INTERSTITIAL, true)]
        [InlineData(AdType.VIDEOINTERSTITIAL, false)]
        [InlineData(AdType.VIDEOINTERSTITIAL, true)]
        [InlineData(AdType.VIDEOREWARDED, false)]
        [InlineData(AdType.VIDEOREWARDED, true)]
        public void AnAdPausesTimeAndSoundUntilItClosesOrFails(AdType type, bool fails)
        {
            AdsManager ads = StartGame();
            SoundOnMusicOff();

            ads.OnShow(type, "provider", "zone");
            AssertPaused(true);

            if (fails)
                ads.OnError("no fill", type, "zone");
            else
                ads.OnClose(type, "provider", "zone");
            AssertPaused(false);
        }

        [Fact]
        public void ABannerDoesNotPauseTheGame()
        {
            AdsManager ads = StartGame();
            SoundOnMusicOff();

            ads.OnMediationLoaded(AdType.BANNER);
            ads.OnShow(AdType.BANNER, "provider", "Banner-begin-race");

            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(1f, AudioManager.Instance.VolumeSoundFX);
            Assert.Equal(1f, AudioManager.Instance.VolumeMusic);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ACompletedRewardedVideoCallsItsCallbackOnce(bool fuel)
        {
            AdsManager ads = StartGame();
            int calls = 0;
            Log.Clear();

            if (fuel)
                ads.ShowFuelVideo(ok => { if (ok) calls++; });
            else
                ads.ShowRetryVideo(ok => { if (ok) calls++; });
            Assert.Equal(new[] { "Log: ShowVideoRewardedWithZoneId" }, Log);
            string zone = fuel ? "fuel" : "retry";
            ads.OnShow(AdType.VIDEOREWARDED, "provider", zone);
            ads.OnReward(AdType.VIDEOREWARDED, "provider", zone);
            ads.OnReward(AdType.VIDEOREWARDED, "provider", zone);
            ads.OnClose(AdType.VIDEOREWARDED, "provider", zone);

            Assert.Equal(1, calls);
        }

        [Theory]
        [InlineData(true, AdType.VIDEOREWARDED, "retry")]
        [InlineData(false, AdType.VIDEOREWARDED, "fuel")]
        [InlineData(true, AdType.INTERSTITIAL, "fuel")]
        public void ARewardForAnotherZoneOrAdTypeCallsNothing(bool fuel, AdType type, string zone)
        {
            AdsManager ads = StartGame();
            bool called = false;
            if (fuel)
                ads.ShowFuelVideo(ok => called = true);
            else
                ads.ShowRetryVideo(ok => called = true);

            ads.OnReward(type, "provider", zone);

            Assert.False(called);
        }

        [Fact]
        public void AVideoAskedForWhileAnAdShowsIsNotShown()
        {
            AdsManager ads = StartGame();
            bool called = false;
            ads.OnShow(AdType.INTERSTITIAL, "provider", "Unity-end-race");
            Log.Clear();

            ads.ShowFuelVideo(ok => called = true);
            ads.OnReward(AdType.VIDEOREWARDED, "provider", "fuel");

            Assert.Empty(Log);
            Assert.False(called);
        }

        [Theory]
        [InlineData("HideBanner", "Log: Hide")]
        [InlineData("InitTest", "Log: InitTest")]
        [InlineData("ShowBanner", "Error: You must call InitWithAppId first")]
        public void JallaToCalledBeforeInitWithAppIdDoesNotThrow(string call, string logged)
        {
            if (call == "HideBanner")
                JallaTo.HideBanner();
            else if (call == "InitTest")
                JallaTo.InitTest("drift-racing");
            else
                JallaTo.ShowBannerWithZone("Banner-begin-race");

            Assert.Equal(new[] { logged }, Log);
        }
    }
}
