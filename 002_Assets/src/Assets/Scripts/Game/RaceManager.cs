/*
 * Runs a circuit race for the user and an optional AI opponent, and can replay a finished run.
 * BeginRace builds a PlayerState per racer with its car, pattern lane, cursor and effects, and
 * Retry resets them in place. Each update the caller drives UpdateRace, which steps every player
 * through the race states and scores pattern touches. It also drives UpdateRaceFixed, which
 * applies speed, moves cars along the circuit spline, animates drift and chassis, and records or
 * plays back replay samples. Touches from the HUD panel and from the AI both land in
 * PlayerState.Touch and are consumed by the pattern logic, while results, nitro, combo and state
 * changes are published through C# events. Time scale drops to slow motion near the finish and on
 * entering uber mode, and returns to normal through a delayed call, the finish exit point, Retry
 * or EndRace.
 */
using System;
using System.Collections.Generic;
using TaldeNor.DesignPatterns;
using TaldeNor.Audio;
using TaldeNor.Utils;
using TaldeNor.Instancing;
using TaldeNor.UI;
using TaldeNor.Rendering.Components;
using UnityEngine;

using Documents = Game.Documents;
using Managers = Game.Managers;
using Math = TaldeNor.Utils.Math;
using Flare = TaldeNor.Rendering.Components.Flare;
using Game.Documents;
using Game.Behaviours;
using Game.UI;
using Game.AI;
using Game.Managers;

namespace Game {
    /// <summary>
    /// Singleton that owns the whole race. The user is always player 0, and when the race has an
    /// opponent car, player 1 is the AI, which is what every "other index" expression below relies
    /// on.
    /// </summary>
    public class RaceManager : Singleton<RaceManager> {
        //  NESTED ------------------------------------------------------------
        public enum RaceState {
            None,
            Intro,
            Straight,
            BrakingZone,
            Turn,
            Finished,
            Counting
        };


        /// <summary>
        /// Selects how converted nitro feeds the uber gauge and how a failed press drains nitro;
        /// BarType below always returns NitroIcon.
        /// </summary>
        public enum BarUIType { 
            Overlap,
            NitroIcon
        };

        /// <summary>
        /// Race simulates and records samples; Replay plays back the samples recorded by the
        /// previous Race run, using the same players and cars.
        /// </summary>
        public enum RaceMode {
            None,
            Race, 
            Replay
        };

        /// <summary>
        /// Mutable state for one racer, shared by the per-update and fixed-step methods. The user
        /// and the AI use the same record; only IsUser, AI and the source of Touch calls differ.
        /// </summary>
        private class PlayerState {
            /// <summary>
            /// A field rather than a property, so it can be passed by ref to
            /// PatternBehaviour.CheckDriftEvents. Its NitroTokenIndex and DriftZoneIndex are
            /// compared with and reset to -1 to mean "not hovering".
            /// </summary>
            public PatternBehaviour.DriftEventsResult DriftEventsResult;

            public PlayerState() {
                Result = new RaceResult();
                DriftEventsResult = new PatternBehaviour.DriftEventsResult();
                IsUser = false;
                RaceState = RaceState.None;
                UberMode = false;
                // -1 marks "not finished": the progress getters treat any TotalSeconds above zero
                // as a final time.
                Result.TotalSeconds = -1;
                ReplaySamples = new List<PlayerReplaySample>();
                InputForceFail = false;
            }

            //  PROPERTIES ----------------------------------------------------
            public bool IsUser {
                get;
                set;
            }

            public RaceState RaceState {
                get;
                set;
            }

            /// <summary>
            /// Null for the user; only opponents get a CarAI, whose OnTouch calls feed Touch.
            /// </summary>
            public CarAI AI {
                get;
                set;
            }
            
            /// <summary>
            /// Meters travelled along the circuit spline from its start; dividing by the circuit
            /// Length gives the normalized spline parameter used for evaluation.
            /// </summary>
            public float TrackPos {
                get;
                set;
            }

            public CarBehaviour Car {
                get;
                set;
            }

            public CarGameValues GameValues {
                get;
                set;
            }

            /// <summary>
            /// Lateral offset from the spline center, set in BeginRace as -3 + 6 * index, so -3 for
            /// player 0 and 3 for player 1.
            /// </summary>
            public float OffsetX {
                get;
                set;
            }

            /// <summary>
            /// Last accepted trackPosDirection from the spline. A new value replaces it only after
            /// it keeps differing until DriftSideTimer runs out, which keeps the slide side from
            /// flickering.
            /// </summary>
            public float DriftDirection {
                get;
                set;
            }

            /// <summary>
            /// Countdown in seconds for DriftDirection. It is re-armed to 0.2 while the direction
            /// matches, and set to -1 so that the next differing direction is taken at once.
            /// </summary>
            public float DriftSideTimer {
                get;
                set;
            }

            public float DriftForceTilt {
                get;
                set;
            }
            
            public float DriftForceRoll {
                get;
                set;
            }

            /// <summary>
            /// The pedals do not come from touches. UpdatePedalsInput sets them from the race state
            /// and speed, and UpdateRaceFixed turns them into acceleration or braking.
            /// </summary>
            public bool InputGasPedal {
                get;
                set;
            }
            
            public bool InputBrakePedal {
                get;
                set;
            }

            public bool InputGodMode {
                get;
                set;
            }

            public bool InputTouch {
                get;
                set;
            }

            /// <summary>
            /// Press edge: Touch sets it on a press and UpdatePatternEvents clears it at the end of
            /// every pattern update, so it stays true for at most one update.
            /// </summary>
            public bool InputTouchDown {
                get;
                set;
            }

            /// <summary>
            /// Stored on every Touch call. A token press made while it is set counts as a failed
            /// press, and the flag is then cleared.
            /// </summary>
            public bool InputForceFail {
                get;
                set;
            }

            /// <summary>
            /// Lets the brake lights switch on once. It is cleared when they light and re-armed at
            /// each state transition, so the lights switch on at most once per phase.
            /// </summary>
            public bool AllowBrakeLightChange {
                get;
                set;
            }

            /// <summary>
            /// Index into the circuit's Turns of the next turn to brake for. It wraps to 0 only on
            /// loop circuits.
            /// </summary>
            public int NextTurnIndex {
                get;
                set;
            }

            /// <summary>
            /// Turn being approached or driven. It is null on straights and set on entering
            /// BrakingZone.
            /// </summary>
            public TurnBehaviour CurrentTurn {
                get;
                set;
            }

            public PatternBehaviour Pattern {
                get;
                set;
            }

            public PatternCursorBehaviour PatternCursor {
                get;
                set;
            }

            public CarFXBehaviour CarFX {
                get;
                set;
            }

        	/// <summary>
        	/// Nitro gauge from 0 to 1, filled by token hits. While the car drifts on a lane,
        	/// NitroAmount is moved into UberNitroAmount.
        	/// </summary>
        	public float NitroAmount {
            	get; 
            	set;
        	}

        	/// <summary>
        	/// Reaching 1 turns UberMode on. While UberMode is on, UberNitroAmount drains every
        	/// pattern update, and uber ends when it reaches 0.
        	/// </summary>
        	public float UberNitroAmount {
            	get; 
            	set;
        	}

            public int CurrentCombo {
            	get; 
            	set;
        	}

        	public bool UberMode {
            	get; 
            	set;
        	}

        	public RaceResult Result {
            	get; 
            	set;
        	}

            /// <summary>
            /// One sample is appended per fixed race step. Every player appends inside the same
            /// loop, so sample k is the same instant for each player.
            /// </summary>
            public List<PlayerReplaySample> ReplaySamples {
                get;
                set;
            }

            //  METHODS -------------------------------------------------------
            public void Touch(bool down, bool forceFail) {
                if (down) {
                    if (!InputTouchDown) {
                        InputTouchDown = true;
                    }
                    InputTouch = true;
                }
                else {
                    InputTouch = false;
                    InputTouchDown = false;
                }
                InputForceFail = forceFail;
            }
        }

        /// <summary>
        /// Pose and visual flags of one car after one fixed race step; these are exactly the values
        /// UpdateRaceFixed re-applies in Replay mode.
        /// </summary>
        private class PlayerReplaySample {
            /// <summary>
            /// _timerReplay at recording time; playback compares it with its own advancing clock to
            /// pick the sample.
            /// </summary>
            public float Time {
                get;
                set;
            }

            public float TrackPos {
                get;
                set;
            }

            public Vector3 CarPos {
                get;
                set;
            }
            
            public Quaternion CarRot {
                get;
                set;
            }
            
            public Quaternion CarDrift {
                get;
                set;
            }

            public Quaternion OutOfControlRot {
                get;
                set;
            }

            /// <summary>
            /// Meters moved in that step, handed back to CarBehaviour.MoveTo on playback.
            /// </summary>
            public float IncMeters {
                get;
                set;
            }

            public float AngleWheelFrontLeft {
                get;
                set;
            }

            public float AngleWheelFrontRight {
                get;
                set;
            }
            
            public float AngleWheelRearLeft {
                get;
                set;
            }

            public float AngleWheelRearRight {
                get;
                set;
            }

            public float SpeedKmh {
                get;
                set;
            }

            public bool SkidVisualFX {
                get;
                set;
            }

            public bool BrakeLights {
                get;
                set;
            }

            public bool Finished {
                get;
                set;
            }
        }

        //  EVENTS ------------------------------------------------------------
        public delegate void BeginRaceEventHandler();

        /// <summary>
        /// Raised at the end of BeginRace and of Retry, after every player and the camera are
        /// placed.
        /// </summary>
        public event BeginRaceEventHandler OnBeginRace;
        
        //  ---

        public delegate void StateChangeEventHandler(int playerIndex, bool isUser, RaceState newState);

        /// <summary>
        /// Raised through NotifyRaceStateChange after each per-player state assignment, including
        /// the Intro set up at the start.
        /// </summary>
        public event StateChangeEventHandler OnStateChange;

        //  ---

        public delegate void UberNitroStateChangeEventHandler(int playerIndex, bool isUser, bool isEnabled);

        public event UberNitroStateChangeEventHandler OnUberNitroStateChange;

        //  ---

        public delegate void ComboChangeEventHandler(int playerIndex, bool isUser, int oldValue, int newValue, float newNitroValue);

        /// <summary>
        /// A successful hit passes the combo before and after the increment. A fail passes the
        /// previous and reset combo, or 0 and 0 in uber mode, along with the current NitroAmount.
        /// </summary>
        public event ComboChangeEventHandler OnComboChange;

        //  ---

        public delegate void DriftEventHandler(int playerIndex, bool isUser, bool isStart, bool isContinue, bool isFinish, float trackPos, float driftAngle, float driftCompletionPercentage, float newNitroValue, float newUberNitroValue);
        
        /// <summary>
        /// Exactly one of isStart, isContinue and isFinish is true. Start and continue come from
        /// presses on a drift lane; finish comes when the drift stops being pressed correctly or
        /// the cursor leaves the pattern.
        /// </summary>
        public event DriftEventHandler OnDrift;

        //  ---

        public delegate void SkidEventHandler(int playerIndex, bool isUser, bool isStart, bool isContinue, bool isFinish);

        /// <summary>
        /// Start, continue and finish follow |DriftAngle| crossing
        /// GlobalParameters.SkidAngleThreshold between the value before a step and the value after
        /// it.
        /// </summary>
        public event SkidEventHandler OnSkid;

        //  ---

        public delegate void HoverNitroTokenEventHandler(int playerIndex, bool isUser, int tokenIndex, int tokenTotal, bool isStart, bool isContinue, bool isFinish, bool firstHalfPassed);

        /// <summary>
        /// For hover start and continue events, firstHalfPassed tells whether the cursor has
        /// reached the token's middle. For finish events the same slot carries whether the token
        /// was pressed.
        /// </summary>
        public event HoverNitroTokenEventHandler OnHoverNitroToken;

        //  ---

        public delegate void HoverDriftZoneEventHandler(int playerIndex, bool isUser, float t, int driftZoneIndex, int driftZoneTotal, bool isStart, bool isContinue, bool isFinish);

        /// <summary>
        /// t is the zone progress from DriftEventsResult.DriftZoneT. It is forced to 1 when the
        /// zone is left by landing on a token or by missing the pattern.
        /// </summary>
        public event HoverDriftZoneEventHandler OnHoverDriftZone;

        //  ---

        public delegate void EnterFinishSlomoEventHandler();

        /// <summary>
        /// Raised once per run, when the user's car first passes the slow-motion entry point before
        /// the finish.
        /// </summary>
        public event EnterFinishSlomoEventHandler OnEnterFinishSlomo;

        //  ---

        public delegate void BeginFinishCameraTakesEventHandler();

        /// <summary>
        /// Raised once per run, when the finish camera is set, at the same moment all pattern
        /// cursors are hidden.
        /// </summary>
        public event BeginFinishCameraTakesEventHandler OnBeginFinishCameraTakes;

        //  CONSTS ------------------------------------------------------------
        private const float SlomoTimeScale = 0.1f;

        //  MEMBERS -----------------------------------------------------------
        //  Inspector ---
        [SerializeField]
        private Material _lensDirtMaterial;

        /// <summary>
        /// Layers hit by the downward cursor raycasts; only colliders on these layers count as
        /// being over the pattern.
        /// </summary>
        [SerializeField]
        private LayerMask _layerMaskPattern;

        /// <summary>
        /// Prefab path for the finish line; the two skid paths below are handed to each car's skid
        /// effect.
        /// </summary>
        [SerializeField]
        private string _prefabFinishLine;

        [SerializeField]
        private string _prefabSkidParticles;

        [SerializeField]
        private string _prefabSkidMark;
        
        //  ---
        private float _fixedTimeStep;

        /// <summary>
        /// None outside a race. Both update methods return at once while it is None.
        /// </summary>
        private RaceMode _raceMode;
        private bool _paused;

        /// <summary>
        /// Found by name in BeginRace. EndRace clears it, which also stops both update methods from
        /// running.
        /// </summary>
        private CircuitBehaviour _circuitBehaviour;

        private List<PlayerState> _players;

        private RaceCameraBehaviour _camera;

        /// <summary>
        /// Every Flare found under all cars, collected in BeginRace; Update reads the first four to
        /// drive the lens dirt shader.
        /// </summary>
        private List<Flare> _carFlares;

        private FinishLineBehaviour _finishLine;
        /// <summary>
        /// Seconds spent in the opponent intro. It advances only on the user's iteration, and the
        /// user is processed first, so both players leave Intro in the same update.
        /// </summary>
        private float _timerIntro;
        /// <summary>
        /// The user's race clock, advanced in Straight, BrakingZone, Turn and Finished.
        /// CheckFinishLine copies it into Result.TotalSeconds for whichever car crosses.
        /// </summary>
        private float _timerRace;
        /// <summary>
        /// Recording clock in Race mode and playback clock in Replay mode; in both modes it
        /// advances by the fixed-step seconds.
        /// </summary>
        private float _timerReplay;
        /// <summary>
        /// Set by the first finish. Later finishers see it true, so Won is true only for the first
        /// car across.
        /// </summary>
        private bool _raceFinished;
        /// <summary>
        /// Latches so the finish camera and the slow-motion entry each fire once per run; BeginRace
        /// and Retry clear them.
        /// </summary>
        private bool _cameraFinish;
        private bool _cameraSloMo;

        /// <summary>
        /// While true, UpdateRaceFixed stores one sample per player per step; a Race-mode BeginRace
        /// and Retry set it.
        /// </summary>
        private bool _recordingStarted;
        /// <summary>
        /// Index into the replay samples, moved past every sample whose time is already behind the
        /// playback clock.
        /// </summary>
        private int _playBackCurrentSample;
        private bool _playBackFinished;
        
        /// <summary>
        /// Counted in Update only while the user races and the race is not paused. Unscaled time is
        /// used, so slow motion does not distort the FramesPerSecond stored in the result.
        /// </summary>
        private int _totalRaceFrames;
        private float _totalRaceFramesTime;
        
        /// <summary>
        /// Car chosen by the user, fetched lazily from UserManager by UserCarInstance unless a
        /// value was assigned.
        /// </summary>
        private CarInstance _userCarInstance;

        /// <summary>
        /// When set, PlayerPressFailed still counts the fail and raises OnComboChange, but skips
        /// the speed, combo and nitro penalties.
        /// </summary>
        private bool _ignoreFails;

        //  PROPERTIES --------------------------------------------------------
        public TournamentRace CurrentRace {
            get;
            set;
        }
        
        public RaceMode Mode {
            get {
                return _raceMode;
            }
        }
        
        /// <summary>
        /// Always NitroIcon, so the NitroIcon branches of nitro conversion and fail handling are
        /// the ones taken.
        /// </summary>
        public BarUIType BarType {
            get {
                return BarUIType.NitroIcon;
            }
        }

        public bool GodRace {
            get;
            set;
        }

        /// <summary>
        /// The user is fixed at index 0, so the "other index" expressions resolve to 1 for the
        /// opponent.
        /// </summary>
        public int UserPlayerIndex {
            get {
                return 0;
            }
        }

        public int PlayerCount {
            get {
                if (_players != null) {
                    return _players.Count;
                }

                return 0;
            }
        }

        public RaceState UserRaceState {
            get {
                if (_players != null && UserPlayerIndex < _players.Count) {
                    return _players[UserPlayerIndex].RaceState;
                }
                return RaceState.None;
            }
        }

        /// <summary>
        /// Returns None unless the current race has an opponent car and a second player exists.
        /// </summary>
        public RaceState OpponentRaceState {
            get {
                if (CurrentRace != null && CurrentRace.OpponentCar != null && _players != null && _players.Count > 1) {
                    int playerIndex = (UserPlayerIndex == 0) ? 1 : 0;
                    return _players[playerIndex].RaceState;
                }

                return RaceState.None;
            }
        }

        public bool UserIsRacing {
            get {
                if (_players != null && UserPlayerIndex < _players.Count) {
                    return IsPlayerRacing(UserPlayerIndex);
                }
                return false;
            }
        }

        /// <summary>
        /// Once the user has finished, TotalSeconds has left its -1 start value and is returned;
        /// before that, the running race clock is returned.
        /// </summary>
        public float UserProgressSeconds {
            get {
                if (_players[UserPlayerIndex].Result.TotalSeconds > 0) {
                    return _players[UserPlayerIndex].Result.TotalSeconds;
                }
                return _timerRace;
            }
        }

        /// <summary>
        /// Share of the start-to-finish distance covered. Example: start at 100 m, finish at 1900 m
        /// and TrackPos at 1000 m give 100 * 900 / 1800 = 50. After finishing the value is pinned
        /// to 100.
        /// </summary>
        public float UserProgressPercentage {
            get {
                if (_players[UserPlayerIndex].Result.TotalSeconds > 0) {
                    return 100.0f;
                }
                return 100.0f * (_players[UserPlayerIndex].TrackPos-_circuitBehaviour.TrackStartPos) / (_circuitBehaviour.TrackFinishPos-_circuitBehaviour.TrackStartPos);
            }
        }

        /// <summary>
        /// Same formula as the user's, applied to player 1; it reads _players[1] directly, so a
        /// second player must exist.
        /// </summary>
        public float OpponentProgressPercentage {
            get {
                int otherPlayerIndex = (UserPlayerIndex == 0) ? 1 : 0;
                if (_players[otherPlayerIndex].Result.TotalSeconds > 0) {
                    return 100.0f;
                }
                return 100.0f * (_players[otherPlayerIndex].TrackPos-_circuitBehaviour.TrackStartPos) / (_circuitBehaviour.TrackFinishPos-_circuitBehaviour.TrackStartPos);
            }
        }

        public float UserSpeedKmh {
            get {
                return _players[UserPlayerIndex].Car.SpeedKmh;
            }
        }

        public float UserDriftAngle {
            get {
                return _players[UserPlayerIndex].Car.DriftAngle;
            }
        }

        /// <summary>
        /// Meters along the track by which the user leads the opponent; negative when behind, 0
        /// with a single player.
        /// </summary>
        public float UserDistanceToAI {
            get {
                if (_players.Count > 1) {
                    int otherPlayerIndex = (UserPlayerIndex == 0) ? 1 : 0;
                    return (_players[UserPlayerIndex].TrackPos - _players[otherPlayerIndex].TrackPos);
                }
                return 0;
            }
        }

        public CarBehaviour UserCarBehaviour {
            get {
                return _players[UserPlayerIndex].Car;
            }
        }

        public CarInstance UserCarInstance {
            get {
                if (_userCarInstance == null) {
                    _userCarInstance = Singleton<Managers.UserManager>.Instance.UserSelectedCarInstance;
                }
                return _userCarInstance;
            }
            set {
                _userCarInstance = value;
            }
        }

        /// <summary>
        /// The setter hides the current pattern's GameObject before swapping, so only the newly
        /// assigned pattern is active. The user must already have a pattern.
        /// </summary>
        public PatternBehaviour UserPattern {
            get {
                return _players[UserPlayerIndex].Pattern;
            }
            set {
                _players[UserPlayerIndex].Pattern.gameObject.SetActive(false);
                _players[UserPlayerIndex].Pattern = value;
                _players[UserPlayerIndex].Pattern.gameObject.SetActive(true);
            }
        }

        public int UserCombo {
            get {
                return _players[UserPlayerIndex].CurrentCombo;
            }
        }

        public float UserNitroAmount {
            get {
                return _players[UserPlayerIndex].NitroAmount;
            }
        }

        public float UserUberNitroAmount {
            get {
                return _players[UserPlayerIndex].UberNitroAmount;
            }
        }

        public bool UserInUberMode {
            get {
                return _players[UserPlayerIndex].UberMode;
            }
        }

        public RaceResult UserResult {
            get {
                return _players[UserPlayerIndex].Result;
            }
        }

        public RaceResult OpponentResult {
            get {
                if (CurrentRace != null && CurrentRace.OpponentCar != null && _players != null && _players.Count > 1) {
                    int otherPlayerIndex = (UserPlayerIndex == 0) ? 1 : 0;
                    return _players[otherPlayerIndex].Result;
                }
                return null;
            }
        }

        public RaceCameraBehaviour RaceCamera {
            get {
                return _camera;
            }
        }

        public bool IgnoreFails {
            get {
                return _ignoreFails;
            }
            set {
                _ignoreFails = value;
            }
        }

        //  METHODS -----------------------------------------------------------
        //  LogicLoop ---
        void Start() {
            // Captures the project's fixed step before any slow motion scales it. Every later
            // restore of Time.fixedDeltaTime uses this value.
            _fixedTimeStep = Time.fixedDeltaTime;
        }

        /// <summary>
        /// Counts frames for the result's frame rate, and each frame passes the first four car
        /// flares to the lens dirt material.
        /// </summary>
        void Update() {
            if (UserIsRacing && !_paused) {
                _totalRaceFrames++;
                _totalRaceFramesTime += Time.unscaledDeltaTime;
            }

            // Each flare's viewport position, as seen by the race camera, goes to _LensPosN and
            // its alpha to _LensAlphaN. This runs only after BeginRace has collected flares and a
            // material is assigned.
            if (_carFlares != null && _lensDirtMaterial != null) {
                _lensDirtMaterial.SetVector("_LensPos1", _camera.Camera.WorldToViewportPoint(_carFlares[0].transform.position));
                _lensDirtMaterial.SetFloat("_LensAlpha1", _carFlares[0].Alpha);

                _lensDirtMaterial.SetVector("_LensPos2", _camera.Camera.WorldToViewportPoint(_carFlares[1].transform.position));
                _lensDirtMaterial.SetFloat("_LensAlpha2", _carFlares[1].Alpha);

                _lensDirtMaterial.SetVector("_LensPos3", _camera.Camera.WorldToViewportPoint(_carFlares[2].transform.position));
                _lensDirtMaterial.SetFloat("_LensAlpha3", _carFlares[2].Alpha);

                _lensDirtMaterial.SetVector("_LensPos4", _camera.Camera.WorldToViewportPoint(_carFlares[3].transform.position));
                _lensDirtMaterial.SetFloat("_LensAlpha4", _carFlares[3].Alpha);
            }
        }

        //  Publics -----------------------------------------------------------
        public void BeginRace(RaceMode raceMode) {
            // Clears the finish latches and the pause. Race mode then builds every player from
            // scratch, and Replay mode rewinds the existing ones. Both paths finish by collecting
            // flares, pointing Flare and the HUD canvas at the circuit camera, and raising
            // OnBeginRace.
            _raceFinished = false;
            _cameraFinish = false;
            _cameraSloMo = false;
            _paused = false;

            _totalRaceFrames = 0;
            _totalRaceFramesTime = 0;

            AdsManager.Instance.ShowBanner("Banner-begin-race");

            // Unsubscribing first leaves exactly one subscription when BeginRace runs more than
            // once, so a touch is never delivered twice.
            GameHUDScreenController.ScreenController.OnTouchPanelEvent -= OnTouchPanelEvent;
            GameHUDScreenController.ScreenController.OnTouchPanelEvent += OnTouchPanelEvent;
            
            _raceMode = raceMode;
            // Lateral start spacing: player i sits -3 + 6 * i meters from the spline center.
            float playersOffsetX = -3;
            float playersOffsetDistance = 6;
            _timerIntro = 0;
            _timerRace = 0;
            _carFlares = new List<Flare>();

            if (raceMode == RaceMode.Race) {
                _timerReplay = 0;
                _recordingStarted = true;
                
                List<CircuitBehaviour> circuits = new List<CircuitBehaviour>();
                // The circuit is chosen by matching its Name with the race's Circuit field among
                // the circuits under the circuit screen. With no match, _circuitBehaviour keeps
                // whatever value it held before.
                Scene.SearchForAllComponentsInHierarchy(GameCircuitScreenController.ScreenController.gameObject, ref circuits);
                for (int i = 0; i < circuits.Count; ++i) {
                    if (circuits[i].Name == CurrentRace.Race.Circuit) {
                        _circuitBehaviour = circuits[i];
                        break;
                    }
                }
               
                _camera = _circuitBehaviour.CircuitCamera;

                _players = new List<PlayerState>();
                // Two players when the tournament race has an opponent car; otherwise a solo run.
                int racingPlayerCount = (CurrentRace.OpponentCar != null) ? 2 : 1;
                for (int i = 0; i < racingPlayerCount; ++i) {
                    _players.Add(new PlayerState());
                    _players[i].Result.Won = false;
                    _players[i].Result.RaceIncome = 0;
                    _players[i].Result.OpponentDistance = -1;
                    // Only non-user players get a CarAI. Its OnTouch reaches Touch through
                    // OnTouchAIEvent, the same way the HUD panel reaches it for the user.
                    _players[i].AI = (i == UserPlayerIndex) ? null : new CarAI(i, CurrentRace.OpponentCarAIParameters, CurrentRace.Race.Difficulty);
                    if (_players[i].AI != null) {
                        _players[i].AI.OnTouch += OnTouchAIEvent;
                    }
                    _players[i].IsUser = (i == UserPlayerIndex);
                    _players[i].RaceState = RaceState.Intro;
                    _players[i].NextTurnIndex = 0;
                    _players[i].CurrentTurn = null;
        
                    //  Variables de carrera para configurar
                    string carClassId = ((i == UserPlayerIndex) ? UserCarInstance.CarClassId : CurrentRace.OpponentCar.ClassId);
                    // The car is instantiated from "Cars/" plus its class id. The user's stats
                    // include current upgrades, while the opponent's use none.
                    _players[i].Car = Singleton<InstanceManager>.Instance.Instantiate(GameCircuitScreenController.ScreenController.gameObject, null, String.Format("Cars/"+carClassId), true).GetComponent<CarBehaviour>();
                    _players[i].GameValues = (i == UserPlayerIndex) ? UserCarInstance.GetCarGameValuesWithCurrentUpgrades() : CurrentRace.OpponentCar.GetCarGameValuesWithNoUpgrades();
                    _players[i].InputGodMode = false;
                    _players[i].InputGasPedal = false;
                    _players[i].InputBrakePedal = false;
                    _players[i].InputTouch = false;
                    _players[i].InputTouchDown = false;
                    _players[i].AllowBrakeLightChange = true;

                    _players[i].Car.EnableSkidVisualFX(GameCircuitScreenController.ScreenController, _prefabSkidParticles, _prefabSkidMark, Managers.DocumentManager.GlobalParameters.SkidAngleThreshold);

                    _players[i].PatternCursor = Singleton<InstanceManager>.Instance.Instantiate(GameCircuitScreenController.ScreenController.gameObject, null, GlobalConstants.PatternCursorPrefab, false).GetComponent<PatternCursorBehaviour>();
                    _players[i].PatternCursor.PlayerIndex = i;
                    _players[i].PatternCursor.gameObject.SetActive(true);
                    _players[i].PatternCursor.transform.parent = _players[i].Car.transform;
                    _players[i].PatternCursor.transform.localPosition = new Vector3(0, 0.168f, 0);
                    _players[i].PatternCursor.DriftParticlesEnabled = false;
                    // Cursor thickness grows with the BarWidth stat: the 0–100 stat is clamped to
                    // 0–1 and lerped between the global min and max, so BarWidth 50 gives their
                    // midpoint.
                    _players[i].PatternCursor.Thickness = Mathf.Lerp(Managers.DocumentManager.GlobalParameters.PatternCursorThicknessMin, Managers.DocumentManager.GlobalParameters.PatternCursorThicknessMax, Mathf.Clamp01(_players[i].GameValues.BarWidth / 100));

                    _players[i].CarFX = Singleton<InstanceManager>.Instance.Instantiate(GameCircuitScreenController.ScreenController.gameObject, null, GlobalConstants.ParticlesCarFXPrefab, false).GetComponent<CarFXBehaviour>();
                    _players[i].CarFX.PlayerIndex = i;
                    _players[i].CarFX.gameObject.SetActive(true);
                    _players[i].CarFX.transform.parent = _players[i].Car.DriftPivot.transform;
                    _players[i].CarFX.transform.localPosition = new Vector3(0, 0, 0);

                    _players[i].Car.BrakeLightsEnabled = false;
                    _players[i].Car.SkidVisualFXEnabled = false;
                    _players[i].Car.PatternLaneNitroParticlesEnabled = false;
                    _players[i].Car.PatternLaneUberNitroParticlesEnabled = false;

                    _players[i].OffsetX = playersOffsetX + i * playersOffsetDistance;
                    // Start position in meters is Length times the start percentage; for example,
                    // a 2000 m circuit with SplineStartPercentage 5 starts at 100 m.
                    _players[i].TrackPos = _circuitBehaviour.Length * (_circuitBehaviour.SplineStartPercentage / 100.0f);
                    
                    Vector3 carPos;
                    Quaternion carRot;
                    float trackPosDirection;
                    // Turns that distance into the normalized spline parameter and samples the
                    // position and rotation at the player's lateral offset, at the safe height
                    // above ground.
                    _circuitBehaviour.EvaluateSplineNormalized(_players[i].TrackPos / _circuitBehaviour.Length, 0.0f, _players[i].OffsetX, Managers.DocumentManager.GlobalParameters.SafeYFromGround, out carPos, out carRot, out trackPosDirection);
                    _players[i].Car.transform.position = carPos;
                    _players[i].Car.transform.rotation = carRot;
                    _players[i].Car.SpeedKmh = CurrentRace.Race.InitSpeed;
                    _players[i].Car.BoostDriftKmh = 0;
                    _players[i].Car.BoostUberNitroKmh = 0;
        
                    // Pattern creation reads this player's OffsetX, so it has to come after
                    // OffsetX is assigned above.
                    _players[i].Pattern = CreatePattern("Circuit Pattern player " + i, i, CurrentRace.Race.Pattern);

                    // The camera starts at a point 12 m further along the spline, rotated like the
                    // car. With an opponent it plays a pass-by shot, which UpdateRace replaces
                    // with the chase link when the intro ends; a solo run chases at once.
                    if (i == UserPlayerIndex) {
                        _camera.transform.position = _circuitBehaviour.EvaluateSplineNormalized((_players[i].TrackPos+12) / _circuitBehaviour.Length, 0, 1);
                        _camera.transform.rotation = _players[i].Car.transform.rotation;
                        if (CurrentRace.OpponentCar != null) {
                            _camera.StartCarPassBy(_players[i].Car, _players[i].Car.transform.forward, 2.0f);
                        }
                        else {
                            _camera.LinkToCarBehind(_players[i].Car, false);
                        }
                    }
                    
                    NotifyRaceStateChange(i);
                }

                Vector3 finishPos;
                Quaternion finishRot;
                float trackPosDir;

                // The finish line is placed at SplineFinishPercentage along the spline, with zero
                // lateral offset.
                _circuitBehaviour.EvaluateSplineNormalized(_circuitBehaviour.SplineFinishPercentage / 100.0f, 0.0f, 0.0f, Managers.DocumentManager.GlobalParameters.SafeYFromGround, out finishPos, out finishRot, out trackPosDir);
                _finishLine = Singleton<InstanceManager>.Instance.Instantiate(GameCircuitScreenController.ScreenController.gameObject, null, _prefabFinishLine, false).GetComponent<FinishLineBehaviour>();
                _finishLine.transform.position = finishPos;
                _finishLine.transform.rotation = finishRot;
            }
            else if (raceMode == RaceMode.Replay) {
                // Replay reuses the players, cars and circuit of the previous Race run. State None
                // keeps UpdateRace idle until playback marks a player Finished.
                _timerReplay = 0;
                _playBackCurrentSample = 0;
                _playBackFinished = false;
                for (int i = 0; i < _players.Count; ++i) {
                    _players[i].RaceState = RaceState.None;
                    _players[i].Car.BrakeLightsEnabled = false;
                    _players[i].Car.SkidVisualFXEnabled = false;
                    _players[i].TrackPos = _circuitBehaviour.Length * (_circuitBehaviour.SplineStartPercentage / 100.0f);

                    if (i == UserPlayerIndex) {
                        // The replay camera starts at the user car's Camera01 transform.
                        _camera.transform.position = _players[i].Car.Camera01.position;
                        _camera.transform.rotation = _players[i].Car.Camera01.rotation;
                    }
                }
            }

            // _carFlares was recreated empty above, so the flares are collected afresh on every
            // BeginRace.
            for (int i = 0; i < _players.Count; ++i) {
                _carFlares.AddRange(_players[i].Car.GetComponentsInChildren<Flare>());
            }

            // Flares and the HUD canvas are pointed at the circuit's camera so they are drawn
            // against the race view.
            Flare.MainCamera = _circuitBehaviour.CircuitCamera.Camera;
            TaldeNor.DesignPatterns.Singleton<ScreenManager>.Instance.GetScreen<GameHUDScreenController>().View.GetComponent<Canvas>().worldCamera = _circuitBehaviour.CircuitCamera.Camera;

            if (OnBeginRace != null) {
                OnBeginRace();
            }
        }

        /// <summary>
        /// Stops tweens and the loop sounds, restores normal time and the captured fixed step, and
        /// clears the mode and circuit. That makes both update methods return early until the next
        /// BeginRace.
        /// </summary>
        public void EndRace() {
            Singleton<TweenManager>.Instance.StopAll();
            _paused = false;
            _raceMode = RaceMode.None;
            _circuitBehaviour = null;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = _fixedTimeStep;
            GameHUDScreenController.ScreenController.OnTouchPanelEvent -= OnTouchPanelEvent;
            AudioManager.Instance.StopAudio(Game.Sounds.AudioDriftLoop);
            AudioManager.Instance.StopAudio(Game.Sounds.AudioLoopMotor);
            AudioManager.Instance.StopAudio(Game.Sounds.AudioUberNitroLoop);
            AudioManager.Instance.StopAudio(Game.Sounds.AudioSkidLoop);

            // Shows an interstitial ad and hides the banner that BeginRace showed.
            AdsManager.Instance.ShowInterstitial("Unity-end-race");
            AdsManager.Instance.HideBanner();
        }

        /// <summary>
        /// Restarts the same race without instantiating anything. Each player's pattern, car and
        /// cursor are reset in place and put back at the start as in BeginRace, then OnBeginRace
        /// fires again; the race mode is left as it is.
        /// </summary>
        public void Retry() {
            Singleton<TweenManager>.Instance.StopAll();

            AudioManager.Instance.StopAudio(Game.Sounds.AudioDriftLoop);
            AudioManager.Instance.StopAudio(Game.Sounds.AudioLoopMotor);
            AudioManager.Instance.StopAudio(Game.Sounds.AudioUberNitroLoop);
            AudioManager.Instance.StopAudio(Game.Sounds.AudioSkidLoop);

            Time.timeScale = 1f;
            Time.fixedDeltaTime = _fixedTimeStep;
            _raceFinished = false;
            _cameraFinish = false;
            _cameraSloMo = false;
            _paused = false;
            _timerIntro = 0;
            _timerRace = 0;
            _timerReplay = 0;
            _recordingStarted = true;
            if (_players != null) {
                for (int i = 0; i < _players.Count; i++) {
                    _players[i].Pattern.Restore();
                    _players[i].RaceState = RaceState.Intro;
                    _players[i].DriftDirection = 0;
                    // -1 lets the first drift direction seen in the new run be accepted
                    // immediately.
                    _players[i].DriftSideTimer = -1;
                    _players[i].DriftForceTilt = 0;
                    _players[i].DriftForceRoll = 0;
                    _players[i].InputGasPedal = false;
                    _players[i].InputBrakePedal = false;
                    _players[i].InputGodMode = false;
                    _players[i].InputTouch = false;
                    _players[i].InputTouchDown = false;
                    _players[i].DriftEventsResult = new PatternBehaviour.DriftEventsResult();
                    // The samples are cleared here, so a replay after this retry only holds the
                    // new run.
                    _players[i].ReplaySamples.Clear();
                    _players[i].NextTurnIndex = 0;
                    _players[i].CurrentTurn = null;
                    _players[i].NitroAmount = 0;
                    _players[i].UberNitroAmount = 0;
                    _players[i].CurrentCombo = 0;
                    _players[i].UberMode = false;

                    // Result is replaced rather than cleared, so any reference held to the
                    // previous result keeps its values.
                    _players[i].Result = new RaceResult();
                    _players[i].Result.Won = false;
                    _players[i].Result.RaceIncome = 0;
                    _players[i].Result.OpponentDistance = -1;
        
        
                    _players[i].Car.Reset();
                    _players[i].InputGodMode = false;
                    _players[i].InputGasPedal = false;
                    _players[i].InputBrakePedal = false;
                    _players[i].InputTouch = false;
                    _players[i].InputTouchDown = false;
                    _players[i].PatternCursor.Reset();

                    _players[i].TrackPos = _circuitBehaviour.Length * (_circuitBehaviour.SplineStartPercentage / 100.0f);
                    
                    Vector3 carPos;
                    Quaternion carRot;
                    float trackPosDirection;
                    _circuitBehaviour.EvaluateSplineNormalized(_players[i].TrackPos / _circuitBehaviour.Length, 0.0f, _players[i].OffsetX, Managers.DocumentManager.GlobalParameters.SafeYFromGround, out carPos, out carRot, out trackPosDirection);
                    _players[i].Car.transform.position = carPos;
                    _players[i].Car.transform.rotation = carRot;
                    _players[i].Car.SpeedKmh = CurrentRace.Race.InitSpeed;
                    _players[i].Car.BoostDriftKmh = 0;
                    _players[i].Car.BoostUberNitroKmh = 0;

                    if (i == UserPlayerIndex) {
                        _camera.transform.position = _circuitBehaviour.EvaluateSplineNormalized((_players[i].TrackPos+12) / _circuitBehaviour.Length, 0, 1);
                        _camera.transform.rotation = _players[i].Car.transform.rotation;
                        if (CurrentRace.OpponentCar != null) {
                            _camera.StartCarPassBy(_players[i].Car, _players[i].Car.transform.forward, 2.0f);
                        }
                        else {
                            _camera.LinkToCarBehind(_players[i].Car, false);
                        }
                    }

                    NotifyRaceStateChange(i);
                }
            }

            if (OnBeginRace != null) {
                OnBeginRace();
            }
        }

        /// <summary>
        /// While paused, both update methods return at once and Update stops counting frames; the
        /// time scale is not touched.
        /// </summary>
        public void PauseRace(bool pause) {
            _paused = pause;
        }

        /// <summary>
        /// Per-update state machine for every player, driven by the caller's elapsed seconds. Each
        /// moving state sets the pedals, runs UpdateRaceCommon (finish check, finish camera, slow
        /// motion and pattern scoring) and then tests its exit condition.
        /// </summary>
        public void UpdateRace(float incSeconds) {
            if (_paused) {
                return;
            }

            if (_players == null || UserPlayerIndex >= _players.Count || _circuitBehaviour == null || _raceMode == RaceMode.None) {
                return;
            }

            for (int playerIndex = 0; playerIndex < _players.Count; playerIndex++) {
                //  Common
                float prevDriftAngle = _players[playerIndex].Car.DriftAngle;

                //  0) Intro
                if (_players[playerIndex].RaceState == RaceState.Intro) {
                    // With an opponent the intro lasts CameraIntroDuration, so the pass-by shot
                    // can play; a solo run moves to Straight on its first update.
                    if (CurrentRace.OpponentCar != null) {
                        if (playerIndex == UserPlayerIndex) {
                            _timerIntro += incSeconds;
                        }

                        if (_timerIntro > Managers.DocumentManager.GlobalParameters.CameraIntroDuration) {
                            if (playerIndex == UserPlayerIndex && _players.Count > 1) {
                                _camera.LinkToCarBehind(_players[playerIndex].Car, false);
                            }
                            _players[playerIndex].RaceState = RaceState.Straight;
                            NotifyRaceStateChange(playerIndex);
                        }
                    }
                    else {
                        _players[playerIndex].RaceState = RaceState.Straight;
                        NotifyRaceStateChange(playerIndex);
                    }
                }
                //  1) Straight
                else if (_players[playerIndex].RaceState == RaceState.Straight) {
                    if (playerIndex == UserPlayerIndex) {
                        _timerRace += incSeconds;
                    }
                
                    UpdatePedalsInput(playerIndex);
                    UpdateRaceCommon(playerIndex, incSeconds);

                    // Checked only while a next turn exists. On a non-loop circuit past its last
                    // turn the player stays in Straight until the finish.
                    if (_circuitBehaviour.Turns != null && _players[playerIndex].NextTurnIndex < _circuitBehaviour.Turns.Length) {
                        float trackPos = _players[playerIndex].TrackPos;
                        // Braking distance estimate at the current speed. Example: SpeedKmhNoBoost
                        // 180, a target of 100 (the turn's reference speed times the SpeedInCurve
                        // percentage) and 40 km/h per second give 80 / 40 = 2 s, then 180 / 3.6 *
                        // 2 = 100 m. When the car is already slower than the target, the result is
                        // negative and becomes 0.
                        float brakeKmhPerSec = Mathf.Lerp(Managers.DocumentManager.GlobalParameters.BrakeKmhPerSecMin, Managers.DocumentManager.GlobalParameters.BrakeKmhPerSecMax, Mathf.Clamp01(_players[playerIndex].GameValues.Brake / 100));
                        float maxTurnSpeedPercentage = Mathf.Lerp(Managers.DocumentManager.GlobalParameters.MaxTurnSpeedPercentageMin, Managers.DocumentManager.GlobalParameters.MaxTurnSpeedPercentageMax, Mathf.Clamp01(_players[playerIndex].GameValues.SpeedInCurve / 100));
                        float targetSpeed = _circuitBehaviour.Turns[_players[playerIndex].NextTurnIndex].ReferenceSpeedKmh * (maxTurnSpeedPercentage/100.0f);
                        float speedToLoseKmh = _players[playerIndex].Car.SpeedKmhNoBoost - targetSpeed;
                        float secondsToBrake = speedToLoseKmh / brakeKmhPerSec;
                        float meterToBrake = _players[playerIndex].Car.SpeedKmhNoBoost / 3.6f * secondsToBrake;
                        if (meterToBrake < 0) {
                            meterToBrake = 0;
                        }

                        // BrakingZone begins once the circuit reports the car within that distance
                        // of the next turn's start.
                        bool isInBrakingZone = _circuitBehaviour.IsCarAtTurnBeginDistance(trackPos, meterToBrake, _players[playerIndex].NextTurnIndex);

                        if (isInBrakingZone) {
                            _players[playerIndex].CurrentTurn = _circuitBehaviour.Turns[_players[playerIndex].NextTurnIndex];
                            _players[playerIndex].RaceState = RaceState.BrakingZone;
                            _players[playerIndex].AllowBrakeLightChange = true;
                            NotifyRaceStateChange(playerIndex);
                        }
                    }
                }
                //  2) BrakingZone
                else if (_players[playerIndex].RaceState == RaceState.BrakingZone) {
                    if (playerIndex == UserPlayerIndex) {
                        _timerRace += incSeconds;
                    }
                
                    UpdatePedalsInput(playerIndex);
                    UpdateRaceCommon(playerIndex, incSeconds);
                
                    // The turn begins when the car's front point enters the turn's Begin box. Any
                    // fishtail from the previous exit is interrupted, and DriftSideTimer = -1 lets
                    // the drift side flip at once.
                    if (Math.PointInsideBox(_players[playerIndex].Car.PointFront.transform.position, _players[playerIndex].CurrentTurn.Begin)) {
                        _players[playerIndex].Car.InterruptDriftFishTail();
                        _players[playerIndex].CurrentTurn = _circuitBehaviour.Turns[_players[playerIndex].NextTurnIndex];
                        _players[playerIndex].RaceState = RaceState.Turn;
                        _players[playerIndex].DriftSideTimer = -1;
                        _players[playerIndex].AllowBrakeLightChange = true;
                        NotifyRaceStateChange(playerIndex);
                    }
                }
                //  3) Turn
                else if (_players[playerIndex].RaceState == RaceState.Turn) {
                    if (playerIndex == UserPlayerIndex) {
                        _timerRace += incSeconds;
                    }
                    
                    UpdatePedalsInput(playerIndex);
                    UpdateRaceCommon(playerIndex, incSeconds);
        
                    // Leaving the End box starts a fishtail from the current drift angle and
                    // advances NextTurnIndex, wrapping to 0 on loop circuits. It also zeroes the
                    // drift angle and closes any skid that was above the threshold.
                    if (Math.PointInsideBox(_players[playerIndex].Car.PointFront.transform.position, _players[playerIndex].CurrentTurn.End)) {
                        _players[playerIndex].Car.StartDriftFishTail(1.0f, _players[playerIndex].Car.DriftAngle, _players[playerIndex].Car.DriftAngle, _players[playerIndex].Car.SpeedKmh, GlobalConstants.FishTailFrequencyTurnExit);
                        _players[playerIndex].RaceState = RaceState.Straight;
                        _players[playerIndex].NextTurnIndex++;
                        _players[playerIndex].CurrentTurn = null;
                        _players[playerIndex].AllowBrakeLightChange = true;

                        if (_circuitBehaviour.IsLoop && _players[playerIndex].NextTurnIndex >= _circuitBehaviour.Turns.Length) {
                            _players[playerIndex].NextTurnIndex = 0;
                        }

                        _players[playerIndex].Car.DriftAngle = 0.0f;
                        NotifyRaceStateChange(playerIndex);

                        //  Notify End Skid
                        if (OnSkid != null && Mathf.Abs(prevDriftAngle) >= Managers.DocumentManager.GlobalParameters.SkidAngleThreshold) {
                            OnSkid(playerIndex, playerIndex == UserPlayerIndex, false, false, true);
                        }
                    }
                }
                //  4) Finished
                else if (_players[playerIndex].RaceState == RaceState.Finished) {
                    if (playerIndex == UserPlayerIndex) {
                        _timerRace += incSeconds;
                    }

                    // Pedals and the common update keep running after the finish, so
                    // UpdatePedalsInput can brake the car past the line.
                    UpdatePedalsInput(playerIndex);
                    UpdateRaceCommon(playerIndex, incSeconds);
                    
                    // A turn still in progress at the finish is exited the same way, with
                    // fishtail, index advance and skid finish, but the state stays Finished.
                    if (_players[playerIndex].CurrentTurn != null && Math.PointInsideBox(_players[playerIndex].Car.PointFront.transform.position, _players[playerIndex].CurrentTurn.End)) {
                        _players[playerIndex].Car.StartDriftFishTail(1.0f, _players[playerIndex].Car.DriftAngle, _players[playerIndex].Car.DriftAngle, _players[playerIndex].Car.SpeedKmh, GlobalConstants.FishTailFrequencyTurnExit);
                        _players[playerIndex].NextTurnIndex++;
                        _players[playerIndex].CurrentTurn = null;
                        
                        if (_circuitBehaviour.IsLoop && _players[playerIndex].NextTurnIndex >= _circuitBehaviour.Turns.Length) {
                            _players[playerIndex].NextTurnIndex = 0;
                        }
                        
                        _players[playerIndex].Car.DriftAngle = 0;

                        //  Notify End Skid
                        if (OnSkid != null && Mathf.Abs(prevDriftAngle) >= Managers.DocumentManager.GlobalParameters.SkidAngleThreshold) {
                            OnSkid(playerIndex, playerIndex == UserPlayerIndex, false, false, true);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Fixed-step motion and visuals. In Race mode the pedals change each car's speed, the car
        /// advances along the spline, drift angle and chassis forces follow the turn state, and a
        /// replay sample is stored. In Replay mode the recorded samples are applied instead, and
        /// the camera is updated last in both modes.
        /// </summary>
        public void UpdateRaceFixed(float incSeconds) {
            if (_paused) {
                return;
            }

            // Also needs at least one spline in the circuit's shape, because every position is
            // evaluated from it.
            if (_players == null || _circuitBehaviour == null || _circuitBehaviour.Shape == null || _circuitBehaviour.Shape.splines.Count == 0 || _raceMode == RaceMode.None) {
                return;
            }
            
            if (_raceMode == RaceMode.Race) {
                for (int playerIndex = 0; playerIndex < _players.Count; playerIndex++) {
                    //  Common
                    float prevDriftAngle = _players[playerIndex].Car.DriftAngle;
                    // Each car stat from 0 to 100 is clamped to 0–1 and lerped between a global
                    // min and max; MaxSpeed 75, for example, gives min + 0.75 * (max - min).
                    float maxSpeedKmh = Mathf.Lerp(Managers.DocumentManager.GlobalParameters.MaxSpeedKmhMin, Managers.DocumentManager.GlobalParameters.MaxSpeedKmhMax, Mathf.Clamp01(_players[playerIndex].GameValues.MaxSpeed / 100));
                    float accelerationKmhPerSec = Mathf.Lerp(Managers.DocumentManager.GlobalParameters.AccelerationKmhPerSecMin, Managers.DocumentManager.GlobalParameters.AccelerationKmhPerSecMax, Mathf.Clamp01(_players[playerIndex].GameValues.Acceleration / 100));
                    float brakeKmhPerSec = Mathf.Lerp(Managers.DocumentManager.GlobalParameters.BrakeKmhPerSecMin, Managers.DocumentManager.GlobalParameters.BrakeKmhPerSecMax, Mathf.Clamp01(_players[playerIndex].GameValues.Brake / 100));

                    //  1) Straight/BrakingZone/Turn/Finished
                    if (_players[playerIndex].RaceState == RaceState.Straight || _players[playerIndex].RaceState == RaceState.BrakingZone || _players[playerIndex].RaceState == RaceState.Turn || _players[playerIndex].RaceState == RaceState.Finished) {
                        //  Modify Speed
                        if (_players[playerIndex].InputGasPedal) {
                            _players[playerIndex].Car.ModifySpeed(accelerationKmhPerSec * incSeconds);
                        }

                        if (_players[playerIndex].InputBrakePedal) {
                            // Inside a turn's slow zone, braking uses the fixed
                            // BrakeKmhPerSecSlowTurnZones rate instead of the car's own stat.
                            if (_players[playerIndex].CurrentTurn != null && _players[playerIndex].CurrentTurn.IsPointInsideSlowZone(_players[playerIndex].Car.PointFront.transform.position)) {
                                brakeKmhPerSec = Managers.DocumentManager.GlobalParameters.BrakeKmhPerSecSlowTurnZones;
                            }
    
                            _players[playerIndex].Car.ModifySpeed(-brakeKmhPerSec * incSeconds);
                        }
    
                        _players[playerIndex].Car.ClampSpeed(maxSpeedKmh);
                    }

                    //  2) Track/Player movement 
                    CarBehaviour car = _players[playerIndex].Car;
                    // km/h becomes m/s by dividing by 3.6, so at 108 km/h a 0.02 s step moves 30 *
                    // 0.02 = 0.6 m. Movement runs in every state, Intro included, at whatever
                    // speed the car has; at the start that is the race's InitSpeed.
                    float lengthIncMeters = (car.SpeedKmh * incSeconds) / 3.6f;
                    _players[playerIndex].TrackPos += lengthIncMeters;

                    Vector3 carPos;
                    Quaternion carRot;
                    float trackPosDirection;
                    
                    // Samples the spline at the new distance, with
                    // GlobalConstants.DriftEvaluationDistance as the second argument. It returns
                    // trackPosDirection, which scales the reference drift angle below and so picks
                    // the slide side.
                    _circuitBehaviour.EvaluateSplineNormalized(_players[playerIndex].TrackPos / _circuitBehaviour.Length, GlobalConstants.DriftEvaluationDistance, _players[playerIndex].OffsetX, Managers.DocumentManager.GlobalParameters.SafeYFromGround, out carPos, out carRot, out trackPosDirection);

                    // Hysteresis: a differing direction must keep differing for 0.2 s of
                    // accumulated step time before it replaces DriftDirection, and until then the
                    // stored direction is used. Any matching reading re-arms the 0.2 s timer.
                    if (trackPosDirection != _players[playerIndex].DriftDirection) {
                        _players[playerIndex].DriftSideTimer -= incSeconds;

                        if (_players[playerIndex].DriftSideTimer < 0) {
                            _players[playerIndex].DriftDirection = trackPosDirection;
                        }
                        else {
                            trackPosDirection = _players[playerIndex].DriftDirection;
                        }
                    }
                    else {
                        _players[playerIndex].DriftSideTimer = 0.2f;
                    }

                    // Drift is updated only while the car moves; a car that stays still keeps its
                    // angle.
                    if (lengthIncMeters > 0) {
                        // Cars drift in Turn, and after the finish while not braking; every other
                        // case eases the angle back toward straight.
                        if (_players[playerIndex].RaceState == RaceState.Turn || (_players[playerIndex].RaceState == RaceState.Finished && !_players[playerIndex].InputBrakePedal)) {
                            float maxTurnSpeedPercentage = Mathf.Lerp(Managers.DocumentManager.GlobalParameters.MaxTurnSpeedPercentageMin, Managers.DocumentManager.GlobalParameters.MaxTurnSpeedPercentageMax, Mathf.Clamp01(_players[playerIndex].GameValues.SpeedInCurve / 100));
                            float referenceSpeedKmh = float.PositiveInfinity;
                            float minDriftSpeedKmh = 0;
                            float referenceDriftAngle = 0;
                            if (_players[playerIndex].CurrentTurn != null) {
                                referenceSpeedKmh = _players[playerIndex].CurrentTurn.ReferenceSpeedKmh * (maxTurnSpeedPercentage/100.0f);
                                
                                if (_players[playerIndex].CurrentTurn.IsPointInsideSlowZone(_players[playerIndex].Car.PointFront.transform.position)) {
                                    referenceSpeedKmh = _players[playerIndex].CurrentTurn.SlowReferenceSpeedKmh * (maxTurnSpeedPercentage/100.0f);
                                    referenceDriftAngle = _players[playerIndex].CurrentTurn.SlowReferenceDriftAngle;
                                }
                                else {
                                    referenceDriftAngle = _players[playerIndex].CurrentTurn.ReferenceDriftAngle;
                                }
                                
                                // Drift builds only above a speed 20 km/h under the reference;
                                // with a 100 km/h reference, for example, there is no drift at 80
                                // km/h or below. Without a current turn the reference stays
                                // infinite and the angle decays.
                                minDriftSpeedKmh = referenceSpeedKmh - 20;
                            }
                    
                            if (car.SpeedKmh > minDriftSpeedKmh && _players[playerIndex].CurrentTurn != null && !_players[playerIndex].CurrentTurn.IsPointInsideNoDriftZone(car.PointFront.transform.position)) {
                                // The interpolation factor scales with distance, not time: 0.6 m
                                // per step moves 0.036 of the way to the target each step. The
                                // noise is Perlin noise over real time, centered on 0 and scaled
                                // by 5, so roughly ±2.5 degrees, with each player sampling a
                                // different row.
                                car.DriftAngle = Mathf.Lerp(car.DriftAngle, referenceDriftAngle * trackPosDirection, lengthIncMeters * 0.06f);
                                car.DriftAngleNoise = (Mathf.PerlinNoise(Time.realtimeSinceStartup, playerIndex * 0.5f) - 0.5f) * 5.0f;
                            }
                            else {
                                car.DriftAngle = Mathf.Lerp(car.DriftAngle, 0, lengthIncMeters * 0.1f);
                                car.DriftAngleNoise = Mathf.Lerp(car.DriftAngleNoise, 0, lengthIncMeters * 0.5f);
                            }
                            
                            // Skid visuals show while |DriftAngle| exceeds 10 degrees, a limit
                            // separate from the SkidAngleThreshold used for events.
                            car.SkidVisualFXEnabled = (Mathf.Abs(car.DriftAngle) > 10.0f);
                        }
                        else {
                            car.SkidVisualFXEnabled = false;
                            // Outside turns, an active fishtail sets the angle directly. Otherwise
                            // the angle closes 5% of its gap to zero per meter travelled.
                            if (car.HasFishTailActive) {
                                car.DriftAngle = car.FishTailAngle;
                            }
                            else {
                                car.DriftAngle = Mathf.Lerp(car.DriftAngle, 0, lengthIncMeters * 0.05f);
                            }
                            car.DriftAngleNoise = Mathf.Lerp(car.DriftAngleNoise, 0, lengthIncMeters * 0.5f);
                        }
                    }

                    //  Notify Skid events
                    if (OnSkid != null) {
                        // prevDriftAngle was read before this step's drift update, so each
                        // threshold crossing raises exactly one start or finish, and staying above
                        // it raises continue.
                        if (Mathf.Abs(prevDriftAngle) < Managers.DocumentManager.GlobalParameters.SkidAngleThreshold && Mathf.Abs(car.DriftAngle) >= Managers.DocumentManager.GlobalParameters.SkidAngleThreshold) {
                            OnSkid(playerIndex, playerIndex == UserPlayerIndex, true, false, false);
                        }
                        else if (Mathf.Abs(prevDriftAngle) >= Managers.DocumentManager.GlobalParameters.SkidAngleThreshold && Mathf.Abs(car.DriftAngle) >= Managers.DocumentManager.GlobalParameters.SkidAngleThreshold) {
                            OnSkid(playerIndex, playerIndex == UserPlayerIndex, false, true, false);
                        }
                        else if (Mathf.Abs(prevDriftAngle) >= Managers.DocumentManager.GlobalParameters.SkidAngleThreshold && Mathf.Abs(car.DriftAngle) < Managers.DocumentManager.GlobalParameters.SkidAngleThreshold) {
                            OnSkid(playerIndex, playerIndex == UserPlayerIndex, false, false, true);
                        }
                    }

                    //  Chassis forces
                    if (_players[playerIndex].InputBrakePedal) {
                        // Braking tilts the chassis toward 0.8 at rate 4 per second, capped at
                        // 0.8. Otherwise tilt eases toward |DriftAngle| * 0.005, so 40 degrees
                        // gives 0.2; roll is DriftAngle * 0.03, so 40 degrees gives 1.2.
                        float tiltBrakeTarget = 0.8f;
                        _players[playerIndex].DriftForceTilt += incSeconds * 4.0f * (tiltBrakeTarget - _players[playerIndex].DriftForceTilt);
                        _players[playerIndex].DriftForceTilt = Mathf.Min(_players[playerIndex].DriftForceTilt, tiltBrakeTarget);
                    }
                    else {
                        _players[playerIndex].DriftForceTilt = Mathf.Lerp(_players[playerIndex].DriftForceTilt, Mathf.Abs(car.DriftAngle) * 0.005f, incSeconds * 2);
                    }
            
                    _players[playerIndex].DriftForceRoll = car.DriftAngle * 0.03f;

                    // The car body yaws by half the noisy drift angle, and the same rotation is
                    // passed as the out-of-control rotation.
                    float noisyDriftAngle = car.DriftAngle + car.DriftAngleNoise;
                    Quaternion driftRot = Quaternion.Euler(0, noisyDriftAngle * 0.5f, 0);
                    Quaternion outOfControlRotation = Quaternion.Euler(0, noisyDriftAngle * 0.5f, 0);
                    car.MoveTo(carPos, carRot, driftRot, outOfControlRotation, lengthIncMeters / 1.0f);
                    car.SetChassisForces(_players[playerIndex].DriftForceTilt, _players[playerIndex].DriftForceRoll);

                    // Wheels counter-steer by half the drift angle with the opposite sign, limited
                    // to ±70 degrees; a 40 degree drift gives -20.
                    car.SetWheelSteeringDegrees(Mathf.Clamp(-car.DriftAngle * 0.5f, -70.0f, 70.0f));
                    
                    if (_recordingStarted) {
                        // Stores the computed pose plus the car's resulting wheel angles, speed,
                        // skid and brake light flags, which is everything playback re-applies.
                        PlayerReplaySample s = new PlayerReplaySample();
                        s.Time = _timerReplay;
                        s.TrackPos = _players[playerIndex].TrackPos;
                        s.CarPos = carPos;
                        s.CarRot = carRot;
                        s.CarDrift = driftRot;
                        s.OutOfControlRot = outOfControlRotation;
                        s.IncMeters = lengthIncMeters;
                        s.AngleWheelFrontLeft = car.WheelsAngleFrontLeft;
                        s.AngleWheelFrontRight = car.WheelsAngleFrontRight;
                        s.AngleWheelRearLeft = car.WheelsAngleRearLeft;
                        s.AngleWheelRearRight = car.WheelsAngleRearRight;
                        s.SpeedKmh = car.SpeedKmh;
                        s.SkidVisualFX = car.SkidVisualFXEnabled;
                        s.BrakeLights = car.BrakeLightsEnabled;
                        s.Finished = (_players[playerIndex].RaceState == RaceState.Finished);
                        _players[playerIndex].ReplaySamples.Add(s);
                    }
                }
                
                // The recording clock advances once per step, after every player is sampled, so
                // each player's k-th sample carries the same Time.
                if (_recordingStarted) {
                    _timerReplay += incSeconds;
                }
            }
            else if (_raceMode == RaceMode.Replay) {
                _timerReplay += incSeconds;
                
                // Skips samples whose time is behind the playback clock. Player 0's times index
                // all players, which relies on the equal sample counts produced during recording.
                // Past the last sample nothing is applied, and the cars hold their final pose.
                while (_playBackCurrentSample >= 0 && _playBackCurrentSample < _players[0].ReplaySamples.Count && _timerReplay > _players[0].ReplaySamples[_playBackCurrentSample].Time) {
                    _playBackCurrentSample++;
                }
                    
                if (_playBackCurrentSample >= 0 && _playBackCurrentSample < _players[0].ReplaySamples.Count) {
                    for (int playerIndex = 0; playerIndex < _players.Count; ++playerIndex) {
                        CarBehaviour car = _players[playerIndex].Car;
                        PlayerReplaySample s = _players[playerIndex].ReplaySamples[_playBackCurrentSample];
                        car.MoveTo(s.CarPos, s.CarRot, s.CarDrift, s.OutOfControlRot, s.IncMeters);
                        car.WheelsAngleFrontLeft = s.AngleWheelFrontLeft;
                        car.WheelsAngleFrontRight = s.AngleWheelFrontRight;
                        car.WheelsAngleRearLeft = s.AngleWheelRearLeft;
                        car.WheelsAngleRearRight = s.AngleWheelRearRight;
                        car.SpeedKmh = s.SpeedKmh;
                        car.SkidVisualFXEnabled = s.SkidVisualFX;
                        car.BrakeLightsEnabled = s.BrakeLights;
                        
                        // Finished is announced once per player, when that player's sample first
                        // carries the flag. The user relies on the _playBackFinished latch and the
                        // opponent on its own state.
                        if (playerIndex == UserPlayerIndex) {
                            if (s.Finished && !_playBackFinished) {
                                _playBackFinished = true;
                                _players[playerIndex].RaceState = RaceState.Finished;
                                NotifyRaceStateChange(playerIndex);
                            }
                        }
                        else if (s.Finished && _players[playerIndex].RaceState != RaceState.Finished) {
                            _players[playerIndex].RaceState = RaceState.Finished;
                            NotifyRaceStateChange(playerIndex);
                        }
                    }
                }
            }
            
            // The camera receives the user's race state on every fixed step, in both modes.
            _camera.UpdateCamera(incSeconds, this.UserRaceState);
        }

        /// <summary>
        /// Instantiates a pattern prefab and builds it along the current circuit from patternData,
        /// using global lane sizes and the player's lateral offset. Only the user's pattern gets
        /// drift-lane lock arrows, and _circuitBehaviour and _players[playerIndex].OffsetX must be
        /// set before the call.
        /// </summary>
        public PatternBehaviour CreatePattern(string name, int playerIndex, string patternData) {
            PatternBehaviour pattern = Singleton<InstanceManager>.Instance.Instantiate(GameCircuitScreenController.ScreenController.gameObject, null, GlobalConstants.PatternPrefab, true).GetComponent<PatternBehaviour>();
            pattern.name = name;

            string lockArrowFilePath = (UserPlayerIndex == playerIndex) ? GlobalConstants.PatternDriftLaneLockPrefab : null;
            pattern.CreatePattern(screenController: GameCircuitScreenController.ScreenController, 
                circuit: _circuitBehaviour, 
                trackElements: patternData, 
                nitroTokenPrefab: GlobalConstants.PatternNitroTokenPrefab, 
                driftLaneLockPrefab: lockArrowFilePath,
                yPos: Managers.DocumentManager.GlobalParameters.PatternHeightOverRoad,
                laneWidth: Managers.DocumentManager.GlobalParameters.PatternLaneWidth, 
                laneOffsetX: _players[playerIndex].OffsetX, 
                vertexSpacing: Managers.DocumentManager.GlobalParameters.PatternVertexSpacing, 
                blockSize: Managers.DocumentManager.GlobalParameters.PatternBlockLength, 
                color: Color.white
            );

            return pattern;
        }

        //  Privates ----------------------------------------------------------
        private void OnTouchPanelEvent(bool down) {
            // HUD panel touches always belong to the user and never carry a forced fail.
            _players[UserPlayerIndex].Touch(down, false);
        }

        /// <summary>
        /// AI touches arrive with the AI's own player index and may carry a forced fail.
        /// </summary>
        private void OnTouchAIEvent(int playerIndex, bool down, bool forceFail) {
            _players[playerIndex].Touch(down, forceFail);
        }

        /// <summary>
        /// Held state of the touch; AnyKeyDown below reads the one-update press edge instead.
        /// </summary>
        private bool AnyKey(int playerIndex) {
            return _players[playerIndex].InputTouch;
        }

        private bool AnyKeyDown(int playerIndex) {
            return _players[playerIndex].InputTouchDown;
        }

        private void NotifyRaceStateChange(int playerIndex) {
            if (OnStateChange != null) {
                OnStateChange(playerIndex, _players[playerIndex].IsUser, _players[playerIndex].RaceState);
            }
        }

        /// <summary>
        /// Drives the pedals from race state rather than input. Straights are full gas, and the
        /// braking zone brakes until SpeedKmhNoBoost falls to the turn's scaled reference. In a
        /// turn, gas holds the reference speed and slow zones brake toward their lower speed; after
        /// the finish the car brakes once it is 30 m past the line.
        /// </summary>
        private void UpdatePedalsInput(int playerIndex) {
            PlayerState player = _players[playerIndex];
            float maxTurnSpeedPercentage;
            float slowReferenceSpeedKmh;

            switch (player.RaceState) {
                case RaceState.None: 
                    break;

                case RaceState.Intro:
                    break;
                
                case RaceState.Straight:
                    player.InputBrakePedal = false;
                    player.InputGasPedal = true;
                break;
                
                case RaceState.BrakingZone:
                    maxTurnSpeedPercentage = Mathf.Lerp(Managers.DocumentManager.GlobalParameters.MaxTurnSpeedPercentageMin, Managers.DocumentManager.GlobalParameters.MaxTurnSpeedPercentageMax, Mathf.Clamp01(_players[playerIndex].GameValues.SpeedInCurve / 100));
                    // The target is the turn's reference speed times the car's SpeedInCurve
                    // percentage; 120 km/h at 90%, for example, gives 108. Comparing
                    // SpeedKmhNoBoost leaves drift and uber boosts out of the decision.
                    slowReferenceSpeedKmh = _players[playerIndex].CurrentTurn.ReferenceSpeedKmh * (maxTurnSpeedPercentage/100.0f);

                    if (player.Car.SpeedKmhNoBoost > slowReferenceSpeedKmh) {
                        player.InputBrakePedal = true;
                        player.InputGasPedal = false;
                    }
                    else {
                        player.InputBrakePedal = false;
                        player.InputGasPedal = true;
                    }
                break;
                
                case RaceState.Turn:
                    maxTurnSpeedPercentage = Mathf.Lerp(Managers.DocumentManager.GlobalParameters.MaxTurnSpeedPercentageMin, Managers.DocumentManager.GlobalParameters.MaxTurnSpeedPercentageMax, Mathf.Clamp01(_players[playerIndex].GameValues.SpeedInCurve / 100));
                    slowReferenceSpeedKmh = player.CurrentTurn.ReferenceSpeedKmh * (maxTurnSpeedPercentage/100.0f);

                    // The brake is released at the start of each turn update and pressed again
                    // only inside a slow zone above its speed. Gas is on only below the target in
                    // force, so brake and gas never overlap, and at exactly the target neither is
                    // pressed.
                    player.InputBrakePedal = false;

                    if (player.CurrentTurn.IsPointInsideSlowZone(player.Car.PointFront.transform.position)) {
                        slowReferenceSpeedKmh = player.CurrentTurn.SlowReferenceSpeedKmh * (maxTurnSpeedPercentage/100.0f);

                        if (player.Car.SpeedKmhNoBoost > slowReferenceSpeedKmh) {
                            player.InputBrakePedal = true;
                        }
                    }

                    player.InputGasPedal = (player.Car.SpeedKmhNoBoost < slowReferenceSpeedKmh);
                break;
                
                case RaceState.Finished:
                    // The braking point is the finish fraction plus 30 m over the circuit length,
                    // capped at 0.98; a finish at 95% on 2000 m gives 0.965. Before that point,
                    // Finished keeps whichever pedals were last set.
                    if (_circuitBehaviour.HasTrackPosSurpassed(player.TrackPos, Mathf.Min((_circuitBehaviour.SplineFinishPercentage / 100.0f) + 30.0f / _circuitBehaviour.Length, 0.98f))) {
                        player.InputBrakePedal = true;
                        player.InputGasPedal = false;
                    }
                break;
            }

            //  Brake lights
            if (!player.Car.BrakeLightsEnabled && player.InputBrakePedal && player.AllowBrakeLightChange) {
                player.Car.BrakeLightsEnabled = true;
                player.AllowBrakeLightChange = false;
            }

            if (player.Car.BrakeLightsEnabled && !player.InputBrakePedal) {
                player.Car.BrakeLightsEnabled = false;
            }
        }

        /// <summary>
        /// Work shared by every moving state: finish detection, the user's finish camera and slow
        /// motion on non-loop circuits, and then pattern scoring.
        /// </summary>
        private void UpdateRaceCommon(int playerIndex, float incSeconds) {
            if (_players[playerIndex].RaceState != RaceState.Finished) {
                CheckFinishLine(playerIndex);
            }

            if (playerIndex == UserPlayerIndex && !_circuitBehaviour.IsLoop) {
                // Distances in meters are divided by the circuit length so they can be compared
                // with spline fractions.
                float cameraFinishLineDistanceStart = Managers.DocumentManager.GlobalParameters.CameraFinishLineDistanceStart / _circuitBehaviour.Length;
                float cameraFinishSlomoT = Managers.DocumentManager.GlobalParameters.CameraFinishSlomoMetersIn / _circuitBehaviour.Length;

                // Once the user passes CameraFinishLineDistanceStart before the finish, the camera
                // looks at the car from a point 5 m past the finish. All cursors are then hidden
                // and OnBeginFinishCameraTakes fires, once per run.
                if (!_cameraFinish && _circuitBehaviour.HasTrackPosSurpassed(_players[playerIndex].TrackPos, (_circuitBehaviour.SplineFinishPercentage /100.0f) - cameraFinishLineDistanceStart)) {
                    _cameraFinish = true;
                    Vector3 finalFinishPoint = _circuitBehaviour.EvaluateSplineNormalized((_circuitBehaviour.SplineFinishPercentage /100.0f) + (5.0f / _circuitBehaviour.Length), 8.0f, 4.0f);
                    _camera.FixedLookAtCar(finalFinishPoint, _players[playerIndex].Car);
                    if (OnBeginFinishCameraTakes != null) {
                        OnBeginFinishCameraTakes();
                    }

                    for (int i = 0; i < _players.Count; ++i) {
                        _players[i].PatternCursor.gameObject.SetActive(false);
                    }
                }

                // Slow motion starts CameraFinishSlomoMetersIn before the finish. fixedDeltaTime
                // is scaled too, so physics steps per real second stay the same: 0.02 becomes
                // 0.002 at scale 0.1. Normal time returns CameraFinishSlomoMetersOut past the
                // finish.
                if (!_cameraSloMo) {
                    if (_circuitBehaviour.HasTrackPosSurpassed(_players[playerIndex].TrackPos, (_circuitBehaviour.SplineFinishPercentage /100.0f) - cameraFinishSlomoT)) {
                        _cameraSloMo = true;
                        Time.timeScale = SlomoTimeScale;
                        Time.fixedDeltaTime = _fixedTimeStep * SlomoTimeScale;

                        if (OnEnterFinishSlomo != null) {
                            OnEnterFinishSlomo();
                        }
                    }
                }
                else {
                    cameraFinishSlomoT = Managers.DocumentManager.GlobalParameters.CameraFinishSlomoMetersOut / _circuitBehaviour.Length;
                    if (_circuitBehaviour.HasTrackPosSurpassed(_players[playerIndex].TrackPos, (_circuitBehaviour.SplineFinishPercentage /100.0f) + cameraFinishSlomoT)) {
                        // The _cameraSloMo latch stays set, so slow motion does not start again
                        // after this restore.
                        if (Time.timeScale < 1) {
                            Time.timeScale = 1f;
                            Time.fixedDeltaTime = _fixedTimeStep; 
                        }
                    }
                }
            }

            UpdatePatternEvents(playerIndex, incSeconds);
        }

        /// <summary>
        /// Aims the camera at the user's car from a point 20 m ahead of it, clamped to the end of
        /// the spline; it only acts in Race mode.
        /// </summary>
        private void SwitchToFinishCam() {
            if (_raceMode == RaceMode.Race) {
                Vector3 finalFinishPoint = _circuitBehaviour.EvaluateSplineNormalized(Mathf.Clamp01((_players[UserPlayerIndex].TrackPos + 20.0f) / _circuitBehaviour.Length), -8.0f, 3.0f);
                _camera.FixedLookAtCar(finalFinishPoint, _players[UserPlayerIndex].Car);
            }
        }
        
        /// <summary>
        /// Called by name through Invoke after the uber-mode slow motion; it restores scale 1 and
        /// the captured fixed step.
        /// </summary>
        private void SwitchToNormalTime() {
            Time.timeScale = 1f;
            Time.fixedDeltaTime = _fixedTimeStep; 
        }

        /// <summary>
        /// Scores the player's interaction with their pattern while racing. Raycasts tell whether
        /// the cursor is over a nitro token, a drift lane or nothing, and hover and drift events
        /// come from comparing with the previous update. Nitro is then gained, converted and
        /// drained, and presses are judged. InputTouchDown is cleared at the end, making presses
        /// one-update edges.
        /// </summary>
        private void UpdatePatternEvents(int playerIndex, float incSeconds) {
            if (_players != null && IsPlayerRacing(playerIndex)) {
                //  God mode pressed
                if (playerIndex == UserPlayerIndex) {
                    // God mode comes from the Space key or GodRace for the user, and from GodRace
                    // alone for the AI. It counts as a press on tokens and blocks fails for
                    // presses off the pattern.
                    _players[playerIndex].InputGodMode = Input.GetKey(KeyCode.Space) || GodRace;
                }
                else {
                    _players[playerIndex].InputGodMode = GodRace;
                }
                
                if (playerIndex == UserPlayerIndex) {
                    // The lock arrows use the position wrapped into a single lap with
                    // Mathf.Repeat.
                    _players[playerIndex].Pattern.UpdateLockArrows(Mathf.Repeat(_players[playerIndex].TrackPos, _circuitBehaviour.Length), _players[playerIndex].PatternCursor.Thickness, _players[playerIndex].Car.SpeedKmh);
                }

                //  Raycast from the Pattern Cursor Thickness center to down
                RaycastHit hit = new RaycastHit();
                bool hitPattern = false;

                // Seven rays spaced evenly along the cursor from its back edge to its front edge
                // (t = 0, 1/6, …, 1). Each starts 3 m up and is cast 10 m down on the pattern
                // layers, and the loop stops at the first hit, so the rearmost touching point
                // wins.
                int raycasts = 7;
                for (int i = 0; i < raycasts && !hitPattern; i++) {
                    float t = i / (raycasts-1.0f);
                    PatternCursorBehaviour pc = _players[playerIndex].PatternCursor;
                    Vector3 position = pc.transform.position - pc.transform.forward * pc.Thickness*0.5f + pc.transform.forward * pc.Thickness * t;
                    hitPattern = Physics.Raycast(new Ray(position + Vector3.up * 3, -Vector2.up), out hit, 10.0f, _layerMaskPattern);
                }
                
                if (hitPattern) {
                    NitroTokenBehaviour hitNitroToken = hit.collider.gameObject.GetComponent<NitroTokenBehaviour>();
                    // Saved before CheckDriftEvents updates the result, so a zone start, continue
                    // or finish can be told apart afterwards.
                    int previousDriftZoneIndex = _players[playerIndex].DriftEventsResult.DriftZoneIndex;
                    
                    if (hitNitroToken != null) {
                        // Signed distance of the cursor from the plane through the token's parent,
                        // facing its forward. firstHalfPassed becomes true once the cursor is no
                        // more than half a token size behind that plane.
                        float cursorDistanceFromToken = new Plane(hitNitroToken.transform.parent.forward, hitNitroToken.transform.parent.position).GetDistanceToPoint(_players[playerIndex].PatternCursor.transform.position);
                        bool firstHalfPassed = (cursorDistanceFromToken >= -(Managers.DocumentManager.GlobalParameters.PatternNitroTokenSize*0.5f));

                        // Start when this token differs from the stored one, continue when it
                        // matches it.
                        if (OnHoverNitroToken != null) {
                            OnHoverNitroToken(playerIndex, playerIndex == UserPlayerIndex, hitNitroToken.Index, _players[playerIndex].Pattern.TotalNitroTokens, 
                                (_players[playerIndex].DriftEventsResult.NitroTokenIndex != hitNitroToken.Index), 
                                (_players[playerIndex].DriftEventsResult.NitroTokenIndex == hitNitroToken.Index), false, firstHalfPassed
                            );
                        }
                        _players[playerIndex].DriftEventsResult.NitroTokenIndex = hitNitroToken.Index;

                        // Landing on a token ends any drift zone being hovered, with t forced to
                        // 1.
                        if (previousDriftZoneIndex != -1) {
                            if (OnHoverDriftZone != null) {
                                OnHoverDriftZone(playerIndex, playerIndex == UserPlayerIndex, 1.0f, _players[playerIndex].DriftEventsResult.DriftZoneIndex, _players[playerIndex].Pattern.TotalDriftZones, false, false, true);
                            }
                            
                            _players[playerIndex].DriftEventsResult.DriftZoneIndex = -1;
                        }
                    }
                    else if (_players[playerIndex].DriftEventsResult.NitroTokenIndex != -1) {
                        // The cursor left a token without landing on another, so a finish event
                        // reports whether that token was pressed.
                        if (OnHoverNitroToken != null) {
                            bool nitroTokenPressed = _players[playerIndex].Pattern.WasNitroTokenPressed(_players[playerIndex].DriftEventsResult.NitroTokenIndex);
                            OnHoverNitroToken(playerIndex, playerIndex == UserPlayerIndex, _players[playerIndex].DriftEventsResult.NitroTokenIndex, _players[playerIndex].Pattern.TotalNitroTokens, false, false, true, nitroTokenPressed);
                        }
                        _players[playerIndex].DriftEventsResult.NitroTokenIndex = -1;
                    }

                    // The second argument is true only when the cursor is not over a token, and
                    // the third is the held touch.
                    _players[playerIndex].Pattern.CheckDriftEvents(_players[playerIndex].TrackPos, hitNitroToken == null, AnyKey(playerIndex), ref _players[playerIndex].DriftEventsResult);

                    bool resetCurrentDriftPercentOut = false;
                    if (hitNitroToken == null) {
                        // Zone events fire while a zone was or is hovered: start on a new index,
                        // continue on the same index, finish once the index has become -1. A
                        // finish marks the drift percent for reset after OnDrift has read it.
                        if ((previousDriftZoneIndex != -1) || (_players[playerIndex].DriftEventsResult.DriftZoneIndex != -1)) {
                            if (OnHoverDriftZone != null) {
                                OnHoverDriftZone(playerIndex, playerIndex == UserPlayerIndex, _players[playerIndex].DriftEventsResult.DriftZoneT, 
                                    _players[playerIndex].DriftEventsResult.DriftZoneIndex, _players[playerIndex].Pattern.TotalDriftZones, 
                                    (previousDriftZoneIndex != _players[playerIndex].DriftEventsResult.DriftZoneIndex) && (_players[playerIndex].DriftEventsResult.DriftZoneIndex != -1), 
                                    (previousDriftZoneIndex == _players[playerIndex].DriftEventsResult.DriftZoneIndex) && (_players[playerIndex].DriftEventsResult.DriftZoneIndex != -1),
                                    (_players[playerIndex].DriftEventsResult.DriftZoneIndex == -1)
                                );
                            }

                            if (_players[playerIndex].DriftEventsResult.DriftZoneIndex == -1) {
                                resetCurrentDriftPercentOut = true;
                            }
                        }
                    }
                    else {
                        if ((previousDriftZoneIndex != -1) || (_players[playerIndex].DriftEventsResult.DriftZoneIndex != -1)) {
                            if (OnHoverDriftZone != null) {
                                OnHoverDriftZone(playerIndex, playerIndex == UserPlayerIndex, _players[playerIndex].DriftEventsResult.DriftZoneT, _players[playerIndex].DriftEventsResult.DriftZoneIndex, _players[playerIndex].Pattern.TotalDriftZones, false, false, true);
                            }

                            if (_players[playerIndex].DriftEventsResult.DriftZoneIndex == -1) {
                                resetCurrentDriftPercentOut = true;
                            }
                        }
                    }

                    // A drift that still shows particles but is no longer pressed OK ends here.
                    // The user's camera effect stops, OnDrift finish reports the current percent,
                    // and the drift speed boost is removed.
                    if (!_players[playerIndex].DriftEventsResult.PressedOK && _players[playerIndex].PatternCursor.DriftParticlesEnabled && OnDrift != null) {
                        if (playerIndex == UserPlayerIndex) {
                            _camera.EndDriftEffect();
                        }
                        OnDrift(playerIndex, _players[playerIndex].IsUser, false, false, true, _players[playerIndex].TrackPos, _players[playerIndex].Car.DriftAngle, _players[playerIndex].DriftEventsResult.CurrentDriftPercent, _players[playerIndex].NitroAmount, _players[playerIndex].UberNitroAmount);
                        _players[playerIndex].Car.BoostDriftKmh = 0;
                    }

                    // The reset comes after the finish event, so OnDrift still reports the last
                    // percent.
                    if (resetCurrentDriftPercentOut) {
                        _players[playerIndex].DriftEventsResult.CurrentDriftPercent = 0;
                    }

                    _players[playerIndex].PatternCursor.DriftParticlesEnabled = _players[playerIndex].DriftEventsResult.PressedOK;
                    
                    //  Nitro increase and Consume
                    bool nitroParticlesEnabled = false;

                    // While the drift lane is pressed OK, nitro converts at the NitroConver-scaled
                    // rate, limited to what is left; a rate of 0.5 per second over a 0.02 s update
                    // moves 0.01 from NitroAmount into UberNitroAmount. Nothing converts while
                    // already in uber mode.
                    if (_players[playerIndex].DriftEventsResult.PressedOK && hitNitroToken == null) {
                        float nitroConversionPercentage = Mathf.Lerp(Managers.DocumentManager.GlobalParameters.N2OConversionPerSecMin, Managers.DocumentManager.GlobalParameters.N2OConversionPerSecMax, Mathf.Clamp01(_players[playerIndex].GameValues.NitroConver / 100));
                        float nitroAmountDecrease = Mathf.Min(nitroConversionPercentage * incSeconds, _players[playerIndex].NitroAmount);
                        if (!_players[playerIndex].UberMode) {
                            if (BarType == BarUIType.Overlap) {
                                _players[playerIndex].UberNitroAmount = Mathf.Min(_players[playerIndex].UberNitroAmount + nitroAmountDecrease, _players[playerIndex].NitroAmount);
                            }
                            else {
                                _players[playerIndex].NitroAmount -= nitroAmountDecrease;
                                _players[playerIndex].UberNitroAmount += nitroAmountDecrease;
                            }
                        }

                        //  Uber Nitro
                        if (_players[playerIndex].UberNitroAmount >= 1 || Mathf.Approximately(_players[playerIndex].UberNitroAmount, 1)) {
                            if (!_players[playerIndex].UberMode) {
                                _players[playerIndex].UberMode = true;

                                _players[playerIndex].Pattern.SwitchMaterialDriftLane(_players[playerIndex].Pattern.gameObject, _players[playerIndex].Pattern.MaterialDriftUberMode, _players[playerIndex].Pattern.MaterialTapGuideDriftUberMode);
                                _players[playerIndex].Pattern.SwitchMaterialNitroTokens(_players[playerIndex].Pattern.MaterialNitroTokensUberMode, _players[playerIndex].Pattern.MaterialTapGuideUberMode);
                                _players[playerIndex].Car.PatternLaneUberNitroParticlesEnabled = true;
                                _players[playerIndex].NitroAmount = 0;
                                _players[playerIndex].CurrentCombo = 0;

                                if (OnUberNitroStateChange != null) {
                                    OnUberNitroStateChange(playerIndex, _players[playerIndex].IsUser, true);
                                }

                                _players[playerIndex].Car.BoostUberNitroKmh = Mathf.Lerp(Managers.DocumentManager.GlobalParameters.SpeedKmhIncreaseNitroMin, Managers.DocumentManager.GlobalParameters.SpeedKmhIncreaseNitroMax, Mathf.Clamp01(_players[playerIndex].GameValues.NitroSpeed / 100));

                                if (playerIndex == UserPlayerIndex) {
                                    float finishSlomoTimeScale = SlomoTimeScale;
                                    Time.timeScale = finishSlomoTimeScale;
                                    Time.fixedDeltaTime = _fixedTimeStep * finishSlomoTimeScale;
                                    Invoke("SwitchToNormalTime", ((1.5f * finishSlomoTimeScale)));
                                }
                            }
                        }

                        // Nitro lane particles show only while some nitro was actually converted
                        // in this update.
                        if (!Mathf.Approximately(nitroAmountDecrease, 0)) {
                            nitroParticlesEnabled = true;
                        }

                        //  Nitro Drift
                        if (AnyKeyDown(playerIndex) || (Mathf.Approximately(_players[playerIndex].Car.BoostDriftKmh, 0) && _players[playerIndex].InputGodMode)) {
                            _players[playerIndex].Car.BoostDriftKmh = Mathf.Lerp(Managers.DocumentManager.GlobalParameters.SpeedKmhIncreaseDriftMin, Managers.DocumentManager.GlobalParameters.SpeedKmhIncreaseDriftMax, Mathf.Clamp01(_players[playerIndex].GameValues.SpeedInDrift / 100));

                            if (playerIndex == UserPlayerIndex) {
                                _camera.StartDriftEffect();
                            }

                            if (OnDrift != null) {
                                OnDrift(playerIndex, _players[playerIndex].IsUser, true, false, false, _players[playerIndex].TrackPos, _players[playerIndex].Car.DriftAngle, _players[playerIndex].DriftEventsResult.CurrentDriftPercent, _players[playerIndex].NitroAmount, _players[playerIndex].UberNitroAmount);
                            } 
                        }
                        else {
                            if (OnDrift != null) {
                                OnDrift(playerIndex, _players[playerIndex].IsUser, false, true, false, _players[playerIndex].TrackPos, _players[playerIndex].Car.DriftAngle, _players[playerIndex].DriftEventsResult.CurrentDriftPercent, _players[playerIndex].NitroAmount, _players[playerIndex].UberNitroAmount);
                            }
                        }
                    }
            
                    _players[playerIndex].Car.PatternLaneNitroParticlesEnabled = nitroParticlesEnabled;
            
                    //  Nitro Token Touch
                    if (hitNitroToken != null) {
                        // A press edge, or god mode, over a token scores it unless the AI flagged
                        // a forced fail, which is consumed here.
                        if (AnyKeyDown(playerIndex) || _players[playerIndex].InputGodMode) {
                            if (_players[playerIndex].InputForceFail) {
                                PlayerPressFailed(playerIndex);
                                _players[playerIndex].InputForceFail = false;
                            }
                            else {
                                // Combo and stats are updated first, and the nitro gain grows with
                                // the combo. Example: a base gain of 0.1, a per-combo multiplier
                                // of 0.5 and combo 3 give 0.1 + 0.1 * 0.5 * 2 = 0.2, clamped to
                                // 0–1. In uber mode a hit instead adds a NitroAccum-scaled percent
                                // to UberNitroAmount.
                                _players[playerIndex].CurrentCombo++;
                                _players[playerIndex].Result.NitroTokensSuccess++;
                                if (_players[playerIndex].Result.MaxCombo < _players[playerIndex].CurrentCombo) {
                                    _players[playerIndex].Result.MaxCombo = _players[playerIndex].CurrentCombo;
                                }

                                if (!_players[playerIndex].UberMode) {
                                    float nitroIncrease = Mathf.Lerp(Managers.DocumentManager.GlobalParameters.N2OIncreaseMin, Managers.DocumentManager.GlobalParameters.N2OIncreaseMax, Mathf.Clamp01(_players[playerIndex].GameValues.NitroAccum / 100));
                                    _players[playerIndex].NitroAmount = Mathf.Clamp01(_players[playerIndex].NitroAmount + nitroIncrease + nitroIncrease * Managers.DocumentManager.GlobalParameters.N2OIncreaseMultiplierPerCombo * (_players[playerIndex].CurrentCombo-1));
                                }
                                else {
                                    float nitroUberIncrease = Mathf.Lerp(Managers.DocumentManager.GlobalParameters.NitroIncreasePercentOnPressOKMin/100, Managers.DocumentManager.GlobalParameters.NitroIncreasePercentOnPressOKMax/100, Mathf.Clamp01(_players[playerIndex].GameValues.NitroAccum / 100));
                                    _players[playerIndex].UberNitroAmount = Mathf.Clamp01(_players[playerIndex].UberNitroAmount + nitroUberIncrease);
                                }

                                hitNitroToken.Hit(hitNitroToken.transform.position, _players[playerIndex].Car, _players[playerIndex].Pattern.ConsumeMode);

                                if (OnComboChange != null) {
                                    OnComboChange(playerIndex, _players[playerIndex].IsUser, _players[playerIndex].CurrentCombo-1, _players[playerIndex].CurrentCombo, _players[playerIndex].NitroAmount);
                                }
                            }
                        }
                    }
                }
                else {
                    //  Miss the pattern
                    if (OnHoverNitroToken != null && _players[playerIndex].DriftEventsResult.NitroTokenIndex != -1) {
                        // No ray hit the pattern. Any hovered token is closed with its pressed
                        // flag and any hovered zone with t = 1, and then both indices are cleared.
                        bool nitroTokenPressed = _players[playerIndex].Pattern.WasNitroTokenPressed(_players[playerIndex].DriftEventsResult.NitroTokenIndex);
                        OnHoverNitroToken(playerIndex, playerIndex == UserPlayerIndex, _players[playerIndex].DriftEventsResult.NitroTokenIndex, _players[playerIndex].Pattern.TotalNitroTokens, false, false, true, nitroTokenPressed);
                    }

                    bool resetCurrentDriftPercent = false;
                    if (OnHoverDriftZone != null && _players[playerIndex].DriftEventsResult.DriftZoneIndex != -1) {
                        OnHoverDriftZone(playerIndex, playerIndex == UserPlayerIndex, 1.0f, _players[playerIndex].DriftEventsResult.DriftZoneIndex, _players[playerIndex].Pattern.TotalDriftZones, false, false, true);
                        resetCurrentDriftPercent = true;
                    }
                    _players[playerIndex].DriftEventsResult.NitroTokenIndex = -1;
                    _players[playerIndex].DriftEventsResult.DriftZoneIndex = -1;
                    
                    //  Poll for the next Nitro token
                    if (AnyKey(playerIndex)) {
                        // While the touch is held off the pattern, CheckDriftEvents still runs
                        // with a discarded result, so the pattern sees the press without changing
                        // this player's stored state.
                        PatternBehaviour.DriftEventsResult x = new PatternBehaviour.DriftEventsResult();
                        _players[playerIndex].Pattern.CheckDriftEvents(_players[playerIndex].TrackPos, false, AnyKey(playerIndex), ref x);
                    }
                    
                    // Any drift still showing particles ends when the pattern is missed, and its
                    // speed boost is removed.
                    if (_players[playerIndex].PatternCursor.DriftParticlesEnabled && OnDrift != null) {
                        _camera.EndDriftEffect();
                        OnDrift(playerIndex, _players[playerIndex].IsUser, false, false, true, _players[playerIndex].TrackPos, _players[playerIndex].Car.DriftAngle, _players[playerIndex].DriftEventsResult.CurrentDriftPercent, _players[playerIndex].NitroAmount, _players[playerIndex].UberNitroAmount);
                        _players[playerIndex].Car.BoostDriftKmh = 0;
                    }

                    if (resetCurrentDriftPercent) {
                        _players[playerIndex].DriftEventsResult.CurrentDriftPercent = 0;
                    }
                    
                    _players[playerIndex].PatternCursor.DriftParticlesEnabled = false;
                    
                    //  Fail the NitroToken if Any Touch is down (not God Mode)
                    if (AnyKeyDown(playerIndex) && !_players[playerIndex].InputGodMode && IsPlayerRacing(playerIndex)) {
                        // A fresh press off the pattern counts as a failed press unless god mode
                        // is on.
                        PlayerPressFailed(playerIndex);
                    }

                    //  Reset Touch when there's no pattern up
                    if (playerIndex == UserPlayerIndex) {
                        // The user's held touch is dropped while off the pattern, so holding
                        // through a gap does not carry into the next drift lane.
                        if (_players[playerIndex].InputTouch && !_players[playerIndex].InputGodMode) {
                            _players[playerIndex].InputTouch = false;
                        }
                    }
                }

                //  Uber Nitro handling
                if (_players[playerIndex].UberMode) {
                    // Uber drains at a NitroConver-scaled percent per second: 25 means 0.25 per
                    // second, so a full gauge lasts 4 s. At 0 or below, uber ends: nitro, combo
                    // and boost are cleared, the normal materials return and
                    // OnUberNitroStateChange reports false. Otherwise the time is added to
                    // SecondsInUberNitro.
                    _players[playerIndex].UberNitroAmount -= incSeconds * Mathf.Lerp(Managers.DocumentManager.GlobalParameters.NitroLosePercentPerSecondMin/100, Managers.DocumentManager.GlobalParameters.NitroLosePercentPerSecondMax/100, Mathf.Clamp01(_players[playerIndex].GameValues.NitroConver / 100));
                    if (_players[playerIndex].UberNitroAmount <= 0) {
                        _players[playerIndex].UberMode = false;
                        _players[playerIndex].UberNitroAmount = 0;
                        _players[playerIndex].CurrentCombo = 0;
                        _players[playerIndex].NitroAmount = 0;
                        _players[playerIndex].Pattern.SwitchMaterialDriftLane(_players[playerIndex].Pattern.gameObject, _players[playerIndex].Pattern.MaterialDrift, _players[playerIndex].Pattern.MaterialTapGuideDriftNormal);
                        _players[playerIndex].Pattern.SwitchMaterialNitroTokens(_players[playerIndex].Pattern.MaterialNitroTokens, _players[playerIndex].Pattern.MaterialTapGuideNormal);
                        _players[playerIndex].Car.PatternLaneUberNitroParticlesEnabled = false;

                        if (OnUberNitroStateChange != null) {
                            OnUberNitroStateChange(playerIndex, _players[playerIndex].IsUser, false);
                        }
                        _players[playerIndex].Car.BoostUberNitroKmh = 0;
                    }
                    else {
                        _players[playerIndex].Result.SecondsInUberNitro += incSeconds;
                    }
                }
            }

            //  Reset Touch Down
            if (_players[playerIndex].InputTouchDown) {
                // Clears the press edge for every player, racing or not, so it never carries into
                // a later update.
                _players[playerIndex].InputTouchDown = false;
            }
        }

        /// <summary>
        /// Marks a player finished when the car's front point enters the finish volume; this never
        /// happens in Replay mode or on loop circuits. It writes the race clock, pattern stats and
        /// frame rate into Result.
        /// </summary>
        private void CheckFinishLine(int playerIndex) {
            if (_players == null || _raceMode == RaceMode.Replay) {
                return;
            }

            if (_finishLine.IsPointInsideFinish(_players[playerIndex].Car.PointFront.position) && _players[playerIndex].RaceState != RaceState.Finished && !_circuitBehaviour.IsLoop) {
                _players[playerIndex].RaceState = RaceState.Finished;
                _players[playerIndex].Result.TotalSeconds = _timerRace;
                _players[playerIndex].Result.DriftPercent = (_players[playerIndex].Pattern != null ? _players[playerIndex].Pattern.DriftLaneLengthSuccessPercent : 0);
                _players[playerIndex].Result.NitroTokensTotal = (_players[playerIndex].Pattern != null ? _players[playerIndex].Pattern.TotalNitroTokens : 0);
                _players[playerIndex].AllowBrakeLightChange = true;
                // The first car across wins the full reward. Later finishers get RewardLostRace
                // times it, truncated to an int; 0.25 of 1000, for example, gives 250.
                _players[playerIndex].Result.Won = !_raceFinished;
                _players[playerIndex].Result.RaceIncome = _players[playerIndex].Result.Won ? CurrentRace.Reward : (int)(Managers.DocumentManager.GlobalParameters.RewardLostRace * CurrentRace.Reward);
                _players[playerIndex].Result.FramesPerSecond = _totalRaceFrames / _totalRaceFramesTime;

                // On the first finish with two players, each result stores its own TrackPos minus
                // the other's, so the finisher's value is positive.
                if (!_raceFinished && _raceMode == RaceMode.Race && _players.Count > 1) {
                    for (int i = 0; i < _players.Count; ++i) {
                        int otherPlayerIndex = (i == 0) ? 1 : 0;
                        _players[i].Result.OpponentDistance = (_players[i].TrackPos - _players[otherPlayerIndex].TrackPos);
                    }
                }

                _raceFinished = true;
                NotifyRaceStateChange(playerIndex);
            }
        }

        /// <summary>
        /// Intro and Finished are excluded, so pattern scoring and the user's frame counting run
        /// only between the end of the intro and the finish.
        /// </summary>
        private bool IsPlayerRacing(int playerIndex) {
            return (_players[playerIndex].RaceState == RaceState.BrakingZone || _players[playerIndex].RaceState == RaceState.Turn || _players[playerIndex].RaceState == RaceState.Straight);
        }

        /// <summary>
        /// Fail penalty: speed drops by KmhLoseOnPressFail and Fails is counted. In uber mode the
        /// uber gauge loses a NitroAccum-scaled cut; otherwise the combo resets and NitroAmount
        /// falls by N2OLosePercentOnPressFail percent with a floor of 0, so 0.5 - 20/100 = 0.3.
        /// IgnoreFails keeps the count and the event but skips the penalties.
        /// </summary>
        private void PlayerPressFailed(int playerIndex) {
            if (!IgnoreFails) {
                _players[playerIndex].Car.ModifySpeed(-Managers.DocumentManager.GlobalParameters.KmhLoseOnPressFail);
            }
            _players[playerIndex].Result.Fails++;

            if (_players[playerIndex].UberMode) {
                if (!IgnoreFails) {
                    float nitroLosePercentOnPressFail = Mathf.Lerp(Managers.DocumentManager.GlobalParameters.NitroLosePercentOnPressFailMin/100, Managers.DocumentManager.GlobalParameters.NitroLosePercentOnPressFailMax/100, Mathf.Clamp01(_players[playerIndex].GameValues.NitroAccum / 100));
                    _players[playerIndex].UberNitroAmount -= nitroLosePercentOnPressFail;
                    _players[playerIndex].UberNitroAmount = Mathf.Clamp01(_players[playerIndex].UberNitroAmount);
                }

                if (OnComboChange != null) {
                    OnComboChange(playerIndex, _players[playerIndex].IsUser, 0, 0, _players[playerIndex].NitroAmount);
                }
            }
            else {
                int previousCombo = _players[playerIndex].CurrentCombo;
                if (!IgnoreFails) {
                    _players[playerIndex].CurrentCombo = 0;
                    if (BarType == BarUIType.Overlap) {
                        _players[playerIndex].NitroAmount = _players[playerIndex].UberNitroAmount;
                    }
                    else {
                        _players[playerIndex].NitroAmount = Mathf.Max(_players[playerIndex].NitroAmount - Managers.DocumentManager.GlobalParameters.N2OLosePercentOnPressFail/100, 0);
                    }
                }

                if (OnComboChange != null) {
                    OnComboChange(playerIndex, _players[playerIndex].IsUser, previousCombo, _players[playerIndex].CurrentCombo, _players[playerIndex].NitroAmount);
                }
            }
        }
    }
}
