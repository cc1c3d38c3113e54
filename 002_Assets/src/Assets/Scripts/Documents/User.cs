/*
 * Persistent player profile: identity, fuel, coins, settings, tutorial step, car ownership and
 * tournament progress, exposed as properties over private fields. The private constructor is
 * marked for Newtonsoft.Json, so deserialization fills it, while new profiles come from
 * GetNewDefaultUser, which seeds values from DocumentManager.GlobalParameters. Settings is created
 * on demand, so a profile loaded without settings still yields defaults.
 */
using Game.Managers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Game.Documents
{
    [Serializable]
    public class User
    {
        #region Subclasses
        [Serializable]
        public class UserSettings
        {
            /// <summary>
            /// All three options start enabled.
            /// </summary>
            public UserSettings()
            {
                Music = true;
                Sound = true;
                Notifications = true;
            }

            public bool Music { get; set; }
            public bool Sound { get; set; }
            public bool Notifications { get; set; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves every field at its default, so collections stay null until the deserializer or
        /// GetNewDefaultUser sets them.
        /// </summary>
        [JsonConstructor]
        private User()
        {
        }
        #endregion

        #region Members
        private Guid _userGuid;
        private string _name;
        private int _fuel;
        private int _coins;
        private UserSettings _settings;
        private TutorialStep _currentTutorial;
        private string _carModel;
        private DateTime _lastRefillDate;
        private bool _pendingMessageTournamentCompleted;
        private bool _pendingMessageGameCompleted;
        private Dictionary<string, CarInstance> _boughtCars;
        private List<int> _tournamentsCompletedSteps;
        private int _raceCounter; 
        #endregion

        /// <summary>
        /// INGAME1 is the first member and so the enum's default value; an unset tutorial step
        /// reads as INGAME1.
        /// </summary>
        public enum TutorialStep
        {
            INGAME1,
            MENUS1,
            INGAME2,
            MENUS2,
            NONE
                
        }
        #region Properties

        public Guid UserGuid { get { return _userGuid; } set { _userGuid = value; } }
        public string Name { get { return _name; } set { _name = value; } }
        public int Fuel { get { return _fuel; } set { _fuel = value; } }
        public int Coins { get { return _coins; } set { _coins = value; } }
        /// <summary>
        /// Creates default settings on first read when none were loaded or a null was assigned, so
        /// callers never get null here.
        /// </summary>
        public UserSettings Settings { get { if (_settings == null) { _settings = new UserSettings(); }  return _settings; } set { _settings = value; } }
        public TutorialStep CurrentTutorial { get { return _currentTutorial; } set { _currentTutorial = value; } }
        public string CarModel { get { return _carModel; } set { _carModel = value; } }
        public Dictionary<string, CarInstance> BoughtCars { get { return _boughtCars; } set { _boughtCars = value; } }
        public List<int> TournamentsCompletedSteps { get { return _tournamentsCompletedSteps; } set { _tournamentsCompletedSteps = value; } }
        public DateTime LastRefillDate { get { return _lastRefillDate; } set { _lastRefillDate = value; } }
        public bool PendingMessageTournamentCompleted { get { return _pendingMessageTournamentCompleted; } set { _pendingMessageTournamentCompleted = value; } }
        public bool PendingMessageGameCompleted { get { return _pendingMessageGameCompleted; } set { _pendingMessageGameCompleted = value; } }
        public int RaceCounter { get { return _raceCounter; } set { _raceCounter = value; } }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts the tutorial at INGAME1, stamps the refill date with local time and creates empty
        /// collections so callers can add to them directly; the global parameters must be loaded
        /// first.
        /// </summary>
        public static User GetNewDefaultUser()
        {
            User user = new User();
            user._userGuid = Guid.NewGuid(); 
            user._name = DocumentManager.GlobalParameters.StartUserName;
            user._fuel = DocumentManager.GlobalParameters.StartFuel;
            user._coins = DocumentManager.GlobalParameters.StartCoins;
            user._settings = new UserSettings();
            user._currentTutorial = TutorialStep.INGAME1;
            user._carModel = DocumentManager.GlobalParameters.StartCarModel;
            user._lastRefillDate = System.DateTime.Now;
            user._pendingMessageTournamentCompleted = false;
            user._pendingMessageGameCompleted = false;
            user._boughtCars = new Dictionary<string, CarInstance>();
            user._tournamentsCompletedSteps = new List<int>(); 
            user._raceCounter = 0; 


            return user;
        }
        #endregion

    }
}
