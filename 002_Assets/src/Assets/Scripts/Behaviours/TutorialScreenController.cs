/*
 * Runs the game's four scripted tutorials, two on the menus and two inside races, by filling
 * TutorialTimeline step lists and starting them on the TutorialManager singleton. RunTutorial
 * prepares the screens and race data for a step. When the circuit or main menu screen finishes
 * transitioning in, OnScreenTransitionEnd starts the timeline that matches the user's current
 * step. Steps act at once, mask a button until it is pressed, show text, or wait on RaceManager
 * and ScreenManager events whose handlers call NextStep. Labels and conditional jumps repeat a
 * section until the player succeeds, and OnTutorialFinished then advances the user's stored step.
 */
using TaldeNor.DesignPatterns;
using TaldeNor.UI;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TaldeNor.Audio;
using TaldeNor.Utils;
using TaldeNor;
using Game.Behaviours;
using Game.Managers;
using Game.Documents;
namespace Game.UI
{
    /// <summary>
    /// Its persistence hint is KeepAlways. It holds one timeline field per tutorial, so static
    /// callers and event handlers can tell which tutorial is running. All tutorial state lives in
    /// instance fields, which static code reaches through the static ScreenController property.
    /// </summary>
    public class TutorialScreenController : ScreenController
    {
        /// <summary>
        /// Cast from the base _screenView in OnScreenLoaded. The message, mask, pointer and fade
        /// callbacks all go through it, so it must be set before a timeline is built or run.
        /// </summary>
        private TutorialScreenView _tutorialScreenView;

        /// <summary>
        /// Track position from the previous drift frame, used to turn absolute positions into a
        /// running distance. It starts at -1 and RunTutorialInGame1 sets it to 0.
        /// OnCheckUserDriftDistance treats any value at or below zero as unset and seeds it from
        /// the current position, so the first measured frame adds nothing.
        /// </summary>
        private float _tutorial1DriftOldTrackPos = -1;

        /// <summary>
        /// Physics step captured when the screen loads, before any time scale change.
        /// ExecuteChangeTimeScale multiplies this stored value by the new scale, so it must hold
        /// the unscaled step; a value captured while the race was paused would make every later
        /// restore wrong.
        /// </summary>
        private float _fixedTimeStep;

        // Patterns
        private const string PatternDrift = "Pattern Drift";
        /// <summary>
        /// These strings name the patterns that OnBeginRaceTutorialInGame1 creates, and they are
        /// also the keys of _patterns. The customData of every ExecuteSwitchPattern step must
        /// therefore be one of them exactly.
        /// </summary>
        private const string PatternNitros = "Pattern Nitro";
        private const string PatternMixed = "Pattern Mixed";

        // Labels
        private const string LabelTutorial1DriftDistanceStart = "LabelTutorial1DriftDistanceStart";
        /// <summary>
        /// Labels of in-game tutorial 1. DefineLabel and the goto steps match labels by string, so
        /// a label and every jump to it must use the same constant.
        /// </summary>
        private const string LabelTutorial1DriftDistanceFail = "Tutorial1DriftDistanceFail";
        private const string LabelTutorial1DriftDistanceOK = "Tutorial1DriftDistanceOK";
        private const string LabelTutorial1NitroStart = "LabelTutorial1NitroStart";
        private const string LabelTutorial1NitroOK = "LabelTutorial1NitroOK";

        #region TUTORIAL IN-GAME 1
        // TUTORIAL IN-GAME 01
        private TutorialTimeline _tutorialInGame1;

        // Tutorial-dependant variables
        private float _tutorial1DriftTimer = 0;
        /// <summary>
        /// Distance covered along the track in the current drift attempt. It is reset on each drift
        /// start, and DriftDistanceComparison compares it with TutorialInGame01DriftMeters.
        /// </summary>
        private float _tutorial1DriftDistance = 0;
        private float _tutorial1DriftMetersLeft = 0;
        /// <summary>
        /// Filled by OnBeginRaceTutorialInGame1 and read by ExecuteSwitchPattern.
        /// RunTutorialInGame1 replaces it with a new empty dictionary on each run, so the
        /// race-begin event must fire before the first pattern switch step executes.
        /// </summary>
        private Dictionary<string, PatternBehaviour> _patterns;
        private PatternBehaviour _patternDrift, _patternNitros, _patternMixed;

      
        #endregion

        #region TUTORIAL IN-GAME 02
        // TUTORIAL IN-GAME 02
        private TutorialTimeline _tutorialInGame2;

        // Label
        private const string LabelTutorial2Start = "LabelTutorial2Start";
        /// <summary>
        /// Labels of in-game tutorial 2. Lost covers the first defeat and LostAgain covers every
        /// later one, because the conditional after each later race jumps back to LostAgain until
        /// the race is won.
        /// </summary>
        private const string LabelTutorial2Won = "LabelTutorial2Won";
        private const string LabelTutorial2Lost = "LabelTutorial2Lost";
        private const string LabelTutorial2LostAgain = "LabelTutorial2LostAgain";

        // Tutorial-dependant variables
        private int _nitroTokensSkipped = 0;
        #endregion

        #region TUTORIAL MENUS 1 & 2
        // TUTORIAL MENUS 1 & 2
        private TutorialTimeline _tutorialMenu1;

        private TutorialTimeline _tutorialMenu2;
      

        // Tutorial-dependant variables
        private const string LabelTutorialNitroAlreadyTaken = "LabelTutorialNitroAlreadyTaken";
        /// <summary>
        /// Although they are declared in this region, these two labels are used only by the nitro
        /// section of in-game tutorial 1, where NitroAlreadyTakenCondition chooses between them.
        /// </summary>
        private const string LabelTutorialNitroNotTaken = "LabelTutorialNitroNotTaken";

        // Analytics counter
        private int _tutorialFirstRaceCounter = 0;
        #endregion

        /// <summary>
        /// _pickedNitros grows by one on every user combo change while OnCheckComboChange is
        /// attached. _nitrosTokenCounter counts the nitro tokens the user has started hovering.
        /// Neither is reset when a tutorial starts, so the nitro conditions compare the two with
        /// each other rather than with fixed values.
        /// </summary>
        private int _pickedNitros = 0;
        private int _nitrosTokenCounter = 0;
        /// <summary>
        /// Makes each nitro tap analytics event fire at most once per run. A value of 0 allows the
        /// combo-1 event and 1 allows the combo-2 event. RunTutorialInGame1 resets it to 0.
        /// </summary>
        private int _nitroTokenSentAnalytics = 0;

        // FPS calculation for Analytics usage.
        private float _fpsCalculationFrameCount;
        /// <summary>
        /// Frame count and unscaled time at the last FPS restart. Because unscaled time keeps
        /// running while the tutorial sets the time scale to 0, the paused stretches stay inside
        /// the measured window.
        /// </summary>
        private float _fpsCalculationUnscaledTime;

        public TutorialScreenController()
        {
        }

        public override string SceneName
        {
            get
            {
                return "SCR_Tutorial";
            }
        }

        public override float AudioVolume
        {
            get
            {
                return 1.0f;
            }
        }

        public override ScreenManager.PersistenceHint Persistence
        {
            get
            {
                return ScreenManager.PersistenceHint.KeepAlways;
            }
        }

        /// <summary>
        /// Looks up the loaded instance through ScreenManager on every access. The static helpers
        /// below treat a null result as meaning there is no tutorial screen.
        /// </summary>
        public static TutorialScreenController ScreenController
        {
            get
            {
                return Singleton<ScreenManager>.Instance.GetScreen<TutorialScreenController>();
            }
        }

		/// <summary>
		/// Binds the typed view and attaches the manager events. Each handler is removed before it
		/// is added, and removing a handler that is not attached does nothing for a C# event, so a
		/// repeated load leaves exactly one subscription of each.
		/// </summary>
		public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();
			
            _tutorialScreenView = _screenView as TutorialScreenView;
            
            Singleton<TutorialManager>.Instance.OnTutorialStart -= OnTutorialStart;
            Singleton<TutorialManager>.Instance.OnTutorialStart += OnTutorialStart;

            Singleton<TutorialManager>.Instance.OnTutorialFinished -= OnTutorialFinished;
            Singleton<TutorialManager>.Instance.OnTutorialFinished += OnTutorialFinished;

            Singleton<ScreenManager>.Instance.OnScreenTransitionEnd -= OnScreenTransitionEnd;
            Singleton<ScreenManager>.Instance.OnScreenTransitionEnd += OnScreenTransitionEnd;

            _fixedTimeStep = Time.fixedDeltaTime;
        }

        /// <summary>
        /// Detaches only the three handlers attached in OnScreenLoaded. Race, combo and transition
        /// handlers that running timelines attached are not touched here.
        /// </summary>
        public override void OnScreenDestroy()
        {
            Singleton<TutorialManager>.Instance.OnTutorialStart -= OnTutorialStart;
            Singleton<TutorialManager>.Instance.OnTutorialFinished -= OnTutorialFinished;

            Singleton<ScreenManager>.Instance.OnScreenTransitionEnd -= OnScreenTransitionEnd;
        }

        /// <summary>
        /// Checks if the tutorial manager is running any of these tutorials.
        /// </summary>
        public static bool IsTutorialRunning()
        {
            // Returns true when any of the four timelines is running. The timelines are fields of
            // the loaded instance, so with no tutorial screen the method returns false without
            // asking the TutorialManager.
            if (ScreenController != null)
                return (Singleton<TutorialManager>.Instance.IsTutorialRunning(ScreenController._tutorialInGame1) ||
                    Singleton<TutorialManager>.Instance.IsTutorialRunning(ScreenController._tutorialInGame2) ||
                    Singleton<TutorialManager>.Instance.IsTutorialRunning(ScreenController._tutorialMenu1) ||
                    Singleton<TutorialManager>.Instance.IsTutorialRunning(ScreenController._tutorialMenu2));
            else
                return false;
        }

        /// <summary>
        /// Turns off every overlay the view exposes: the mask, the mission text and the in-game
        /// text, the pointer and the menu text. It does nothing when no tutorial screen is loaded.
        /// </summary>
        public static void HideAll()
        {
            if (ScreenController != null)
            {
                TutorialScreenView view = ScreenController.View as TutorialScreenView;
                view.DisableMask();
                view.DisableMissionTextInGame();
                view.DisablePointer();
                view.DisableText();
                view.DisableTextInGame();
            }
        }

        /// <summary>
        /// Loads or fetches every screen the tutorials touch, then shows the screens for the
        /// requested step, and finally pushes this tutorial screen. The in-game steps set up
        /// RaceManager's car and race before showing the circuit and the HUD. The menu branch tests
        /// UserManager.CurrentTutorial rather than the argument. A step that matches no branch only
        /// gets the tutorial screen pushed.
        /// </summary>
        public static void RunTutorial(Game.Documents.User.TutorialStep tutorialStep)
        {
            TutorialScreenController controller = Singleton<ScreenManager>.Instance.LoadAsyncOrGetScreen<TutorialScreenController>(false);
            MenuBackground3DScreenController menuBackground3dScreenController = Singleton<ScreenManager>.Instance.LoadAsyncOrGetScreen<MenuBackground3DScreenController>(false);
            MenuMainScreenController menuMainScreenController = Singleton<ScreenManager>.Instance.LoadAsyncOrGetScreen<MenuMainScreenController>(false);
            MenuHUDScreenController menuHUDScreenController = Singleton<ScreenManager>.Instance.LoadAsyncOrGetScreen<MenuHUDScreenController>(false);
            MenuCarGarageScreenController menuCarGarageScreenController = Singleton<ScreenManager>.Instance.LoadAsyncOrGetScreen<MenuCarGarageScreenController>(false);
            MenuCarUpgradeScreenController menuCarUpgradeScreenController = Singleton<ScreenManager>.Instance.LoadAsyncOrGetScreen<MenuCarUpgradeScreenController>(false);
            MenuSelectGameModeScreenController menuSelectGameModeScreenController = Singleton<ScreenManager>.Instance.LoadAsyncOrGetScreen<MenuSelectGameModeScreenController>(false);
            MenuRaceVersusScreenController menuRaceVersusScreenController = Singleton<ScreenManager>.Instance.LoadAsyncOrGetScreen<MenuRaceVersusScreenController>(false);
            GameEndResultScreenController gameEndResultScreenController = Singleton<ScreenManager>.Instance.LoadAsyncOrGetScreen<GameEndResultScreenController>(false);
            
            // In-game 1 does not use the player's car. It builds a temporary class whose single
            // upgrade holds the tutorial values from GlobalParameters, then creates an instance of
            // that class with System.Guid.Empty as its owner.
            if (tutorialStep == Game.Documents.User.TutorialStep.INGAME1) // In-Game Tutorial 1
            {
                // Load race 1 for tutorial.
                Race race = Singleton<DocumentManager>.Instance.GetRace(DocumentManager.GlobalParameters.Tutorial1Race01);

                CarGameValues carValues = new CarGameValues();
                carValues.BarWidth = DocumentManager.GlobalParameters.TutorialCarBarWidth;
                carValues.Acceleration = DocumentManager.GlobalParameters.TutorialCarAcceleration;
                carValues.NitroSpeed = DocumentManager.GlobalParameters.TutorialCarNitroSpeed;
                carValues.MaxSpeed = DocumentManager.GlobalParameters.TutorialCarMaxSpeed;
                carValues.Brake = DocumentManager.GlobalParameters.TutorialCarBrake;
                carValues.SpeedInCurve = DocumentManager.GlobalParameters.TutorialCarSpeedInCurve;
                carValues.SpeedInDrift = DocumentManager.GlobalParameters.TutorialCarSpeedInDrift;
                carValues.NitroAccum = DocumentManager.GlobalParameters.TutorialCarNitroAccum;
                carValues.NitroConver = DocumentManager.GlobalParameters.TutorialCarNitroConver;

                CarUpgrade carUpgrade = new CarUpgrade("base", carValues);

                CarClass carClass = new CarClass();
                carClass.ClassId = DocumentManager.GlobalParameters.TutorialCarClassId;
                carClass.DisplayName = "TutorialCar";
                carClass.Upgrades = new Dictionary<string, CarUpgrade>();

                // The single upgrade is keyed by its own ClassId, so the upgrade table of the
                // tutorial class has exactly one entry.
                carClass.Upgrades.Add(carUpgrade.ClassId, carUpgrade);


                CarInstance carInstance = new CarInstance(carClass, System.Guid.Empty);
                Singleton<RaceManager>.Instance.UserCarInstance = carInstance;

                // The race is wrapped as a TournamentRace with 0 as its second argument. In the
                // in-game 2 branch that same position carries the prize money.
                Singleton<RaceManager>.Instance.CurrentRace = new TournamentRace(race, 0);

                GameCircuitScreenController gameCircuitScreenController = Singleton<ScreenManager>.Instance.LoadAsyncOrGetScreen<GameCircuitScreenController>(true);
                GameHUDScreenController gameHUDScreenController = Singleton<ScreenManager>.Instance.LoadAsyncOrGetScreen<GameHUDScreenController>(true);
                // Both the circuit and the HUD are shown with ReplaceAll, the HUD after the
                // circuit. The tutorial screen is pushed afterwards, at the end of the method.
                Singleton<ScreenManager>.Instance.ShowScreen(gameCircuitScreenController, new ScreenManager.ShowParameters(5, 0.0f, 0.0f, true, ScreenManager.ShowMode.ReplaceAll));
                Singleton<ScreenManager>.Instance.ShowScreen(gameHUDScreenController, new ScreenManager.ShowParameters(10, 0.0f, 0.0f, true, ScreenManager.ShowMode.ReplaceAll));
            }
            else if (tutorialStep == Game.Documents.User.TutorialStep.INGAME2)
            {
                // Load race 2 for tutorial.
                Race race = Singleton<DocumentManager>.Instance.GetRace(DocumentManager.GlobalParameters.Tutorial2Race);
                // In-game 2 races the player's own selected car. Its values with the current
                // upgrades applied are also used to build the opponent.
                Singleton<RaceManager>.Instance.UserCarInstance = Singleton<UserManager>.Instance.UserSelectedCarInstance;

                CarGameValues userCarValues = Singleton<UserManager>.Instance.UserSelectedCarInstance.GetCarGameValuesWithCurrentUpgrades();
                TournamentRace tournamentRace = Singleton<UserManager>.Instance.GetCurrentTournamentRace();
                // The prize is the easy-difficulty multiplier times the reward of the current
                // tournament race, truncated by the int cast. For example, a multiplier of 0.5 and
                // a reward of 999 give 499.5, which is stored as 499.
                int prizeMoney = (int)(DocumentManager.GlobalParameters.RewardDifficultyEasy * tournamentRace.Reward);
                // CarClass.GetOpponent derives the rival from the player's upgraded car values, so
                // the opponent depends on the upgrades bought before this race.
                Singleton<RaceManager>.Instance.CurrentRace = new TournamentRace(race, prizeMoney,0,CarClass.GetOpponent(userCarValues));
                GameCircuitScreenController gameCircuitScreenController = Singleton<ScreenManager>.Instance.LoadAsyncOrGetScreen<GameCircuitScreenController>(true);
                GameHUDScreenController gameHUDScreenController = Singleton<ScreenManager>.Instance.LoadAsyncOrGetScreen<GameHUDScreenController>(true);
                Singleton<ScreenManager>.Instance.ShowScreen(gameCircuitScreenController, new ScreenManager.ShowParameters(5, 0.0f, 0.0f, true, ScreenManager.ShowMode.ReplaceAll));
                Singleton<ScreenManager>.Instance.ShowScreen(gameHUDScreenController, new ScreenManager.ShowParameters(10, 0.0f, 0.0f, true, ScreenManager.ShowMode.ReplaceAll));
            }
            else if (Singleton<UserManager>.Instance.CurrentTutorial == Game.Documents.User.TutorialStep.MENUS1 || Singleton<UserManager>.Instance.CurrentTutorial == Game.Documents.User.TutorialStep.MENUS2)
            {
                // The menu tutorials show the 3D background, the main menu and the HUD, each with
                // ReplaceAll. When the main menu transitions in, OnScreenTransitionEnd starts
                // RunTutorialMenus1 or RunTutorialMenus2.
                Singleton<ScreenManager>.Instance.ShowScreen(menuBackground3dScreenController, new ScreenManager.ShowParameters(0, 0.0f, 0.0f, true, ScreenManager.ShowMode.ReplaceAll));
                Singleton<ScreenManager>.Instance.ShowScreen(menuMainScreenController, new ScreenManager.ShowParameters(5, 0.0f, 0.0f, true, ScreenManager.ShowMode.ReplaceAll));
                Singleton<ScreenManager>.Instance.ShowScreen(menuHUDScreenController, new ScreenManager.ShowParameters(10, 0.0f, 0.0f, true, ScreenManager.ShowMode.ReplaceAll));
            }

            // Runs for every step, including one that matched no branch. Only this screen is shown
            // with ShowMode.Push.
            Singleton<ScreenManager>.Instance.ShowScreen(controller, new ScreenManager.ShowParameters(20, 0.0f, 0.0f, true, ScreenManager.ShowMode.Push));
        }

        /// <summary>
        /// Builds and starts the first menu timeline. It buys a car for the player, then guides
        /// masked presses through the race button, the regular race mode and the versus OK button,
        /// with analytics events in between. The screen views are read once here, so those menu
        /// screens must already be loaded when this runs.
        /// </summary>
        public void RunTutorialMenus1()
        {
            _tutorialMenu1 = new TutorialTimeline("Menus Tutorial #1");

            MenuMainScreenView menuMainScreenView = MenuMainScreenController.ScreenController.View as MenuMainScreenView;
            MenuCarGarageScreenView menuCarGarageScreenView = MenuCarGarageScreenController.ScreenController.View as MenuCarGarageScreenView;
            MenuSelectGameModeScreenView menuSelectGameModeScreenView = MenuSelectGameModeScreenController.ScreenController.View as MenuSelectGameModeScreenView;
            MenuRaceVersusScreenView menuRaceVersusScreenView = MenuRaceVersusScreenController.ScreenController.View as MenuRaceVersusScreenView;

            // When the player already owns cars, money and purchases are reset, and every
            // background car owned by the user's Guid gets an empty owner. The scripted purchase
            // below therefore starts from the same state each time.
            if (Singleton<UserManager>.Instance.UserBoughtCars.Count > 0)
            {
                Singleton<UserManager>.Instance.ResetMoneyToStartValue();
                Singleton<UserManager>.Instance.ResetBoughtCars();

                MenuBackground3DScreenView menuBackground3DScreenView = MenuBackground3DScreenController.ScreenController.View as MenuBackground3DScreenView;
                foreach (CarInstance car in menuBackground3DScreenView.CarInstances)
                {
                    if (car.OwnerGUID.Equals(Singleton<UserManager>.Instance.UserGuid))
                        car.OwnerGUID = System.Guid.Empty;
                }
            }

            _tutorialMenu1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                _tutorialScreenView.ClearFade();
                RestartFPSCalculation();
            }));

            // Buys the first car in the 3D background through the normal purchase path.
            // CarInstances must contain at least one entry.
            _tutorialMenu1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                MenuBackground3DScreenView menuBackground3DScreenView = MenuBackground3DScreenController.ScreenController.View as MenuBackground3DScreenView;
                CarInstance car = menuBackground3DScreenView.CarInstances[0];
                Singleton<UserManager>.Instance.TryToBuyCar(car);
            }));

            // Masks everything except the race button and waits for it to be pressed.
            // OnMaskControlInput shows the optional text together with the mask, and OnMaskDisable
            // removes the mask.
            _tutorialMenu1.AddTutorialStep(new TutorialStepWaitControlInput(menuMainScreenView.ButtonRace, OnMaskControlInput, GlobalConstants.Text_Tutorial_MenuText_01, OnMaskDisable));

            _tutorialMenu1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                // Sends the average FPS since the first step's restart, then starts a new window.
                // For example, 300 frames in 5 unscaled seconds produce the label >>>_FR60.00.
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("11", ">>>" + GetAnalyticsFPSStringAndRestart());
            }));

            // Scrolling stays off only while the regular race button is masked. The execute step
            // right after the wait turns it back on.
            _tutorialMenu1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                menuSelectGameModeScreenView.EnableScrollRect(false);
            }));

            _tutorialMenu1.AddTutorialStep(new TutorialStepWaitControlInput(menuSelectGameModeScreenView.ButtonRegularRace, OnMaskControlInput, GlobalConstants.Text_Tutorial_MenuText_04, OnMaskDisable));

            _tutorialMenu1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                menuSelectGameModeScreenView.EnableScrollRect(true);
            }));

            _tutorialMenu1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("12", "RaceButton");
            }));

            // A null text masks the OK button without showing any message.
            _tutorialMenu1.AddTutorialStep(new TutorialStepWaitControlInput(menuRaceVersusScreenView.ButtonOK, OnMaskControlInput, null, OnMaskDisable));

            _tutorialMenu1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("13", "Comparison");
            }));

            _tutorialMenu1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("14", "LoadScreenRace");
            }));


            Singleton<TutorialManager>.Instance.StartTutorial(_tutorialMenu1);
        }

        /// <summary>
        /// Builds the second menu timeline. Bought upgrades are refunded first. The player is then
        /// guided into a tournament, through the versus screen, into the upgrade screen for one
        /// purchase, and back to OK.
        /// </summary>
        public void RunTutorialMenus2()
        {
            _tutorialMenu2 = new TutorialTimeline("Menus Tutorial #2");

            MenuMainScreenView menuMainScreenView = MenuMainScreenController.ScreenController.View as MenuMainScreenView;
            MenuSelectGameModeScreenView menuSelectGameModeScreenView = MenuSelectGameModeScreenController.ScreenController.View as MenuSelectGameModeScreenView;
            MenuRaceVersusScreenView menuRaceVersusScreenView = MenuRaceVersusScreenController.ScreenController.View as MenuRaceVersusScreenView;
            MenuCarUpgradeScreenView menuCarUpgradeScreenView = MenuCarUpgradeScreenController.ScreenController.View as MenuCarUpgradeScreenView;
            

            // Let's restart everything! :)
            if (Singleton<UserManager>.Instance.UserSelectedCarInstance.GetTotalUpgradesLevel() > 0)
            {
                CarInstance carInstance = Singleton<UserManager>.Instance.UserSelectedCarInstance;

                foreach (KeyValuePair<string, int> kvp in carInstance.UpgradesLevels)
                {
                    if (kvp.Value > 0)
                    {
                        for (int i = kvp.Value; i > 0; i--)
                        {
                            Singleton<UserManager>.Instance.ModifyCoins(carInstance.CarClass.GetUpgradePriceAtLevel(kvp.Key, i));
                        }
                    }
                }

                carInstance.ResetAllUpgrades();

                // Cars in the 3D background that are owned by the user's Guid have their upgrades
                // reset as well.
                MenuBackground3DScreenView menuBackground3DScreenView = MenuBackground3DScreenController.ScreenController.View as MenuBackground3DScreenView;

                foreach (CarInstance car in menuBackground3DScreenView.CarInstances)
                {
                    if (car.OwnerGUID.Equals(Singleton<UserManager>.Instance.UserGuid))
                        car.ResetAllUpgrades();
                }
            }

            _tutorialMenu2.AddTutorialStep(new TutorialStepWaitControlInput(menuMainScreenView.ButtonRace, OnMaskControlInput, GlobalConstants.Text_Tutorial_MenuText_05, OnMaskDisable));// Ir a carrera...

            _tutorialMenu2.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("18", "Next2");
            }));
            
            _tutorialMenu2.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                menuSelectGameModeScreenView.EnableScrollRect(false);
            }));

            // Waits on the first tournament entry button, so ButtonsEnterTournament must have at
            // least one element. Scrolling is off only around this wait.
            _tutorialMenu2.AddTutorialStep(new TutorialStepWaitControlInput(menuSelectGameModeScreenView.ButtonsEnterTournament[0], OnMaskControlInput, GlobalConstants.Text_Tutorial_MenuText_06, OnMaskDisable)); // Clic sobre el logo

            _tutorialMenu2.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                menuSelectGameModeScreenView.EnableScrollRect(true);
            }));

            _tutorialMenu2.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("19", "Correr");
            }));

            // The versus OK button is highlighted by calling the mask callback directly, but the
            // following step waits on the mask's centre button. A tap on the centre, not on OK,
            // advances the timeline. The later execute step clears the mask and hides the centre
            // button again.
            _tutorialMenu2.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                OnMaskControlInput(menuRaceVersusScreenView.ButtonOK, null, null);
                _tutorialScreenView.EnableMaskCenterButton(true);
            }));

            _tutorialMenu2.AddTutorialStep(new TutorialStepWaitControlInput(_tutorialScreenView.ButtonMaskCenter));

            _tutorialMenu2.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("20", "Next3");
            }));

            _tutorialMenu2.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                OnMaskDisable(menuRaceVersusScreenView.ButtonOK, null, null);
                _tutorialScreenView.EnableMaskCenterButton(false);
            }));

            // This message appears in the tutorial's own control-input text area through
            // OnShowText and OnDisableText, not in the in-race text fields.
            _tutorialMenu2.AddTutorialStep(new TutorialStepShowMessage(GlobalConstants.Text_Tutorial_MenuText_07, _tutorialScreenView.TextControlInput, OnShowText, OnDisableText));// Resultados de carrera!

            _tutorialMenu2.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("21", "Next4");
            }));
           
            _tutorialMenu2.AddTutorialStep(new TutorialStepWaitControlInput(menuRaceVersusScreenView.ButtonUpgrade, OnMaskControlInput, GlobalConstants.Text_Tutorial_MenuText_08, OnMaskDisable));// Toca el botón de mejoras (Intenta comprar)...

            _tutorialMenu2.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("22", "Upgrade1");
            }));

            _tutorialMenu2.AddTutorialStep(new TutorialStepWaitControlInput(menuCarUpgradeScreenView.ButtonBuyUpgrade, OnMaskControlInput, null, OnMaskDisable));

            _tutorialMenu2.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("23", "Upgrade2");
            }));
            _tutorialMenu2.AddTutorialStep(new TutorialStepWaitControlInput(menuCarUpgradeScreenView.ButtonClose, OnMaskControlInput, GlobalConstants.Text_Tutorial_MenuText_09, OnMaskDisable));// ¡Y ahora intenta volver atrás al cobertizo!"

            _tutorialMenu2.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("24", "IrAtras");
            }));

            // The last masked press returns to the versus OK button. After the final analytics
            // step the timeline ends, and OnTutorialFinished closes the channel that holds this
            // screen.
            _tutorialMenu2.AddTutorialStep(new TutorialStepWaitControlInput(menuRaceVersusScreenView.ButtonOK, OnMaskControlInput, GlobalConstants.Text_Tutorial_MenuText_10, OnMaskDisable));// Pasos completados! A partir de ahora, toca las mejoras algunas veces/ Pasos completados! A partir de ahora, toca la mejora de llanta algunas veces y después comprueba si mejoran tus tiempos en carrera.

            _tutorialMenu2.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("25", "TheEnd");
            }));

            Singleton<TutorialManager>.Instance.StartTutorial(_tutorialMenu2);
        }

        /// <summary>
        /// Builds and starts the race tutorial in four stages: drive into a drift zone, drift a set
        /// distance, collect nitro tokens until the combo reaches the target, then reach uber nitro
        /// on the mixed pattern. It ends with a fixed camera shot and a fade. Fails are ignored
        /// from the first step until uber nitro is reached.
        /// </summary>
        public void RunTutorialInGame1()
        {
            _patterns = new Dictionary<string, PatternBehaviour>();
			
			// Attached here so the three tutorial patterns exist once the race begins;
			// ExecuteFinishInGameTutorial1 removes it. Removing before adding keeps a single
			// registration if this method runs twice.
			Singleton<RaceManager>.Instance.OnBeginRace -= OnBeginRaceTutorialInGame1;
            Singleton<RaceManager>.Instance.OnBeginRace += OnBeginRaceTutorialInGame1;

			// Drift and analytics state is reset on each run. The nitro counters and
			// _tutorialFirstRaceCounter keep their values.
			_tutorial1DriftTimer = 0;
            _tutorial1DriftDistance = 0f;
            _tutorial1DriftOldTrackPos = 0;
            _nitroTokenSentAnalytics = 0;


            _tutorialInGame1 = new TutorialTimeline("Tutorial In-game #1");
			
			_tutorialInGame1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
			{
                Singleton<RaceManager>.Instance.IgnoreFails = true;
                RestartFPSCalculation();
            }));
			
			// Switching pattern reads _patterns, so this step needs OnBeginRaceTutorialInGame1 to
			// have run already.
			_tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteSwitchPattern, PatternDrift));
			
            _tutorialInGame1.AddTutorialStep(new TutorialStepShowMessage(GlobalConstants.Text_Tutorial_InGame01Text_01, null, OnShowMissionTextInGame, null, true));

            // Time runs while the next step waits for the user to enter a drift zone. That handler
            // also attaches OnCheckUserDriftTime, which resumes and freezes the race around each
            // drift.
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteChangeTimeScale, 1.0f));

            _tutorialInGame1.AddTutorialStep(new TutorialStepCustomEvent(SubscribeCustomEventOnDriftEvent));

            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(delegate (object custom)
            {
                OnDisableMissionTextInGame(null, null);
            }));

            _tutorialInGame1.AddTutorialStep(new TutorialStepShowMessage(GlobalConstants.Text_Tutorial_InGame01Text_02, null, OnShowTextInGame, null, false));

            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteShowDriftPointer, true));
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("1", "FirstDrift" + GetAnalyticsFPSStringAndRestart());
            }));

            // Freezes the race with the pointer and in-game text shown. OnCheckUserDriftTime sets
            // the scale back to 1 as soon as a drift starts. The drift-zone wait that follows is
            // released by whichever user zone event arrives first.
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteChangeTimeScale, 0.0f));

            _tutorialInGame1.AddTutorialStep(new TutorialStepCustomEvent(SubscribeCustomEventOnDriftEvent));

            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteChangeTimeScale, 1.0f));
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("2", "FirstDrift_OK" + GetAnalyticsFPSStringAndRestart());
            }));
			
			_tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteShowDriftPointer, false));

            _tutorialInGame1.AddTutorialStep(new TutorialStepShowMessage(GlobalConstants.Text_Tutorial_InGame01Text_04, null, OnShowMissionTextInGame, OnDisableMissionTextInGame, true));

            _tutorialInGame1.AddTutorialStep(new TutorialStepWaitSeconds(3.0f));
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("3", "Derrape40m");
            }));

            // TutorialInGame01DriftMeters fills the placeholder of the mission text.
            // OnCheckUserDriftDistance later rewrites the same text with the distance left.
            _tutorialInGame1.AddTutorialStep(new TutorialStepShowMessage(string.Format(GlobalConstants.Text_Tutorial_InGame01Text_05, DocumentManager.GlobalParameters.TutorialInGame01DriftMeters), null, OnShowMissionTextInGame, OnDisableMissionTextInGame, true));

            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteShowDriftPointerOnDrift, true));


            // Start of the loop: wait for a drift that either exceeds the target or ends, then
            // DriftDistanceComparison sends the run to OK or to Fail. The target is passed as
            // customData and unboxed as a float, so it must be a float value or the cast throws
            // InvalidCastException.
            _tutorialInGame1.DefineLabel(LabelTutorial1DriftDistanceStart);
            _tutorialInGame1.AddTutorialStep(new TutorialStepCustomEvent(SubscribeCustomEventOnDriftDistance));
            _tutorialInGame1.AddTutorialStep(new TutorialStepGoToLabelConditional(DriftDistanceComparison, LabelTutorial1DriftDistanceOK, LabelTutorial1DriftDistanceFail, null, null, DocumentManager.GlobalParameters.TutorialInGame01DriftMeters));

            // If the user failed to do a drift, start again.
            _tutorialInGame1.DefineLabel(LabelTutorial1DriftDistanceFail);
            // On failure, the drift zone of the current pattern starts blinking and the run jumps
            // back to the loop start. The next drift start stops the blinking.
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("3.1", "Derrape40m_inputfail");
            }));
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteBlinkDriftZone, true));
            _tutorialInGame1.AddTutorialStep(new TutorialStepGoToLabel(LabelTutorial1DriftDistanceStart));

            // On success, both the blinking and the drift-triggered pointer are switched off
            // before the nitro pattern starts.
            _tutorialInGame1.DefineLabel(LabelTutorial1DriftDistanceOK);
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("4", "Derrape40m_OK" + GetAnalyticsFPSStringAndRestart());
            }));
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteBlinkDriftZone, false));
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteShowDriftPointerOnDrift, false));

            _tutorialInGame1.AddTutorialStep(new TutorialStepShowMessage(GlobalConstants.Text_Tutorial_InGame01Text_07, null, OnShowMissionTextInGame, OnDisableMissionTextInGame, false));

            _tutorialInGame1.AddTutorialStep(new TutorialStepWaitSeconds(0.5f));

            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteSwitchPattern, PatternNitros));

            // Nitro Part
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("5", "FillN2OBar");
            }));
            // From here on, every user combo change counts as a picked nitro, until the handler is
            // detached after the nitro OK label.
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                SubscribeCustomEventOnNitroTokenPress(true);
            }));

            // Nitro loop: wait until a token is half passed or finished, then compare picked
            // nitros with tokens seen. For example, after the first token the counter is 1. If the
            // player tapped it, picked is also 1, and 1 >= 1 skips the pause section below.
            _tutorialInGame1.DefineLabel(LabelTutorial1NitroStart);
            _tutorialInGame1.AddTutorialStep(new TutorialStepCustomEvent(SubscribeCustomEventOnNitroTokenTutorial1));
            _tutorialInGame1.AddTutorialStep(new TutorialStepGoToLabelConditional(NitroAlreadyTakenCondition, LabelTutorialNitroAlreadyTaken, LabelTutorialNitroNotTaken, null, null, DocumentManager.GlobalParameters.TutorialInGame01NitrosToTake));

            // Token not taken: the race freezes with the pointer and hint text shown.
            // WaitForNitroTaken checks once per frame until the picked count catches up with the
            // token count, and then time resumes.
            _tutorialInGame1.DefineLabel(LabelTutorialNitroNotTaken);
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteChangeTimeScale, 0.0f));
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteShowNitroPointer, true));
            _tutorialInGame1.AddTutorialStep(new TutorialStepShowMessage(GlobalConstants.Text_Tutorial_InGame01Text_09, null, OnShowTextInGame, OnDisableTextInGame, false));
            _tutorialInGame1.AddTutorialStep(new TutorialStepCustomEvent(WaitForNitroTaken));
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(delegate (object custom)
            {
                OnDisableTextInGame(null, null);
            }));
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteChangeTimeScale, 1.0f));
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteShowNitroPointer, false));

            _tutorialInGame1.DefineLabel(LabelTutorialNitroAlreadyTaken);

            // Each tap event is sent once. A combo of 1 with the guard at 0 sends event 6 and sets
            // the guard to 1; a combo of 2 with the guard at 1 sends event 7.
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                if (Singleton<RaceManager>.Instance.UserCombo == 1 && _nitroTokenSentAnalytics == 0)
                {
                    _nitroTokenSentAnalytics++;
                    Singleton<AnalyticsManager>.Instance.SendEventTutorial("6", "N2O_tap1");
                }
                else if (Singleton<RaceManager>.Instance.UserCombo == 2 && _nitroTokenSentAnalytics == 1)
                {
                    _nitroTokenSentAnalytics++;
                    Singleton<AnalyticsManager>.Instance.SendEventTutorial("7", "N2O_tap2");
                }
            }));
            // With TutorialInGame01NitrosToTake set to 2, a combo of 1 jumps back to the loop
            // start for another token, and a combo of 2 goes on to OK. EnoughNitrosTakenCondition
            // unboxes this value as a float, so it must be a float.
            _tutorialInGame1.AddTutorialStep(new TutorialStepGoToLabelConditional(EnoughNitrosTakenCondition, LabelTutorial1NitroOK, LabelTutorial1NitroStart, null, null, DocumentManager.GlobalParameters.TutorialInGame01NitrosToTake));

            _tutorialInGame1.DefineLabel(LabelTutorial1NitroOK);
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                SubscribeCustomEventOnNitroTokenPress(false);
            }));

            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("8", "N2O_OK" + GetAnalyticsFPSStringAndRestart());
            }));

            _tutorialInGame1.AddTutorialStep(new TutorialStepShowMessage(GlobalConstants.Text_Tutorial_InGame01Text_04, null, OnShowMissionTextInGame, OnDisableMissionTextInGame, true));

            _tutorialInGame1.AddTutorialStep(new TutorialStepWaitSeconds(3.0f));
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("9", "ReachNitroMode");
            }));

            _tutorialInGame1.AddTutorialStep(new TutorialStepShowMessage(GlobalConstants.Text_Tutorial_InGame01Text_11, null, OnShowMissionTextInGame, OnDisableMissionTextInGame, true));

            _tutorialInGame1.AddTutorialStep(new TutorialStepWaitSeconds(2.0f));

            // For the mixed pattern both pointer hooks are attached, so the pointer follows drift
            // zones and nitro tokens until the user reaches uber nitro.
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteShowDriftPointerOnDrift, true));
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteShowDriftPointerOnNitroToken, true));
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteSwitchPattern, PatternMixed));

            _tutorialInGame1.AddTutorialStep(new TutorialStepShowMessage(GlobalConstants.Text_Tutorial_InGame01Text_12, null, OnShowMissionTextInGame, OnDisableMissionTextInGame, true));

            _tutorialInGame1.AddTutorialStep(new TutorialStepCustomEvent(SubscribeCustomEventOnUberNitro));

            // Fails count again only after the uber nitro wait has been released.
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<RaceManager>.Instance.IgnoreFails = false;
            }));
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("10", "ReachNitroMode_OK" + GetAnalyticsFPSStringAndRestart());
            }));
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteShowDriftPointerOnDrift, false));
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteShowDriftPointerOnNitroToken, false));

            _tutorialInGame1.AddTutorialStep(new TutorialStepShowMessage(GlobalConstants.Text_Tutorial_InGame01Text_14, null, OnShowMissionTextInGame, OnDisableMissionTextInGame, true));
            _tutorialInGame1.AddTutorialStep(new TutorialStepWaitSeconds(3.0f));
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(delegate (object custom)
            {
                OnDisableMissionTextInGame(null, null);
            }));
            // The ending runs on a fixed timing: fix the camera, wait 1 s, start a 2 s fade, then
            // wait 2.1 s, which outlasts the fade, before the finishing step hides the overlays
            // and detaches the race hook.
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteFinishCameraTutorial1));
            _tutorialInGame1.AddTutorialStep(new TutorialStepWaitSeconds(1.0f));
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteFadeOutTutorial1, 2.0f));
            _tutorialInGame1.AddTutorialStep(new TutorialStepWaitSeconds(2.1f));
            _tutorialInGame1.AddTutorialStep(new TutorialStepExecute(ExecuteFinishInGameTutorial1));

            Singleton<TutorialManager>.Instance.StartTutorial(_tutorialInGame1);
        }

        /// <summary>
        /// Builds the first real race tutorial. The race is frozen at the first straight for an
        /// explanation. Retry and race are then repeated through the fuel retry button until the
        /// player wins, and every finished race is counted for analytics.
        /// </summary>
        public void RunTutorialInGame2()
        {
            _tutorialInGame2 = new TutorialTimeline("Tutorial In-game #2");

            GameEndResultScreenView gameEndResultScreenView = GameEndResultScreenController.ScreenController.View as GameEndResultScreenView;

            _tutorialInGame2.DefineLabel(LabelTutorial2Start);
            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<RaceManager>.Instance.IgnoreFails = true;
            }));

            // Fails are set to be ignored right here as well as in the first step, so they are
            // already ignored before StartTutorial executes any step.
            Singleton<RaceManager>.Instance.IgnoreFails = true;

            // Waits until the user's race state becomes Straight, then waits 0.1 s before freezing
            // time for the message.
            _tutorialInGame2.AddTutorialStep(new TutorialStepCustomEvent(SubscribeCustomEventOnRaceStart));
            _tutorialInGame2.AddTutorialStep(new TutorialStepWaitSeconds(0.1f));
            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(ExecuteChangeTimeScale, 0.0f));
            _tutorialInGame2.AddTutorialStep(new TutorialStepShowMessage(GlobalConstants.Text_Tutorial_InGame02Text_01, _tutorialScreenView.TextControlInput, OnShowText, OnDisableText, true));
            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("15", "StartRace");
            }));
            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(ExecuteChangeTimeScale, 1.0f));

            _tutorialInGame2.AddTutorialStep(new TutorialStepCustomEvent(SubscribeCustomEventOnEndResultsShow));

            // The first result decides between Won and Lost. After each retry the result decides
            // between Won and LostAgain, and LostAgain keeps jumping to itself until the player
            // wins.
            _tutorialInGame2.AddTutorialStep(new TutorialStepGoToLabelConditional(EndResultsWinComparison, LabelTutorial2Won, LabelTutorial2Lost));

            _tutorialInGame2.DefineLabel(LabelTutorial2Lost);
            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                // _tutorialFirstRaceCounter counts every finished race of this tutorial. For
                // example, lose, lose, win sends FirstRace_lose_1, then FirstRace_lose_2 with FPS,
                // then FirstRace_win_3 with FPS. It is not reset when the tutorial starts.
                _tutorialFirstRaceCounter++;
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("16.1", "FirstRace_lose_" + _tutorialFirstRaceCounter);
            }));

            // The retry goes only through the masked fuel retry button; the next step then waits
            // for the new race to reach a straight.
            _tutorialInGame2.AddTutorialStep(new TutorialStepWaitControlInput(gameEndResultScreenView.ButtonRetryFuel, OnMaskControlInput, GlobalConstants.Text_Tutorial_InGame02Text_03, OnMaskDisable));
            _tutorialInGame2.AddTutorialStep(new TutorialStepCustomEvent(SubscribeCustomEventOnRaceStart));


            _tutorialInGame2.AddTutorialStep(new TutorialStepWaitSeconds(1.0f));
            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(ExecuteChangeTimeScale, 0.0f));
            _tutorialInGame2.AddTutorialStep(new TutorialStepShowMessage(GlobalConstants.Text_Tutorial_InGame02Text_01, _tutorialScreenView.TextControlInput, OnShowText, OnDisableText, true));
            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(ExecuteChangeTimeScale, 1.0f));
            // On retries, the drift and nitro pointer hooks are attached for the race and detached
            // once the results screen has appeared.
            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(ExecuteShowDriftPointerOnDrift, true));
            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(ExecuteShowDriftPointerOnNitroToken, true));

            _tutorialInGame2.AddTutorialStep(new TutorialStepCustomEvent(SubscribeCustomEventOnEndResultsShow));
            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(ExecuteShowDriftPointerOnDrift, false));
            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(ExecuteShowDriftPointerOnNitroToken, false));

            _tutorialInGame2.AddTutorialStep(new TutorialStepGoToLabelConditional(EndResultsWinComparison, LabelTutorial2Won, LabelTutorial2LostAgain));

            _tutorialInGame2.DefineLabel(LabelTutorial2LostAgain);
            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                _tutorialFirstRaceCounter++;
                // These events take their FPS value from the race result, not from the local FPS
                // window.
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("16.1", "FirstRace_lose_" + _tutorialFirstRaceCounter + "_FR" + Singleton<RaceManager>.Instance.UserResult.FramesPerSecond.ToString("F2"));
            }));

            _tutorialInGame2.AddTutorialStep(new TutorialStepWaitControlInput(gameEndResultScreenView.ButtonRetryFuel, OnMaskControlInput, GlobalConstants.Text_Tutorial_InGame02Text_03, OnMaskDisable));
            _tutorialInGame2.AddTutorialStep(new TutorialStepCustomEvent(SubscribeCustomEventOnRaceStart));


            _tutorialInGame2.AddTutorialStep(new TutorialStepWaitSeconds(1.0f));
            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(ExecuteChangeTimeScale, 0.0f));
            _tutorialInGame2.AddTutorialStep(new TutorialStepShowMessage(GlobalConstants.Text_Tutorial_InGame02Text_01, _tutorialScreenView.TextControlInput, OnShowText, OnDisableText, true));
            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(ExecuteChangeTimeScale, 1.0f));
            
            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(ExecuteShowDriftPointerOnDrift, true));
            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(ExecuteShowDriftPointerOnNitroToken, true));
            _tutorialInGame2.AddTutorialStep(new TutorialStepCustomEvent(SubscribeCustomEventOnEndResultsShow));
            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(ExecuteShowDriftPointerOnDrift, false)); 
            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(ExecuteShowDriftPointerOnNitroToken, false));

            _tutorialInGame2.AddTutorialStep(new TutorialStepGoToLabelConditional(EndResultsWinComparison, LabelTutorial2Won, LabelTutorial2LostAgain));

            // Won: fails count again, a congratulation message is shown, and a masked OK on the
            // results screen plus a final analytics step end the timeline.
            _tutorialInGame2.DefineLabel(LabelTutorial2Won);
            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<RaceManager>.Instance.IgnoreFails = false;
            }));

            _tutorialInGame2.AddTutorialStep(new TutorialStepShowMessage(GlobalConstants.Text_Tutorial_InGame02Text_02, _tutorialScreenView.TextControlInput, OnShowText, OnDisableText, true));//Enhorabuena
            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                _tutorialFirstRaceCounter++;
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("16", "FirstRace_win_" + _tutorialFirstRaceCounter + "_FR" + Singleton<RaceManager>.Instance.UserResult.FramesPerSecond.ToString("F2"));
            }));

            _tutorialInGame2.AddTutorialStep(new TutorialStepWaitControlInput(gameEndResultScreenView.ButtonOK, OnMaskControlInput, null, OnMaskDisable));

            _tutorialInGame2.AddTutorialStep(new TutorialStepExecute(delegate (object customData)
            {
                Singleton<AnalyticsManager>.Instance.SendEventTutorial("17", "Next1");
            }));

            Singleton<TutorialManager>.Instance.StartTutorial(_tutorialInGame2);
        }

        /// <summary>
        /// Opens an FPS window at the current frame count and unscaled time.
        /// </summary>
        private void RestartFPSCalculation()
        {
            _fpsCalculationFrameCount = Time.frameCount;
            _fpsCalculationUnscaledTime = Time.unscaledTime;
        }

        /// <summary>
        /// Average frames per second over the window. For example, 300 frames in 5 unscaled seconds
        /// give 60. When no unscaled time has passed, the float division yields infinity or NaN
        /// instead of throwing.
        /// </summary>
        private float GetAverageFPSSinceRestart()
        {
            float deltaFrames = Time.frameCount - _fpsCalculationFrameCount;
            float deltaTime = Time.unscaledTime - _fpsCalculationUnscaledTime;
            
            return deltaFrames / deltaTime;
        }

        /// <summary>
        /// Returns _FR followed by the average with two decimals, for example _FR59.94, and opens a
        /// new window so that consecutive analytics events measure separate stretches.
        /// </summary>
        private string GetAnalyticsFPSStringAndRestart()
        {
            string fpsString = "_FR" + GetAverageFPSSinceRestart().ToString("F2");
            RestartFPSCalculation();

            return fpsString;
        }

        /// <summary>
        /// Starts tutorials when a screen arrives; transitions out are ignored. When the circuit
        /// transitions in, in-game 1 or in-game 2 starts if it is the user's current step and its
        /// timeline is not already running. When the main menu transitions in, menu tutorial 1 or 2
        /// starts under the same rule. The running check stops a second start when the same screen
        /// transitions in again during a tutorial.
        /// </summary>
        private void OnScreenTransitionEnd(ScreenController screenController, bool isTransitionIn)
        {
            if (isTransitionIn)
            {
                if (screenController == GameCircuitScreenController.ScreenController)
                {
                    if (Singleton<UserManager>.Instance.CurrentTutorial == Game.Documents.User.TutorialStep.INGAME1 && !Singleton<TutorialManager>.Instance.IsTutorialRunning(_tutorialInGame1))
                    {
                        RunTutorialInGame1();
                    }
                    else
                    {
                        if (Singleton<UserManager>.Instance.CurrentTutorial == Game.Documents.User.TutorialStep.INGAME2 && !Singleton<TutorialManager>.Instance.IsTutorialRunning(_tutorialInGame2))
                        {
                            RunTutorialInGame2();
                        }
                    }
                }
                else
                {
                    if (screenController == MenuMainScreenController.ScreenController)
                    {
                        if (Singleton<UserManager>.Instance.CurrentTutorial == Game.Documents.User.TutorialStep.MENUS1 && !Singleton<TutorialManager>.Instance.IsTutorialRunning(_tutorialMenu1))
                            RunTutorialMenus1();
                        else if (Singleton<UserManager>.Instance.CurrentTutorial == Game.Documents.User.TutorialStep.MENUS2 && !Singleton<TutorialManager>.Instance.IsTutorialRunning(_tutorialMenu2))
                            RunTutorialMenus2();
                    }
                }


            }
        }

        private void OnTutorialStart(TutorialTimeline timeline)
        {

        }

        /// <summary>
        /// Matches the finished timeline by reference and ignores any other timeline. In-game 1
        /// ends the race, advances the user's step and calls RunTutorial for the next step. In-game
        /// 2 ends the race and advances. Menu 1 only advances. Menu 2 advances and closes the
        /// channel that holds this screen.
        /// </summary>
        private void OnTutorialFinished(TutorialTimeline timeline)
        {
            if (timeline == _tutorialInGame1)
            {
                // CurrentTutorialFinished runs before RunTutorial reads CurrentTutorial, so
                // RunTutorial receives the step that follows in-game 1.
                Singleton<RaceManager>.Instance.EndRace();
                Singleton<UserManager>.Instance.CurrentTutorialFinished();
                RunTutorial(Singleton<UserManager>.Instance.CurrentTutorial);
            }
            else if (timeline == _tutorialMenu1)
            {
                Singleton<UserManager>.Instance.CurrentTutorialFinished();
            }
            else if (timeline == _tutorialInGame2)
            {
                Singleton<RaceManager>.Instance.EndRace();
                Singleton<UserManager>.Instance.CurrentTutorialFinished();
            }
            else if (timeline == _tutorialMenu2)
            {
                Singleton<UserManager>.Instance.CurrentTutorialFinished();

                Singleton<ScreenManager>.Instance.CloseScreen(Singleton<ScreenManager>.Instance.GetScreenChannel(this), null);
            }
        }

        private void OnShowText(string message, object customData)
        {
            _tutorialScreenView.ShowText(message);
        }

        /// <summary>
        /// The two in-game show callbacks unbox customData as a bool, so they must receive a boxed
        /// bool, as the message steps and the direct calls in this class pass.
        /// </summary>
        private void OnShowTextInGame(string message, object customData)
        {
            _tutorialScreenView.ShowTextInGame(message, (bool)customData);
        }

        private void OnShowMissionTextInGame(string message, object customData)
        {
            _tutorialScreenView.ShowMissionTextInGame(message, (bool)customData);
        }

        private void OnDisableText(ControlInput controlInput, object customData)
        {
            _tutorialScreenView.DisableText();
        }

        private void OnDisableTextInGame(ControlInput controlInput, object customData)
        {
            _tutorialScreenView.DisableTextInGame();
        }

        private void OnDisableMissionTextInGame(ControlInput controlInput, object customData)
        {
            _tutorialScreenView.DisableMissionTextInGame();
        }

        /// <summary>
        /// Masks every input except controlInput until it is clicked, and shows optionalText, which
        /// may be null to get a plain mask.
        /// </summary>
        private void OnMaskControlInput(ControlInput controlInput, string optionalText, object customData)
        {
            _tutorialScreenView.MaskControlInputUntilClicked(controlInput, optionalText);
        }

        private void OnMaskDisable(ControlInput controlInput, string optionalText, object customData)
        {
            _tutorialScreenView.DisableMask();
        }

        private void SubscribeCustomEventFirstBuy(bool subscribe, object customData)
        {
            MenuCarGarageScreenView menuCarGarageScreenView = MenuCarGarageScreenController.ScreenController.View as MenuCarGarageScreenView;
            MenuHUDScreenView menuHUDScreenView = MenuHUDScreenController.ScreenController.View as MenuHUDScreenView;

            if (subscribe)
            {
                _tutorialScreenView.PointControlInput(menuCarGarageScreenView.ButtonBuyCar);
                _tutorialScreenView.ShowPointer();
                menuCarGarageScreenView.ButtonClose.Enabled = false;
                menuHUDScreenView.ButtonFuel.Enabled = false;
                Singleton<UserManager>.Instance.OnBuyCarSuccess += OnCheckBuySuccess;
                
            }
            else
            {
                _tutorialScreenView.DisablePointer();
                menuCarGarageScreenView.ButtonClose.Enabled = true;
                menuHUDScreenView.ButtonFuel.Enabled = true;
                Singleton<UserManager>.Instance.OnBuyCarSuccess -= OnCheckBuySuccess;
            }
        }

        private void OnCheckBuySuccess(CarInstance car)
        {
            Singleton<TutorialManager>.Instance.NextStep(_tutorialMenu1);
        }

        /////////////// TUTORIALS METHODS ///////////////

        public void OnBeginRaceTutorialInGame1()
        {
            // Runs when the race begins. It creates one pattern per tutorial race for the user's
            // player index, hides each pattern, turns off its consume mode and registers it by
            // name. Dictionary.Add throws on a repeated key, so this may run only once for each
            // dictionary that RunTutorialInGame1 creates.
            Race race01 = Singleton<DocumentManager>.Instance.GetRace(DocumentManager.GlobalParameters.Tutorial1Race01);
            Race race02 = Singleton<DocumentManager>.Instance.GetRace(DocumentManager.GlobalParameters.Tutorial1Race02);
            Race race03 = Singleton<DocumentManager>.Instance.GetRace(DocumentManager.GlobalParameters.Tutorial1Race03);

            _patternDrift = Singleton<RaceManager>.Instance.CreatePattern(PatternDrift, Singleton<RaceManager>.Instance.UserPlayerIndex, race01.Pattern);
            _patternNitros = Singleton<RaceManager>.Instance.CreatePattern(PatternNitros, Singleton<RaceManager>.Instance.UserPlayerIndex, race02.Pattern);
            _patternMixed = Singleton<RaceManager>.Instance.CreatePattern(PatternMixed, Singleton<RaceManager>.Instance.UserPlayerIndex, race03.Pattern);

            _patternDrift.gameObject.SetActive(false);
            _patternNitros.gameObject.SetActive(false);
            _patternMixed.gameObject.SetActive(false);

            _patternDrift.ConsumeMode = false;
            _patternNitros.ConsumeMode = false;
            _patternMixed.ConsumeMode = false;
            
            _patterns.Add(PatternDrift, _patternDrift);
            _patterns.Add(PatternNitros, _patternNitros);
            _patterns.Add(PatternMixed, _patternMixed);
        }

        /// <summary>
        /// Acts on whichever pattern is the user's when the step runs. Starting and stopping use
        /// the same flag pair, true then false.
        /// </summary>
        private void ExecuteBlinkDriftZone(object customData)
        {
            if ((bool)customData)
                Singleton<RaceManager>.Instance.UserPattern.StartBlinking(6, true, false);
            else
                Singleton<RaceManager>.Instance.UserPattern.StopBlinking(true, false);
        }

        private void ExecuteBlinkNitroTokens(object customData)
        {
            if ((bool)customData)
                Singleton<RaceManager>.Instance.UserPattern.StartBlinking(6, false, true);
            else
                Singleton<RaceManager>.Instance.UserPattern.StopBlinking(false, true);
        }

        /// <summary>
        /// Sets the time scale and scales the physics step with it. For example, with a captured
        /// step of 0.02, scale 1 gives 0.02 and scale 0 gives 0. Sound effects play only at a scale
        /// of about 1, at full volume when the user's sound setting is on. Any other scale mutes
        /// them. customData must be a boxed float.
        /// </summary>
        private void ExecuteChangeTimeScale(object customData)
        {
            float newTimeScale = (float)customData;
            Time.timeScale = newTimeScale;

            Time.fixedDeltaTime = _fixedTimeStep * Time.timeScale;

            if (Mathf.Approximately(newTimeScale, 1))
                Singleton<AudioManager>.Instance.VolumeSoundFX = Singleton<UserManager>.Instance.UserSettingsSound ? 1.0f : 0.0f;
            else
                Singleton<AudioManager>.Instance.VolumeSoundFX = 0.0f;
        }

        private void ExecuteShowDriftPointer(object customData)
        {
            _tutorialScreenView.EnableInGameDriftPointer((bool)customData);
        }

        private void ExecuteShowNitroPointer(object customData)
        {
            _tutorialScreenView.EnableInGameDriftPointer((bool)customData, false);
        }

        /// <summary>
        /// With true, attaches the drift-zone hover handler that shows the pointer while a zone is
        /// being crossed. With false, detaches it and hides the pointer at once, so no pointer is
        /// left on screen.
        /// </summary>
        private void ExecuteShowDriftPointerOnDrift(object customData)
        {
            bool subscribe = (bool)customData;

            if (subscribe)
            {
                Singleton<RaceManager>.Instance.OnHoverDriftZone -= OnCheckUserShowPointerOnDrift;
                Singleton<RaceManager>.Instance.OnHoverDriftZone += OnCheckUserShowPointerOnDrift;
            }
            else
            {
                Singleton<RaceManager>.Instance.OnHoverDriftZone -= OnCheckUserShowPointerOnDrift;

                ExecuteShowDriftPointer(false);
            }
        }

        /// <summary>
        /// Nitro counterpart of the method above. Its handler shows the pointer through
        /// ExecuteShowNitroPointer while a token is hovered; detaching hides it through
        /// ExecuteShowDriftPointer(false).
        /// </summary>
        private void ExecuteShowDriftPointerOnNitroToken(object customData)
        {
            bool subscribe = (bool)customData;

            if (subscribe)
            {
                Singleton<RaceManager>.Instance.OnHoverNitroToken -= OnCheckUserShowPointerOnNitro;
                Singleton<RaceManager>.Instance.OnHoverNitroToken += OnCheckUserShowPointerOnNitro;
            }
            else
            {
                Singleton<RaceManager>.Instance.OnHoverNitroToken -= OnCheckUserShowPointerOnNitro;

                ExecuteShowDriftPointer(false);
            }
        }

        private void ExecutePauseOnDrift(object customData)
        {
            bool subscribe = (bool)customData;

            if (subscribe)
            {
                Singleton<RaceManager>.Instance.OnDrift -= OnPauseOnDrift;
                Singleton<RaceManager>.Instance.OnDrift += OnPauseOnDrift;
            }
            else
            {
                Singleton<RaceManager>.Instance.OnDrift -= OnPauseOnDrift;
            }
        }

        private void ExecutePauseOnNitroToken(object customData)
        {
            bool subscribe = (bool)customData;

            if (subscribe)
            {
                _nitroTokensSkipped = 0;
                Singleton<RaceManager>.Instance.OnHoverNitroToken -= OnCheckUserPauseOnNitroToken;
                Singleton<RaceManager>.Instance.OnHoverNitroToken += OnCheckUserPauseOnNitroToken;
            }
            else
            {
                Singleton<RaceManager>.Instance.OnHoverNitroToken -= OnCheckUserPauseOnNitroToken;

                ExecuteShowDriftPointer(false);
            }
        }

        /// <summary>
        /// Makes the named tutorial pattern the user's current pattern. An unknown name, or a
        /// switch made before the race begins, throws KeyNotFoundException from the dictionary
        /// lookup.
        /// </summary>
        private void ExecuteSwitchPattern(object customData)
        {
            Singleton<RaceManager>.Instance.UserPattern = _patterns[(string)customData];
        }

        /// <summary>
        /// Fixes the race camera on a point 20 units ahead, 4 units to the left and 7 units above
        /// the car, measured along the car's own axes, looking at the user's car.
        /// </summary>
        private void ExecuteFinishCameraTutorial1(object customData)
        {
            Transform userTransform = Singleton<RaceManager>.Instance.UserCarBehaviour.transform;

            Singleton<RaceManager>.Instance.RaceCamera.FixedLookAtCar(userTransform.position + userTransform.forward * 20.0f - userTransform.right * 4.0f + Vector3.up * 7.0f, Singleton<RaceManager>.Instance.UserCarBehaviour);
        }

        private void ExecuteFadeOutTutorial1(object customData)
        {
            _tutorialScreenView.StartFadeOut((float)customData);
        }

        /// <summary>
        /// Detaches the race-begin hook and hides the pointer and the mission text. After the
        /// timeline completes, OnTutorialFinished ends the race.
        /// </summary>
        private void ExecuteFinishInGameTutorial1(object customData)
        {
            Singleton<RaceManager>.Instance.OnBeginRace -= OnBeginRaceTutorialInGame1;

            ExecuteShowDriftPointer(false);
            OnDisableMissionTextInGame(null, null);
        }

        private void ExecuteFinishMenuTutorial1(object customData)
        {

        }

        /// <summary>
        /// Used for two wait steps in in-game 1. Removing before adding keeps a single registration
        /// when the step is entered again.
        /// </summary>
        private void SubscribeCustomEventOnDriftEvent(bool subscribe, object customData)
        {
            if (subscribe)
            {
                Singleton<RaceManager>.Instance.OnHoverDriftZone -= OnCheckUserDriftEvent;
                Singleton<RaceManager>.Instance.OnHoverDriftZone += OnCheckUserDriftEvent;
            }
            else
            {
                Singleton<RaceManager>.Instance.OnHoverDriftZone -= OnCheckUserDriftEvent;
            }
        }
        
        /// <summary>
        /// OnCheckUserDriftEvent attaches this when a zone starts and detaches it when a zone
        /// finishes, so pausing around drifts applies only while the user is inside a zone.
        /// </summary>
        private void SubscribeCustomEventOnDriftTime(bool subscribe, object customData)
        {
            if (subscribe)
            {
                Singleton<RaceManager>.Instance.OnDrift -= OnCheckUserDriftTime;
                Singleton<RaceManager>.Instance.OnDrift += OnCheckUserDriftTime;
            }
            else
            {
                Singleton<RaceManager>.Instance.OnDrift -= OnCheckUserDriftTime;
            }
        }

        /// <summary>
        /// Each call with true adds another registration, because the handler is not removed first;
        /// each call with false removes one.
        /// </summary>
        private void SubscribeCustomEventOnDriftDistance(bool subscribe, object customData)
        {
            if (subscribe)
            {
                Singleton<RaceManager>.Instance.OnDrift += OnCheckUserDriftDistance;
            }
            else
            {
                Singleton<RaceManager>.Instance.OnDrift -= OnCheckUserDriftDistance;
            }
        }

        private void SubscribeCustomEventOnNitroTokenTutorial1(bool subscribe, object customData)
        {
            if (subscribe)
            {
                Singleton<RaceManager>.Instance.OnHoverNitroToken -= OnCheckUserNitroTokenTutorial1;
                Singleton<RaceManager>.Instance.OnHoverNitroToken += OnCheckUserNitroTokenTutorial1;
            }
            else
            {
                Singleton<RaceManager>.Instance.OnHoverNitroToken -= OnCheckUserNitroTokenTutorial1;
            }
        }

        /// <summary>
        /// Controls the counting of picked nitros. An execute step attaches it and the step after
        /// the nitro OK label detaches it. The default null customData lets those steps pass only
        /// the flag.
        /// </summary>
        private void SubscribeCustomEventOnNitroTokenPress(bool subscribe, object customData = null)
        {
            if (subscribe)
            {
                Singleton<RaceManager>.Instance.OnComboChange += OnCheckComboChange;
            }
            else
            {
                Singleton<RaceManager>.Instance.OnComboChange -= OnCheckComboChange;
            }
        }

        /// <summary>
        /// Starts the polling coroutine on subscribe and stops nothing on unsubscribe. The
        /// coroutine ends on its own after it advances the timeline.
        /// </summary>
        private void WaitForNitroTaken(bool subscribe, object customData)
        {
            if (subscribe)
                StartCoroutine(WaitForNitroTakenCoroutine());
        }

        /// <summary>
        /// Checks once per frame until the picked nitros reach the token count, then advances
        /// in-game 1. yield return null resumes on the next frame even at time scale 0, so the
        /// check keeps running while the race is frozen.
        /// </summary>
        private IEnumerator WaitForNitroTakenCoroutine()
        {
            while (_pickedNitros < _nitrosTokenCounter)
                yield return null;

            Singleton<TutorialManager>.Instance.NextStep(_tutorialInGame1);
            yield return null;
        }

        private void SubscribeCustomEventOnUberNitro(bool subscribe, object customData)
        {
            if (subscribe)
            {
                Singleton<RaceManager>.Instance.OnUberNitroStateChange += OnCheckUberNitroStateChange;

            }
            else
            {
                Singleton<RaceManager>.Instance.OnUberNitroStateChange -= OnCheckUberNitroStateChange;
            }
        }

        private void SubscribeCustomEventOnRaceStart(bool subscribe, object customData)
        {
            if (subscribe)
            {
                Singleton<RaceManager>.Instance.OnStateChange += OnCheckRaceStateChangeTutorial2;
            }
            else
            {
                Singleton<RaceManager>.Instance.OnStateChange -= OnCheckRaceStateChangeTutorial2;
            }
        }

        private void SubscribeCustomEventOnEndResultsShow(bool subscribe, object customData)
        {
            if (subscribe)
            {
                Singleton<ScreenManager>.Instance.OnScreenTransitionEnd += OnCheckShowEndResults;
            }
            else
            {
                Singleton<ScreenManager>.Instance.OnScreenTransitionEnd -= OnCheckShowEndResults;
            }
        }

        /// <summary>
        /// Only user events count. Entering a zone attaches the drift-time handler and advances the
        /// timeline. Leaving a zone detaches that handler, hides the in-game text and advances.
        /// Continue events change nothing.
        /// </summary>
        private void OnCheckUserDriftEvent(int playerIndex, bool isUser, float t, int driftZoneIndex, int driftZoneTotal, bool isStart, bool isContinue, bool isFinish)
        {
            if (isUser)
            {
                if (isStart)
                {
                    SubscribeCustomEventOnDriftTime(true, null);
                    Singleton<TutorialManager>.Instance.NextStep(_tutorialInGame1);
                }
                else
                {
                    if (isContinue)
                    {
                        //nothing to do here
                    }
                    else
                    {
                        if (isFinish)
                        {
                            SubscribeCustomEventOnDriftTime(false, null);
                            OnDisableTextInGame(null, null);
                            Singleton<TutorialManager>.Instance.NextStep(_tutorialInGame1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While attached, pauses the race between drifts. A drift start hides the text and the
        /// pointer, resumes time and clears _tutorial1DriftTimer. A drift end calls the in-game
        /// text display with a null message, shows the pointer and freezes time. Continue frames
        /// add Time.deltaTime to the timer.
        /// </summary>
        private void OnCheckUserDriftTime(int playerIndex, bool isUser, bool isStart, bool isContinue, bool isFinish, float trackPos, float driftAngle, float driftCompletionPercentage, float newNitroValue, float newUberNitroValue)
        {
            if (isUser)
            {
                if (isStart)
                {
                    OnDisableTextInGame(null, null);

                    ExecuteShowDriftPointer(false);

                    ExecuteChangeTimeScale(1.0f);

                    _tutorial1DriftTimer = 0.0f;
                }
                else if (isContinue)
                {
                    _tutorial1DriftTimer += Time.deltaTime;
                }
                else if (isFinish)
                {
                    OnShowTextInGame(null, false);

                    ExecuteShowDriftPointer(true);

                    ExecuteChangeTimeScale(0.0f);
                }
            }
        }

        /// <summary>
        /// Shows the pointer while the user crosses a drift zone and hides it when the zone ends.
        /// Continue events are ignored.
        /// </summary>
        private void OnCheckUserShowPointerOnDrift(int playerIndex, bool isUser, float t, int driftZoneIndex, int driftZoneTotal, bool isStart, bool isContinue, bool isFinish)
        {
            if (isUser)
            {
                if (isStart)
                {
                    ExecuteShowDriftPointer(true);
                }
                else
                {
                    if (isFinish)
                    {
                        ExecuteShowDriftPointer(false);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the nitro pointer while the user passes a token and hides it when the token ends.
        /// </summary>
        private void OnCheckUserShowPointerOnNitro(int playerIndex, bool isUser, int tokenIndex, int tokenTotal, bool isStart, bool isContinue, bool isFinish, bool firstHalfPassed)
        {
            if (isUser)
            {
                if (isStart)
                {
                    ExecuteShowNitroPointer(true);
                }
                else
                {
                    if (isFinish)
                    {
                        ExecuteShowNitroPointer(false);
                    }
                }
            }
        }

        /// <summary>
        /// Measures a drift as the sum of track position changes between frames. For example, a
        /// start at 100 followed by continue frames at 101 and 103 gives 3, and with a target of 40
        /// the text shows RoundToInt(37) = 37. Passing the target advances at once. Ending the
        /// drift earlier also advances, and DriftDistanceComparison then chooses Fail.
        /// </summary>
        private void OnCheckUserDriftDistance(int playerIndex, bool isUser, bool isStart, bool isContinue, bool isFinish, float trackPos, float driftAngle, float driftCompletionPercentage, float newNitroValue, float newUberNitroValue)
        {
            if (isUser)
            {
                if (isStart)
                {
                    // A new drift stops the fail blinking and measures the distance again from the
                    // current position.
                    ExecuteBlinkDriftZone(false);

                    _tutorial1DriftDistance = 0f;
                    _tutorial1DriftOldTrackPos = trackPos;
                }
                else
                {
                    if (isContinue)
                    {
                        if (_tutorial1DriftOldTrackPos <= 0.0f)
                        {
                            _tutorial1DriftOldTrackPos = trackPos;
                        }

                        _tutorial1DriftDistance += trackPos - _tutorial1DriftOldTrackPos;
                        _tutorial1DriftOldTrackPos = trackPos;

                        if (_tutorial1DriftDistance > DocumentManager.GlobalParameters.TutorialInGame01DriftMeters)
                        {
                            Singleton<TutorialManager>.Instance.NextStep(_tutorialInGame1);
                        }
                        else
                        {
                            _tutorialScreenView.ShowMissionTextInGame(string.Format(GlobalConstants.Text_Tutorial_InGame01Text_05, Mathf.RoundToInt(DocumentManager.GlobalParameters.TutorialInGame01DriftMeters - _tutorial1DriftDistance)), false);
                        }
                    }
                    else
                    {
                        if (isFinish)
                        {
                            Singleton<TutorialManager>.Instance.NextStep(_tutorialInGame1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each token the user starts hovering raises _nitrosTokenCounter. Passing the first half
        /// of a token, or finishing it, hides the mission text and advances the nitro wait step.
        /// </summary>
        private void OnCheckUserNitroTokenTutorial1(int playerIndex, bool isUser, int tokenIndex, int tokenTotal, bool isStart, bool isContinue, bool isFinish, bool firstHalfPassed)
        {
            if (isUser)
            {
                if (isStart)
                {
                    _nitrosTokenCounter++;
                }
                else if (isContinue && firstHalfPassed)
                {
                    OnDisableMissionTextInGame(null, null);
                    Singleton<TutorialManager>.Instance.NextStep(_tutorialInGame1);
                }
                else if (isFinish)
                {
                    OnDisableMissionTextInGame(null, null);
                    Singleton<TutorialManager>.Instance.NextStep(_tutorialInGame1);
                }
            }
        }

        private void OnCheckUserPauseOnNitroToken(int playerIndex, bool isUser, int tokenIndex, int tokenTotal, bool isStart, bool isContinue, bool isFinish, bool firstHalfPassed)
        {
            if (isUser)
            {
                if (isStart && _nitroTokensSkipped > 2)
                {
                    ExecuteShowNitroPointer(true);
                }
                else if (isFinish)
                {
                    if (firstHalfPassed)
                    {
                        _nitroTokensSkipped = 0;
                    }

                    ExecuteShowNitroPointer(false);
                }
            }
        }

        private void OnPauseOnDrift(int playerIndex, bool isUser, bool isStart, bool isContinue, bool isFinish, float trackPos, float driftAngle, float driftCompletionPercentage, float newNitroValue, float newUberNitroValue)
        {
            if (isUser)
            {
                if (isStart)
                {
                    ExecuteChangeTimeScale(1.0f);
                }
                else
                {
                    if (isContinue)
                    {
                        //nothing to do here
                    }
                    else
                    {
                        if (isFinish)
                        {
                            ExecuteChangeTimeScale(0.0f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every change counts, whatever oldValue and newValue are, so _pickedNitros grows by one
        /// for each user combo change.
        /// </summary>
        private void OnCheckComboChange(int playerIndex, bool isUser, int oldValue, int newValue, float newNitroValue)
        {
            if (isUser)
            {
                _pickedNitros++;
            }
        }

        /// <summary>
        /// Advances in-game 1 when the user's uber nitro turns on; the turn-off event is ignored.
        /// </summary>
        private void OnCheckUberNitroStateChange(int playerIndex, bool isUser, bool isEnabled)
        {
            if (isUser && isEnabled)
            {
                Singleton<TutorialManager>.Instance.NextStep(_tutorialInGame1);
            }
        }

        /// <summary>
        /// Releases the in-game 2 wait when the user's race state changes to Straight; other states
        /// and other players are ignored.
        /// </summary>
        private void OnCheckRaceStateChangeTutorial2(int playerIndex, bool isUser, RaceManager.RaceState newState)
        {
            if (isUser && newState == RaceManager.RaceState.Straight)
            {
                Singleton<TutorialManager>.Instance.NextStep(_tutorialInGame2);
            }
        }

        /// <summary>
        /// Releases the in-game 2 wait once the end result screen has finished transitioning in.
        /// </summary>
        private void OnCheckShowEndResults(ScreenController screenController, bool isTransitionIn)
        {
            if (screenController == GameEndResultScreenController.ScreenController && isTransitionIn)
               {
                Singleton<TutorialManager>.Instance.NextStep(_tutorialInGame2);
            }
        }

        private bool DriftTimeComparison(object customData)
        {
            if (_tutorial1DriftTimer >  (float)customData)
                return true;

            return false;
        }

        /// <summary>
        /// The comparison is strictly greater, so a drift of exactly the target distance, for
        /// example 40 against 40, counts as a fail.
        /// </summary>
        private bool DriftDistanceComparison(object customData)
        {
            if (_tutorial1DriftDistance > (float)customData)
                return true;

            return false;
        }
        
        /// <summary>
        /// True when every token seen has a matching pick, for example 2 picks for 2 tokens.
        /// customData is ignored.
        /// </summary>
        private bool NitroAlreadyTakenCondition(object customData)
        {
            return (_pickedNitros >= _nitrosTokenCounter);
        }

        /// <summary>
        /// Compares the user's combo with the target passed as customData. On success it also hides
        /// the nitro hint text before the OK label.
        /// </summary>
        private bool EnoughNitrosTakenCondition(object customData)
        {
            if (Singleton<RaceManager>.Instance.UserCombo >= (float)customData)
            {
                OnDisableTextInGame(null, null);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the user's last race result. In the timeline it is evaluated only after an
        /// end-results wait step.
        /// </summary>
        private bool EndResultsWinComparison(object customData)
        {
            return Singleton<RaceManager>.Instance.UserResult.Won;
        }
    }
}
