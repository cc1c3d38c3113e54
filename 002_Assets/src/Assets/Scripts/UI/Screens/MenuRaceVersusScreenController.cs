/*
 * Runs the pre-race versus screen. It shows the opponent car on the shared 3D menu background,
 * slides the bottom buttons in, and offers to start the race, go back or open car upgrades. The
 * transition-in callbacks set up the background and the view, activation clears the pending choice
 * and starts the motor sound, and each button handler stops running tweens before acting. A single
 * pending-target field guards the handlers; only starting a race sets it, and activation clears
 * it. Starting a race spends fuel and hands over to the circuit and HUD screens after a one-second
 * delay.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TaldeNor.Audio;
using TaldeNor.DesignPatterns;
using TaldeNor.UI;
using Game.Documents;
using Game.Managers;

namespace Game.UI
{
	// MenuRaceVersusScreenController -------------------------------------------
	public class MenuRaceVersusScreenController : ScreenController
	{
		// Enums ----------------------------------------------------

		private enum Target
		{
			/// <summary>
			/// Records which choice is pending; the back, upgrade and OK handlers act only while it
			/// is None.
			/// </summary>
			None = 0,
			Race,
			Back,
			Upgrade
		}

		// Properties -----------------------------------------------

		public override string SceneName { get { return "SCR_MenuRaceVersus"; } }
		public override string AudioName { get { return "Audio/Music/music_menu_loop_1"; } }
		public override float AudioVolume { get { return 1.0f; } }
		public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.KeepAlways; } }

		public static MenuRaceVersusScreenController ScreenController { get { return Singleton<ScreenManager>.Instance.GetScreen<MenuRaceVersusScreenController>(); } }

		// ScreenController Overrides -------------------------------
		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();

			_menuRaceVersusScreenView = _screenView as MenuRaceVersusScreenView;
		}

		public override void OnControlsActivate(bool isEnable)
		{
			base.OnControlsActivate(isEnable);

			if (isEnable)
			{
				// Remove-then-add keeps each handler attached exactly once across repeated
				// enables.
				_menuRaceVersusScreenView.PanelSkip.OnInputClickEvent -= OnPanelSkipClick;
				_menuRaceVersusScreenView.PanelSkip.OnInputClickEvent += OnPanelSkipClick;

				_menuRaceVersusScreenView.ButtonUpgrade.OnInputClickEvent -= OnButtonUpgradeClick;
				_menuRaceVersusScreenView.ButtonUpgrade.OnInputClickEvent += OnButtonUpgradeClick;

				_menuRaceVersusScreenView.ButtonBack.OnInputClickEvent -= OnButtonBackClick;
				_menuRaceVersusScreenView.ButtonBack.OnInputClickEvent += OnButtonBackClick;

				_menuRaceVersusScreenView.ButtonOK.OnInputClickEvent -= OnButtonOKClick;
				_menuRaceVersusScreenView.ButtonOK.OnInputClickEvent += OnButtonOKClick;
			}
			else
			{
				_menuRaceVersusScreenView.PanelSkip.OnInputClickEvent -= OnPanelSkipClick;
				_menuRaceVersusScreenView.ButtonUpgrade.OnInputClickEvent -= OnButtonUpgradeClick;
				_menuRaceVersusScreenView.ButtonBack.OnInputClickEvent -= OnButtonBackClick;
				_menuRaceVersusScreenView.ButtonOK.OnInputClickEvent -= OnButtonOKClick;
			}
		}

		public override void OnScreenActivate()
		{
			base.OnScreenActivate();

			// Cleared on each activation so that a race choice left from an earlier showing does
			// not keep the buttons blocked.
			_targetRequested = Target.None;

			// The motor sound started here is stopped only by the back and race handlers; the
			// upgrade handler leaves it playing.
			Singleton<AudioManager>.Instance.PlayAudio(Sounds.AudioLoopMotor, true, 1.0f, 0.0f);
			Singleton<AudioManager>.Instance.PlayAudio(Sounds.AudioVsPanels, false, 1.0f, 0.5f);

			MenuBackground3DScreenController.ScreenController.ShowCarNamePanel(false, true);

			// The upgrade button appears only when the current race is a tournament race.
			_menuRaceVersusScreenView.ButtonUpgrade.gameObject.SetActive(Singleton<RaceManager>.Instance.CurrentRace.IsTournament);

			AnalyticsManager appAnalytics = Singleton<AnalyticsManager>.Instance;
			appAnalytics.SendScreen("Versus");
		}

		public override void OnTransitionBegin(bool isTransitionIn)
		{
			base.OnTransitionBegin(isTransitionIn);

			if(isTransitionIn)
			{
				// Scene setup runs at the start of the incoming transition, so the camera,
				// opponent car and panels are in place while the screen transitions in.
				MenuBackground3DScreenController.ScreenController.EnableCarRotationDragInput(false, 0.0f);
				MenuBackground3DScreenController.ScreenController.ShowBackGround2D(true, false, 0.5f);
				MenuBackground3DScreenController.ScreenController.SwitchCameraAngle(MenuBackground3DScreenController.CameraAngle.Versus, true, true);
				// The opponent comes from the current race. The view is then set up with that same
				// race, which moves the buttons below their resting place and writes the fuel
				// cost.
				CarClass car = Singleton<RaceManager>.Instance.CurrentRace.OpponentCar;
				MenuBackground3DScreenController.ScreenController.ShowCarVersus(car);
				MenuBackground3DScreenController.ScreenController.ShowCarVersusPanels(true, true);

				// Setup view
				_menuRaceVersusScreenView.Setup(Singleton<RaceManager>.Instance.CurrentRace);
			}
		}

		public override void OnTransitionEnd(bool isTransitionIn)
		{
			base.OnTransitionEnd(isTransitionIn);

			if (isTransitionIn)
			{
				// The buttons slide in only after the transition has finished, starting from the
				// offset that Setup applied.
				_menuRaceVersusScreenView.StartTweens();
			}
			else 
			{
			}
		}

		// Callbacks ------------------------------------------------
		private void OnPanelSkipClick(IControlInput controlInput, PointerEventData eventData)
		{
			// Stops every tween the tween manager is running, not only this screen's tweens.
			if (Singleton<TweenManager>.Instance.HasTweensActive)
			{
				Singleton<TweenManager>.Instance.StopAll();
			}
		}

		private void OnButtonUpgradeClick(IControlInput controlInput, PointerEventData eventData)
		{
			if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				// Only one option at a time
				if (_targetRequested == Target.None)
				{
					// Stopping the entry tween first means the view's completion check, which
					// waits for no active tweens, is not held up by it.
					if (Singleton<TweenManager>.Instance.HasTweensActive)
					{
						Singleton<TweenManager>.Instance.StopAll();
					}

					// Animate Screen.
					_menuRaceVersusScreenView.StartExitTweens(OnExitTweensFinished);
					// Hides the 2D background, the versus panels and the opponent car, and shows
					// the car name panel again before handing over.
					MenuBackground3DScreenController.ScreenController.ShowBackGround2D(false, false, 0.5f);

					MenuBackground3DScreenController.ScreenController.ShowCarVersusPanels(false, true);
					MenuBackground3DScreenController.ScreenController.ShowCarNamePanel(true, true);
					MenuBackground3DScreenController.ScreenController.ShowCarVersus(null);

					// Go to upgrade screen.
					MenuCarUpgradeScreenController screenToShow = Singleton<ScreenManager>.Instance.LoadAsyncOrGetScreen<MenuCarUpgradeScreenController>(false);
					// The upgrade screen is shown in Push mode with alpha transitions. This
					// handler neither closes this screen nor sets _targetRequested.
					Singleton<ScreenManager>.Instance.ShowScreen(screenToShow, new ScreenManager.ShowParameters(5, 0.0f, 0.0f, true, ScreenManager.ShowMode.Push, 0.3f, new ScreenTransitionAlpha(), new ScreenTransitionAlpha()));
				}
			}
		}

		private void OnButtonBackClick(IControlInput controlInput, PointerEventData eventData)
		{
			if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				// Only one option at a time
				if (_targetRequested == Target.None)
				{
					if (Singleton<TweenManager>.Instance.HasTweensActive)
					{
						Singleton<TweenManager>.Instance.StopAll();
					}

					// Stops the motor sound that activation started, then reverses the versus
					// setup before closing this screen's channel.
					Singleton<AudioManager>.Instance.StopAudio(Sounds.AudioLoopMotor);

					_menuRaceVersusScreenView.StartExitTweens(OnExitTweensFinished);
					MenuBackground3DScreenController.ScreenController.ShowCarVersusPanels(false, true);
					MenuBackground3DScreenController.ScreenController.ShowCarVersus(null);
					MenuBackground3DScreenController.ScreenController.ShowBackGround2D(false, false, 0.5f);

					// Go to previous screen.
					Singleton<ScreenManager>.Instance.CloseScreen(Singleton<ScreenManager>.Instance.GetScreenChannel(this));
				}
			}
		}
		// Callbacks OK - RACE ---------------------------------------------------
		private void OnButtonOKClick(IControlInput controlInput, PointerEventData eventData)
		{
			if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				// Only one option at a time
				if (_targetRequested == Target.None)
				{
					if (Singleton<TweenManager>.Instance.HasTweensActive)
					{
						Singleton<TweenManager>.Instance.StopAll();
					}

					// Only races below difficulty 3 can start from here; at 3 or above, the
					// handler instead shows how many upgrade points the selected car still needs.
					if (Singleton<RaceManager>.Instance.CurrentRace.Race.Difficulty < 3)
					{
						// The fuel cost is passed negated. A true result lets the race proceed,
						// and a false result opens the HUD screen's fuel purchase flow.
						if (Singleton<UserManager>.Instance.TryModifyFuel(-Singleton<RaceManager>.Instance.CurrentRace.FuelCost))				
						{
							Singleton<AudioManager>.Instance.StopAudio(Sounds.AudioLoopMotor);

							MenuBackground3DScreenController.ScreenController.ShowCarVersusPanels(false, true);
							MenuBackground3DScreenController.ScreenController.ShowCarVersus(null);
							MenuBackground3DScreenController.ScreenController.ShowCarWithAnimation(false);

							// GoToGame runs one second later through Unity's name-based Invoke, so
							// renaming that method breaks this call without a compile error.
							Invoke("GoToGame", 1.0f);

							// Setting the target blocks the back, upgrade and OK handlers during
							// the delay, so a second tap cannot spend fuel again.
							_targetRequested = Target.Race;

							// Fuel balance
							Singleton<AnalyticsManager>.Instance.SendEventFuelBalance("StartRace", -Singleton<RaceManager>.Instance.CurrentRace.FuelCost);
						}
						else
						{
							MenuHUDScreenController.ScreenController.BuyFuel();
						}
					}
					// review car level for this tournament
					else
					{
						int totalUpgradesLevel = Singleton<UserManager>.Instance.UserSelectedCarInstance.GetTotalUpgradesLevel();
						int totalUpgradesRequired = Singleton<RaceManager>.Instance.CurrentRace.UpgradesLimitHard;
						// Example: a hard limit of 12 with upgrades totalling 9 gives 3 required
						// points, which are inserted into the message.
						int requiredPointsUpgrade = totalUpgradesRequired - totalUpgradesLevel;

						string messageDifficulty = string.Format(GlobalConstants.Text_Menu_RequiredUpgrades, requiredPointsUpgrade);
						GenericMessageScreenController.Global.Configure0Buttons(messageDifficulty, true, null, true);
						GenericMessageScreenController.Global.ShowWithAlphaTransition();

						// The label joins one-based tournament and race numbers with the required
						// points; for example, tournament index 0, race index 2 and 3 points give
						// T_1_3_3.
						string analyticsDifficulty = "T_" + (Singleton<UserManager>.Instance.GetCurrentTournamentIndex() + 1) +
							"_" + (Singleton<UserManager>.Instance.GetCurrentTournamentRaceIndex() + 1) +
							"_" + requiredPointsUpgrade;

						// Popup
						Singleton<AnalyticsManager>.Instance.SendEventPopup("Aviso Dificultad", analyticsDifficulty);
					}
				}

			}

		}

		private void GoToGame()
		{
			Singleton<AnalyticsManager>.Instance.SendScreen("LoadScreenRace");

			// Both game screens are loaded or fetched first, then shown in ReplaceAll mode,
			// circuit first and HUD second.
			GameCircuitScreenController gameCircuitToLoad = Singleton<ScreenManager>.Instance.LoadAsyncOrGetScreen<GameCircuitScreenController>(true);
			GameHUDScreenController gameHudToLoad = Singleton<ScreenManager>.Instance.LoadAsyncOrGetScreen<GameHUDScreenController>(true);

			Singleton<ScreenManager>.Instance.ShowScreen(gameCircuitToLoad, new ScreenManager.ShowParameters(5, 0.0f, 0.0f, true, ScreenManager.ShowMode.ReplaceAll, 0.0f, null, null));
			Singleton<ScreenManager>.Instance.ShowScreen(gameHudToLoad, new ScreenManager.ShowParameters(10, 0.0f, 0.0f, true, ScreenManager.ShowMode.ReplaceAll, 0.0f, null, null));
		}

		private void OnExitTweensFinished()
		{
		}

		// Members --------------------------------------------------

		private Target						_targetRequested;

		private MenuRaceVersusScreenView	_menuRaceVersusScreenView;
	}
}
