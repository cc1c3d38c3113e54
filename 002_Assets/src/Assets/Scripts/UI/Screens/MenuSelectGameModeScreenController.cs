/*
 * Drives the game-mode selection menu. While controls are enabled it wires the view's tournament,
 * regular-race, difficulty and back buttons to handlers, and it unwires them when controls are
 * disabled. The regular-race difficulty is an index kept here; each change recomputes the reward
 * and pushes both values to the view. Starting either kind of race sets the RaceManager's car and
 * race and then pushes the versus screen, but only when no transition or load is in progress. The
 * tournament and game completion events only raise pending-message flags, which the view shows and
 * clears on the next activation.
 */
using UnityEngine;
using TaldeNor.DesignPatterns;
using TaldeNor.UI;
using Game.Managers;
using Game.Documents;
using Game.UI;

namespace Game.UI
{
	public class MenuSelectGameModeScreenController : ScreenController
	{
		/// <summary>
		/// Filled by a cast in OnScreenLoaded, so it is null if the loaded view is of another type.
		/// </summary>
		private MenuSelectGameModeScreenView _menuSelectGameModeScreenView;
		/// <summary>
		/// Used as an index into the view's difficulty list and as the case in the reward switch;
		/// the arrow handlers keep it between 0 and _maxRegularRaceDifficulty, and it is reset only
		/// on load, so the choice persists across reactivations.
		/// </summary>
		private int _currentRegularRaceDifficulty;
		/// <summary>
		/// Derived in UpdateCurrentRegularRaceReward; it changes only on activation or on a
		/// difficulty step, and it is passed as the reward to every regular race.
		/// </summary>
		private int _currentRegularRaceReward;
		/// <summary>
		/// Must match the switch cases (0, 1, 2) and the number of entries in the view's difficulty
		/// list; a higher index with no case would keep the previous reward.
		/// </summary>
		private int _maxRegularRaceDifficulty = 2;

		#region ScreenController properties
		public override string SceneName
		{
            get { return "SCR_MenuSelectGameMode"; }
		}

		public override string AudioName
		{
            get { return "Audio/Music/music_menu_loop_1"; }
		}

		public override float AudioVolume
		{
            get { return 1.0f; }
		}

		public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.KeepAlways; } }
		#endregion

		// Static accessor for the controller (singleton pattern)
		public static MenuSelectGameModeScreenController ScreenController
		{
            // Looks the screen up through ScreenManager on every access instead of caching it.
            get { return ScreenManager.Instance.GetScreen<MenuSelectGameModeScreenController>(); }
		}

		#region ScreenController override methods
		// Called once, when the screen view has been loaded and instantiated
		public override void OnScreenLoaded ()
		{
			base.OnScreenLoaded ();

			_menuSelectGameModeScreenView = _screenView as MenuSelectGameModeScreenView;
			_currentRegularRaceDifficulty = 0;

			// Subscribed here on load rather than on activation, so the flags are also raised
			// while this screen is not on top.
			UserManager.Instance.OnTournamentCompleted += OnTournamentCompleted;
			UserManager.Instance.OnGameCompleted += OnGameCompleted;
		}

		// Called when User Controls are being activated or deactivated
		public override void OnControlsActivate(bool isEnable)
		{
			base.OnControlsActivate(isEnable);

			// ***** Add all Control Input events here ***** 
			if(isEnable)
			{
				// Each handler is removed before it is added, so repeated activation never
				// attaches it twice, which would fire one click twice.
				foreach(ControlInput button in _menuSelectGameModeScreenView.ButtonsEnterTournament)
				{
					button.OnInputClickEvent -= OnButtonTournamentClick;
					button.OnInputClickEvent += OnButtonTournamentClick;
				}

				_menuSelectGameModeScreenView.ButtonRegularRace.OnInputClickEvent -= OnButtonRegularRaceClick;
				_menuSelectGameModeScreenView.ButtonRegularRace.OnInputClickEvent += OnButtonRegularRaceClick;

				_menuSelectGameModeScreenView.ButtonPreviousDifficulty.OnInputClickEvent -= OnButtonPreviousDifficulty;
				_menuSelectGameModeScreenView.ButtonPreviousDifficulty.OnInputClickEvent += OnButtonPreviousDifficulty;

				_menuSelectGameModeScreenView.ButtonNextDifficulty.OnInputClickEvent -= OnButtonNextDifficulty;
				_menuSelectGameModeScreenView.ButtonNextDifficulty.OnInputClickEvent += OnButtonNextDifficulty;

				_menuSelectGameModeScreenView.ButtonBack.OnInputClickEvent -= OnButtonBackClick;
				_menuSelectGameModeScreenView.ButtonBack.OnInputClickEvent += OnButtonBackClick;
			}
			else
			{
				foreach (ControlInput button in _menuSelectGameModeScreenView.ButtonsEnterTournament)
				{
					button.OnInputClickEvent -= OnButtonTournamentClick;
				}
				_menuSelectGameModeScreenView.ButtonRegularRace.OnInputClickEvent -= OnButtonRegularRaceClick;
				_menuSelectGameModeScreenView.ButtonPreviousDifficulty.OnInputClickEvent -= OnButtonPreviousDifficulty;
				_menuSelectGameModeScreenView.ButtonNextDifficulty.OnInputClickEvent -= OnButtonNextDifficulty;
				_menuSelectGameModeScreenView.ButtonBack.OnInputClickEvent -= OnButtonBackClick;
			}
		}

		// Called every time a screen is activated - brought to top of screen stack
		public override void OnScreenActivate ()
		{
			base.OnScreenActivate ();

			// Move camera to default position
            MenuBackground3DScreenController.ScreenController.SwitchCameraAngle(MenuBackground3DScreenController.CameraAngle.Default, true, true);

            MenuBackground3DScreenController.ScreenController.EnableCarRotationDragInput(false);

			// Recomputed before the view update because the user's current tournament race, which
			// is the base of the reward, can change between visits.
			UpdateCurrentRegularRaceReward();

			_menuSelectGameModeScreenView.UpdateViewRegularRaceDifficulty(_currentRegularRaceDifficulty, _currentRegularRaceReward);
			// Also shows any pending completion message raised by the two event callbacks below.
			_menuSelectGameModeScreenView.UpdateViewOnActivation();

			AnalyticsManager.Instance.SendScreen("SelectMode");
		}

        public override void OnTransitionEnd(bool isTransitionIn)
        {
            base.OnTransitionEnd(isTransitionIn);
        }

		#endregion

		// Callback for OnTournamentCompleted event
		private void OnTournamentCompleted(int tournamentIndex, Tournament tournament)
		{
            UserManager.Instance.UserPendingMessageTournamentCompleted = true;
		}

		// Callback for OnGameCompleted event
		private void OnGameCompleted()
		{
            UserManager.Instance.UserPendingMessageGameCompleted = true;
		}

		// Callback for button click
		private void OnButtonTournamentClick(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
            if(!ScreenManager.Instance.IsInTransitionOrLoadingState())
			{
                // Must be the current race, because the generated opponent and RaceManager both
                // take the same instance.
                TournamentRace tournamentRace = UserManager.Instance.GetCurrentTournamentRace();

                RaceManager.Instance.UserCarInstance = UserManager.Instance.UserSelectedCarInstance;
                RaceManager.Instance.CurrentRace = tournamentRace;
                tournamentRace.GenerateTournamentOpponent(UserManager.Instance.UserSelectedCarInstance);


                MenuRaceVersusScreenController menuRaceVersusScreenController = ScreenManager.Instance.LoadAsyncOrGetScreen<MenuRaceVersusScreenController>();
				// Pushed onto the screen stack with alpha transitions in and out.
				ScreenManager.Instance.ShowScreen(menuRaceVersusScreenController, new ScreenManager.ShowParameters(5, 0, 0, true, ScreenManager.ShowMode.Push, 0.3f, new ScreenTransitionAlpha(), new ScreenTransitionAlpha()));
			}
		}

		// Callback for button click
		private void OnButtonRegularRaceClick(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
            if(!ScreenManager.Instance.IsInTransitionOrLoadingState())
			{
                CarGameValues carGameValuesWithCurrentUpgrades = UserManager.Instance.UserSelectedCarInstance.GetCarGameValuesWithCurrentUpgrades();
				CarClass opponent;
                // During any tutorial step the opponent is requested with -1 instead of the chosen
                // index, but the race below still records the chosen difficulty.
                if(UserManager.Instance.CurrentTutorial != User.TutorialStep.NONE)
				{
					opponent = CarClass.GetOpponent(carGameValuesWithCurrentUpgrades, -1);
				}
				else
				{
					opponent = CarClass.GetOpponent(carGameValuesWithCurrentUpgrades, _currentRegularRaceDifficulty);
				}

                RaceManager.Instance.UserCarInstance = UserManager.Instance.UserSelectedCarInstance;
                RaceManager.Instance.CurrentRace = TournamentRace.GetRandom(_currentRegularRaceReward, 1, opponent);
				// Written after creation so the race object carries the chosen index.
				RaceManager.Instance.CurrentRace.Race.Difficulty = _currentRegularRaceDifficulty;

				MenuRaceVersusScreenController menuRaceVersusScreenController = ScreenManager.Instance.LoadAsyncOrGetScreen<MenuRaceVersusScreenController>();
				ScreenManager.Instance.ShowScreen(menuRaceVersusScreenController, new ScreenManager.ShowParameters(5, 0, 0, true, ScreenManager.ShowMode.Push, 0.3f, new ScreenTransitionAlpha(), new ScreenTransitionAlpha()));
			}
		}

		// Callback for button click
		private void OnButtonPreviousDifficulty(TaldeNor.UI.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// At 0 the index and reward stay as they are, but the view is still refreshed.
			if(_currentRegularRaceDifficulty > 0)
			{
				_currentRegularRaceDifficulty --;
				UpdateCurrentRegularRaceReward();
			}

			_menuSelectGameModeScreenView.UpdateViewRegularRaceDifficulty(_currentRegularRaceDifficulty, _currentRegularRaceReward);
		}

		// Callback for button click
		private void OnButtonNextDifficulty(TaldeNor.UI.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// At the maximum nothing changes except the view refresh.
			if(_currentRegularRaceDifficulty < _maxRegularRaceDifficulty)
			{
				_currentRegularRaceDifficulty ++;
				UpdateCurrentRegularRaceReward();
			}

			_menuSelectGameModeScreenView.UpdateViewRegularRaceDifficulty(_currentRegularRaceDifficulty, _currentRegularRaceReward);
		}

		// Callback for button click
		private void OnButtonBackClick(TaldeNor.UI.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
            if(!ScreenManager.Instance.IsInTransitionOrLoadingState())
			{
                // Closes whichever channel this screen occupies.
                ScreenManager.Instance.CloseScreen(ScreenManager.Instance.GetScreenChannel(this), null);
                MenuBackground3DScreenController.ScreenController.ShowCarNamePanel(true);
			}
		}

		// Updates the current regular race reward amount
		private void UpdateCurrentRegularRaceReward()
		{
            // May be null; in that case the last race of the last tournament gives the base
            // reward.
            TournamentRace userCurrentTournamentRace = UserManager.Instance.GetCurrentTournamentRace();
            // Requires at least one tournament with at least one race; with an empty list, Count -
            // 1 is -1 and the indexer throws.
            Tournament lastTournament = DocumentManager.Instance.TournamentsList[DocumentManager.Instance.TournamentsList.Count - 1];
            TournamentRace tournamentLastRace = lastTournament.GetTournamentRace(lastTournament.RacesList.Count - 1);

			// The reward is the difficulty factor times the base, truncated by the int cast. For
			// example, a factor of 0.75 and a base of 333 give 249.75, which becomes 249.
			switch(_currentRegularRaceDifficulty)
			{
			case 0:
                _currentRegularRaceReward = (int)(DocumentManager.GlobalParameters.RewardDifficultyEasy * (userCurrentTournamentRace != null ? userCurrentTournamentRace.Reward : tournamentLastRace.Reward));
				break;
			case 1:
                _currentRegularRaceReward = (int)(DocumentManager.GlobalParameters.RewardDifficultyNormal * (userCurrentTournamentRace != null ? userCurrentTournamentRace.Reward : tournamentLastRace.Reward));
				break;
			case 2:
                _currentRegularRaceReward = (int)(DocumentManager.GlobalParameters.RewardDifficultyHard * (userCurrentTournamentRace != null ? userCurrentTournamentRace.Reward : tournamentLastRace.Reward));
				break;
			}
		}
	}
}
