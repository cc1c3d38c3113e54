/*
 * Wraps the JallaTo ad mediation calls and reacts to their callbacks. At Start it registers itself
 * as the JallaToDelegate, and every callback goes through AdDisplayListener to one handler per ad
 * type. While an ad is on screen the handlers mute audio and set Time.timeScale to 0, then restore
 * both on hide or failure. Rewarded videos started by ShowFuelVideo or ShowRetryVideo report
 * success or failure through a stored callback matched by zone tag. Screen transition events drive
 * a race counter, an end-of-race wait, and an idle timer that runs only while the main menu or
 * game-mode screen is up.
 */
using TaldeNor.Audio;
using Game.Documents;
using Game.UI;
using TaldeNor.DesignPatterns;
using TaldeNor.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Managers
{
	public class AdsManager : Singleton<AdsManager>, JallaToDelegate
	{	
		[SerializeField]
		private string _appId;

		public bool test;


		/// <summary>
		/// Pending rewarded-video callbacks, one per zone; each is invoked at most once and then
		/// cleared, and a new request overwrites one still pending.
		/// </summary>
		private System.Action<bool> _fuelVideoResultAction = null;
		private System.Action<bool> _retryVideoResultAction = null;
		
		private System.Action onFirstAdAvailable;
		private bool isFirstAdLoaded = false;
		/// <summary>
		/// True from an ad's show state until its hide, failed or reward result; it blocks new
		/// rewarded requests and pauses the idle count.
		/// </summary>
		private bool _showingAd = false;
		
		/// <summary>
		/// Zone tags; the fuel and retry tags are compared against the zone id that callbacks pass
		/// in, to pick which pending callback to answer.
		/// </summary>
		private const string TAG_START ="start", TAG_FUEL="fuel", TAG_RETRY="retry",
		TAG_ENDRACE="endrace", TAG_MAINMENU="mainmenu";
		
		/// <summary>
		/// With a threshold of 1, every finished race triggers the end-race step: the counter goes
		/// from 0 to 1, meets the threshold and resets to 0.
		/// </summary>
		private const int racesToFinishBeforeShowingAd = 1;
		private int racesSinceLastAd = 0;
		/// <summary>
		/// Set when the result screen transitions out so the end-race wait can stop early; cleared
		/// when that screen comes back in and when the wait ends.
		/// </summary>
		private bool hasPlayerExitedGameResultScreen = false;
		
		private Coroutine idleAdCoroutine;
		private const float secondsBeingIdleUntilAdIsShown = 30.0f;
		private float secondsElapsedBeingIdle = 0.0f;
		
		[SerializeField]
		private BecomeActiveAdDisplayer becomeActiveAdDisplayer = null;
		
		/// <summary>
		/// Subscribing here means every screen transition that ends after Start is seen; JallaTo is
		/// given this object so its callbacks reach the delegate region below.
		/// </summary>
		void Start ()
		{	
			Singleton<ScreenManager>.Instance.OnScreenTransitionEnd += OnScreenTransitionEnd;
			JallaTo.InitWithAppId(_appId, this);
		}

		public void ShowBanner(string zone)
		{
			JallaTo.ShowBannerWithZone(zone);
		}

		public void HideBanner()
		{
			JallaTo.HideBanner();
		}

		public void ShowInterstitial(string zone)
		{
			JallaTo.ShowInterstitialWithZone(zone);
		}

		public void InitMediationTest()
		{
			JallaTo.InitTest(_appId);
		}

		/// <summary>
		/// Ignored while an ad is showing, in which case successAction is neither stored nor ever
		/// called; otherwise it waits for the fuel zone's reward or failure result.
		/// </summary>
		public void ShowFuelVideo(System.Action<bool> successAction)
		{
			if (!_showingAd) {
				_fuelVideoResultAction = successAction;
				JallaTo.ShowVideoRewardedWithZone(TAG_FUEL);
			}		
		}

		public void ShowRetryVideo(System.Action<bool> successAction)
		{
			if (!_showingAd) {
				_retryVideoResultAction = successAction;
				JallaTo.ShowVideoRewardedWithZone(TAG_RETRY);
			}			
		}

		#region JallaToDelegate
		public void OnMediationLoaded(JallaTo.AdTypes adType)
		{
			AdDisplayListener(adType, "available", string.Empty);
		}

		public void OnError(string description, JallaTo.AdTypes type, string zoneId)
		{
			AdDisplayListener(type, "failed", zoneId);
		}

		public void OnClick(JallaTo.AdTypes adType, string provider, string zoneId)
		{
		}

		public void OnClose(JallaTo.AdTypes adType, string provider, string zoneId)
		{
			AdDisplayListener(adType, "hide", zoneId);
		}

		public void OnShow(JallaTo.AdTypes adType, string provider, string zoneId)
		{
			AdDisplayListener(adType, "show", zoneId);
		}

		public void OnReward(JallaTo.AdTypes adType, string provider, string zoneId)
		{
			AdDisplayListener(adType, "incentivized_result_complete", zoneId);
		}

		/// <summary>
		/// Routes by ad type; states and tags are plain strings, and any ad type other than the
		/// three listed is dropped.
		/// </summary>
		private void AdDisplayListener(JallaTo.AdTypes adType, string state, string tag)
		{
			if (adType == JallaTo.AdTypes.INTERSTITIAL)
				InterstitialAdDisplayListener(state, tag);
			else if (adType == JallaTo.AdTypes.VIDEOINTERSTITIAL)
				VideoAdDisplayListener(state, tag);
			else if (adType == JallaTo.AdTypes.VIDEOREWARDED)
				IncentivizedAdDisplayListener(state, tag);
		}
		#endregion

		/// <summary>
		/// For static interstitials, show freezes scaled time and mutes audio, and hide and failed
		/// undo both; only show is reported to analytics.
		/// </summary>
		private void InterstitialAdDisplayListener(string state, string tag)
		{
			if (state.Equals("show"))
			{
				_showingAd = true;
				AnalyticsManager.Instance.SendEventAdsShowStatic(tag);
				PauseAllSounds();
				Time.timeScale = 0f;
			}
			else if (state.Equals("hide"))
			{
				_showingAd = false;
				UnpauseAllSounds();
				Time.timeScale = 1f;
			}
			else if (state.Equals("failed"))
			{
				_showingAd = false;
				UnpauseAllSounds();
				Time.timeScale = 1f;
			}
			else if (state.Equals("available"))
			{
				onAdAvailable(tag);
			}
		}
		/// <summary>
		/// Only availability for the start zone counts: it marks the first ad as loaded and fires
		/// the waiting onFirstAdAvailable once, then clears it so a later load cannot fire it
		/// again.
		/// </summary>
		private void onAdAvailable(string tag)
		{
			if (tag == TAG_START)
			{
				isFirstAdLoaded = true;
				if (this.onFirstAdAvailable != null)
				{
					this.onFirstAdAvailable();
					this.onFirstAdAvailable = null;
				}
			}
		}
		private void VideoAdDisplayListener(string state, string tag)
		{
			if (state.Equals("show"))
			{
				_showingAd = true;
				AnalyticsManager.Instance.SendEventAdsShowVideo(tag);
				PauseAllSounds();
				Time.timeScale = 0f;
			}
			else if (state.Equals("hide"))
			{
				_showingAd = false;
				UnpauseAllSounds();
				Time.timeScale = 1f;
			}
			else if (state.Equals("failed"))
			{
				_showingAd = false;
				UnpauseAllSounds();
				Time.timeScale = 1f;
			}
			else if (state.Equals("available"))
			{
				onAdAvailable(tag);
			}

		}
		/// <summary>
		/// Rewarded videos add audio and result states; the result states clear _showingAd and
		/// restore the time scale but leave volume to the hide or failed states.
		/// </summary>
		private void IncentivizedAdDisplayListener(string state, string tag)
		{
			if (state.Equals("show"))
			{
				_showingAd = true;
				PauseAllSounds();
				Time.timeScale=0f;
			}
			else if (state.Equals("hide"))
			{
				_showingAd = false;
				UnpauseAllSounds();
				Time.timeScale = 1f;
			}
			else if (state.Equals("failed"))
			{
				_showingAd = false;
				UnpauseAllSounds();
				Time.timeScale = 1f;
				// Re-entering as an incomplete result makes a failed video answer the pending
				// callback with false instead of leaving it waiting.
				IncentivizedAdDisplayListener("incentivized_result_incomplete", tag);
			}
			else if (state.Equals("audio_starting"))
			{
				PauseAllSounds();
			}
			else if (state.Equals("audio_finished"))
			{
				UnpauseAllSounds();
			}
			else if (state.Equals("incentivized_result_complete"))
			{
				_showingAd = false;
				
				// The callback runs before it is cleared and before analytics is sent; a tag
				// matching neither zone, or one with no pending callback, only resets the time
				// scale.
				if (tag == TAG_FUEL && _fuelVideoResultAction != null) {
					_fuelVideoResultAction(true);
					_fuelVideoResultAction = null;
					AnalyticsManager.Instance.SendEventAdsShowIncentivized(TAG_FUEL);
				} else if (tag == TAG_RETRY && _retryVideoResultAction != null) {
					_retryVideoResultAction(true);
					_retryVideoResultAction = null;
					AnalyticsManager.Instance.SendEventAdsShowIncentivized(TAG_RETRY);
				}

				Time.timeScale=1f;
			}
			else if (state.Equals("incentivized_result_incomplete"))
			{
				_showingAd = false;
				
				if (tag == TAG_FUEL && _fuelVideoResultAction != null) {
					_fuelVideoResultAction(false);
					_fuelVideoResultAction = null;
				} else if (tag == TAG_RETRY && _retryVideoResultAction != null) {
					_retryVideoResultAction(false);
					_retryVideoResultAction = null;
				}

				Time.timeScale=1f;
			}
		}

		/// <summary>
		/// Mutes by setting both volumes to 0 rather than pausing audio sources.
		/// </summary>
		private void PauseAllSounds()
		{
			AudioManager.Instance.VolumeSoundFX = 0f;
			AudioManager.Instance.VolumeMusic = 0f;
		}

		private void UnpauseAllSounds()
		{
			// Restores each volume to 1 or 0 from the user's sound and music settings, not to the
			// level in use before the ad.
			AudioManager.Instance.VolumeSoundFX = UserManager.Instance.UserSettingsSound ? 1f : 0f;
			AudioManager.Instance.VolumeMusic = UserManager.Instance.UserSettingsMusic ? 1 : 0f;
		}
		
		/// <summary>
		/// On transition-in, the result screen starts the end-race logic and the main or game-mode
		/// menu starts the idle timer. Any other screen stops the timer, and only the gameplay HUD
		/// zeroes the accumulated idle time, so menu idle time carries across other screens. On
		/// transition-out, the timer restarts if either menu is still visible, and leaving the
		/// result screen sets the exit flag.
		/// </summary>
		void OnScreenTransitionEnd(ScreenController screenController, bool isTransitionIn)
		{
			if (isTransitionIn) {
				if (screenController == GameEndResultScreenController.ScreenController) {
					hasPlayerExitedGameResultScreen = false;
					ShowAdAfterRaceIfNecessary(); 
				} else if (screenController == MenuMainScreenController.ScreenController || 
							screenController == MenuSelectGameModeScreenController.ScreenController) {
					StartShowAdWhenIdleCoroutine();
				} else {
					bool shouldResetSeconds = (screenController == GameHUDScreenController.ScreenController);
					StopIdleAdCoroutine(shouldResetSeconds);
				}
			} else {
				if (Singleton<ScreenManager>.Instance.IsScreenVisible<MenuMainScreenController> () || 
					Singleton<ScreenManager>.Instance.IsScreenVisible<MenuSelectGameModeScreenController> ()) { 
						StartShowAdWhenIdleCoroutine();
				}
				if (screenController == GameEndResultScreenController.ScreenController) 
				{
					hasPlayerExitedGameResultScreen = true;
				}
			}
		}

		private void ShowAdAfterRaceIfNecessary()
		{
			racesSinceLastAd++;
			if (racesSinceLastAd >= racesToFinishBeforeShowingAd) {
				racesSinceLastAd = 0;
				StartCoroutine(ShowEndRaceAdDelayed());
			}
		}

		/// <summary>
		/// Counts Time.deltaTime while the result screen is up; that value is scaled, so the count
		/// stalls while an ad holds timeScale at 0. The wait ends after about 3.3 seconds or once
		/// the player exits, then clears the exit flag.
		/// </summary>
		private IEnumerator ShowEndRaceAdDelayed()
		{
			float durationOfResultPointSounds = 3.3000002f;
			float secondsElapsedInGameResultScreen = 0.0f;
			while (secondsElapsedInGameResultScreen < durationOfResultPointSounds && !hasPlayerExitedGameResultScreen) {
				secondsElapsedInGameResultScreen += Time.deltaTime;
				yield return null;
			}
			hasPlayerExitedGameResultScreen = false;
		}

		/// <summary>
		/// The null check keeps at most one idle coroutine running; StopIdleAdCoroutine nulls the
		/// handle so the coroutine can start again.
		/// </summary>
		private void StartShowAdWhenIdleCoroutine()
		{
			if (idleAdCoroutine == null) {
				idleAdCoroutine = StartCoroutine(ShowAdAfterSetTime());
			}
		}

		/// <summary>
		/// Counts idle seconds only while no ad is showing and wraps the count to 0 on reaching 30
		/// seconds; it runs until stopped.
		/// </summary>
		private IEnumerator ShowAdAfterSetTime()
		{
			while(true) {
				if (!_showingAd) {
					secondsElapsedBeingIdle += Time.deltaTime;
					if (secondsElapsedBeingIdle >= secondsBeingIdleUntilAdIsShown) {
						secondsElapsedBeingIdle = 0.0f;
					}
				}
				yield return null;
			}
		}

		private void StopIdleAdCoroutine (bool shouldResetSeconds)
		{
			if (idleAdCoroutine != null) {
				StopCoroutine(idleAdCoroutine);
				idleAdCoroutine = null;
			}
			if(shouldResetSeconds) secondsElapsedBeingIdle = 0.0f;
		}
		#region simulationOff
		private void onAdmobSucceeded() 
		{
			onFirstAdAvailable = null;
		}
		
		private void showFirstAd ()
		{
		}
		#endregion simulationOff
	}
}
