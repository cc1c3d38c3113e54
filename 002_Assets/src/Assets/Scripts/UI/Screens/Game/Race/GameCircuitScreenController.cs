/*
 * Runs the race screen. It supplies the scene name of the current race, the music and an
 * always-unload policy. On activation it subscribes to RaceManager state changes and starts a
 * race. It then drives race updates from FixedUpdate and Update. When the user's racer finishes,
 * it waits for the finish camera outro, ends the race and shows the background, results and menu
 * HUD screens.
 */
using System;
using Game.Managers;
using TaldeNor.DesignPatterns;
using TaldeNor.UI;
using UnityEngine;

namespace Game.UI
{
	public class GameCircuitScreenController : ScreenController
	{
		private GameCircuitScreenView _gameCircuitScreenView = null;

		public override string SceneName
		{
			get
			{
				return Singleton<RaceManager>.Instance.CurrentRace.Race.Scene;
			}
		}

		public override string AudioName
		{
			get
			{
				return "Audio/Music/Game";
			}
		}

		public override float AudioVolume
		{
			get
			{
				return 0.5f; 
			}
		}

		public override ScreenManager.PersistenceHint Persistence
		{
			get
			{
				return ScreenManager.PersistenceHint.UnloadAlways;
			}
		}

		public static GameCircuitScreenController ScreenController
		{
			get
			{
				return Singleton<ScreenManager>.Instance.GetScreen<GameCircuitScreenController>();
			}
		}
		
		public override void OnScreenLoaded ()
		{
			base.OnScreenLoaded();
			// Null if the loaded view is not a GameCircuitScreenView.
			_gameCircuitScreenView = this._screenView as GameCircuitScreenView;
		}

		public override void OnControlsActivate (bool isEnable)
		{
			base.OnControlsActivate (isEnable);
		}
		
		public override void OnScreenActivate()
		{
			base.OnScreenActivate();
			
			Singleton<ScreenManager>.Instance.CloseScreen(0);
			
			// Removing before adding keeps a single subscription across repeated activations, so
			// one finish cannot schedule EndRace twice.
			Singleton<RaceManager>.Instance.OnStateChange -= this.OnStateChange;
			Singleton<RaceManager>.Instance.OnStateChange += this.OnStateChange;
			Singleton<RaceManager>.Instance.GodRace = false;
			
			// Racing is switched off before the race begins.
			Singleton<RaceManager>.Instance.BeginRace(RaceManager.RaceMode.Race);
			
			GC.Collect();
			
			Singleton<AnalyticsManager>.Instance.SendScreen("Gameplay");
		}
		
		public override void OnScreenDeactivate()
		{
			base.OnScreenDeactivate();
			
			// Unsubscribing here keeps a finish event after the screen leaves from scheduling
			// EndRace.
			Singleton<RaceManager>.Instance.OnStateChange -= this.OnStateChange;
		}
		
		private void FixedUpdate()
		{
			if (_screenView == null)
				return;
			
			// No update runs while no race mode is set or while the user is still in the
			// countdown. Inside FixedUpdate, Time.deltaTime returns the fixed step, so both calls
			// advance by the same amount.
			if(RaceManager.Instance.Mode != RaceManager.RaceMode.None && RaceManager.Instance.UserRaceState != RaceManager.RaceState.Counting)
			{
				RaceManager.Instance.UpdateRaceFixed(Time.fixedDeltaTime);

				RaceManager.Instance.UpdateRace(Time.deltaTime);
			}
		}
		
		private void Update()
		{
            if (_screenView == null)
                return;

            // When time is stopped FixedUpdate no longer runs, so this zero-length update keeps
            // the race receiving updates.
            if (Mathf.Approximately(Time.deltaTime, 0f))
                RaceManager.Instance.UpdateRace(0f);
		}
		
		private void OnStateChange(int playerIndex, bool isUser, RaceManager.RaceState newState)
		{
			if(newState == RaceManager.RaceState.Finished && isUser)
			{
				// Only the user's finish ends the race; the delay leaves time for the finish
				// camera outro.
				Invoke("EndRace",DocumentManager.GlobalParameters.CameraFinishOutroDuration);
			}
		}
		
		private void EndRace()
		{
			// The race is ended and the flag cleared before the menu screens are loaded.
			RaceManager.Instance.EndRace();
			RaceManager.Instance.GodRace = false;
				
			MenuBackground3DScreenController background = ScreenManager.Instance.LoadAsyncOrGetScreen<MenuBackground3DScreenController>();
			GameEndResultScreenController gameEndResult = ScreenManager.Instance.LoadAsyncOrGetScreen<GameEndResultScreenController>();
			MenuHUDScreenController menuHUD = ScreenManager.Instance.LoadAsyncOrGetScreen<MenuHUDScreenController>();
				
			// All three screens use ReplaceAll and are shown in order: background, results, then
			// HUD.
			ScreenManager.Instance.ShowScreen(background, new ScreenManager.ShowParameters(0, 0, 0, true, ScreenManager.ShowMode.ReplaceAll));
			ScreenManager.Instance.ShowScreen(gameEndResult, new ScreenManager.ShowParameters(5, 0, 0, true, ScreenManager.ShowMode.ReplaceAll));
			ScreenManager.Instance.ShowScreen(menuHUD, new ScreenManager.ShowParameters(10, 0, 0, true, ScreenManager.ShowMode.ReplaceAll));
		}
	}
}
