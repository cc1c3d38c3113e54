/*
 * Keeps a single player's save record in memory and persists it to PlayerPrefs as encrypted JSON
 * under one key. The record holds fuel, coins, owned cars, settings, tutorial step and tournament
 * progress. Awake loads the record, or creates a default one, and then saves it. Start, and each
 * resume from pause, credit fuel for the time that has passed, and Update adds fuel every refill
 * interval. Most mutators change the record, save at once and then raise an event with the old and
 * new values. Tournament progress is a list of completed-race counts per tournament index, read
 * against DocumentManager's tournament list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Documents;
using TaldeNor.DesignPatterns;
using TaldeNor.Utils;
using UnityEngine;

namespace Game.Managers
{
    /// <summary>
    /// Singleton component whose properties all read through _userData, so they depend on Awake
    /// having run LoadPlayerData first.
    /// </summary>
    public class UserManager : Singleton<UserManager>
    {
        // Handlers & Events
        //////////////////////

        public delegate void CoinsChangeEventHandler(int oldValue, int newValue);

        /// <summary>
        /// For fuel, the old value is the fuel before the change and the new value is the result
        /// after clamping to MaxFuel.
        /// </summary>
        public delegate void FuelChangeEventHandler(int oldValue, int newValue);

        public delegate void TutorialFinishedEventHandler(User.TutorialStep stepFinished);

        public delegate void BuyCarSuccessEventHandler(CarInstance car);

        public delegate void TournamentCompletedEventHandler(int tournamentIndex, Tournament tournament);

        public delegate void GameCompletedEventHandler();


        /// <summary>
        /// Raised by ModifyCoins and ResetMoneyToStartValue, only after the record has been saved.
        /// </summary>
        public event CoinsChangeEventHandler OnCoinsChange;
        public event FuelChangeEventHandler OnFuelChange;
        public event TutorialFinishedEventHandler OnTutorialFinished;
        /// <summary>
        /// Raised only after the car has been added to BoughtCars and its price deducted.
        /// </summary>
        public event BuyCarSuccessEventHandler OnBuyCarSuccess;
        /// <summary>
        /// Raised when any tournament except the last one in DocumentManager's list reaches its
        /// race count; finishing the last one raises OnGameCompleted instead.
        /// </summary>
        public event TournamentCompletedEventHandler OnTournamentCompleted;
        public event GameCompletedEventHandler OnGameCompleted;



        // Variables
        ///////////////////////

        private const string PlayerPrefsKey = "YOUR_PLAYERPREFS_ENCRYPTION_KEY";
        /// <summary>
        /// PlayerPrefs key under which the whole encrypted record is stored as a single string.
        /// </summary>
        private const string PlayerPrefsUserData = "ud";


        /// <summary>
        /// The one live record; LoadPlayerData and ResetUser replace it whole, and SavePlayerData
        /// creates a default record when it is null.
        /// </summary>
        private User _userData;



        // Attributes
        //////////////////

        public int UserFuel
        {
            get { return _userData.Fuel; }
        }
        public int UserCoins
        {
            get { return _userData.Coins; }
        }
        public Guid UserGuid
        {
            get { return _userData.UserGuid; }
        }
        public CarInstance UserSelectedCarInstance
        {
            get
            {
                CarInstance carInstance;
                // When CarModel is not among the bought cars, a new unowned instance with an empty
                // owner Guid is built on every call. It is not stored in BoughtCars, so nothing
                // done to it reaches the save.
                if (!_userData.BoughtCars.TryGetValue(_userData.CarModel, out carInstance))
                {
                    carInstance = new CarInstance(DocumentManager.Instance.GetCarClass(_userData.CarModel), Guid.Empty);
                }
                return carInstance;
            }
        }
        public bool UserSettingsSound
        {
            get { return _userData.Settings.Sound; }
            set
            {
                _userData.Settings.Sound = value;
                // Each settings setter saves at once, so a single toggle is persisted immediately.
                SavePlayerData();
            }
        }
        public bool UserSettingsMusic
        {
            get { return _userData.Settings.Music; }
            set
            {
                _userData.Settings.Music = value;
                SavePlayerData();
            }
        }
        public bool UserSettingsNotifications
        {
            get { return _userData.Settings.Notifications; }
            set
            {
                _userData.Settings.Notifications = value;
                SavePlayerData();
            }
        }

        public User.TutorialStep CurrentTutorial
        {
            get { return _userData.CurrentTutorial; }
            // Unlike the other setters, this one does not save; the step is written only by the
            // next call that saves.
            set { _userData.CurrentTutorial = value; }
        }

        public string UserCarModel
        {
            get { return _userData.CarModel; }
            set
            {
                _userData.CarModel = value;
                SavePlayerData();
            }
        }
        public DateTime UserLastRefillDate
        {
            get { return _userData.LastRefillDate; }
        }

        public bool UserPendingMessageTournamentCompleted
        {
            get { return _userData.PendingMessageTournamentCompleted; }
            set
            {
                _userData.PendingMessageTournamentCompleted = value;
                SavePlayerData();
            }
        }
        public bool UserPendingMessageGameCompleted
        {
            get { return _userData.PendingMessageGameCompleted; }
            set
            {
                _userData.PendingMessageGameCompleted = value;
                SavePlayerData();
            }
        }

        public Dictionary<string, CarInstance> UserBoughtCars
        {
            // Returns the live dictionary, so a caller that edits it changes the record without a
            // save.
            get { return _userData.BoughtCars; }
        }

        public int UserProgress
        {
            get
            {
                // Sums the completed-race counts of every tournament; for example, [3, 1] gives 4.
                var result = 0;
                foreach (var completedStep in _userData.TournamentsCompletedSteps)
                {
                    result += completedStep;
                }
                return result;
            }
        }
        public int RaceCounter
        {
            get { return _userData.RaceCounter; }
            set
            {
                _userData.RaceCounter = value;
                SavePlayerData();
            }
        }

        // Initialize
        /////////////////////////

        protected override void Awake()
        {
            base.Awake();
            // Loading and then saving rewrites the stored blob even when the load succeeded.
            LoadPlayerData();
            SavePlayerData();
        }

        protected void Start()
        {
            // Runs after Awake has loaded the record, and credits fuel for the time the app was
            // closed.
            CheckOfflineRefill();
        }

        private void OnApplicationPause(bool paused)
        {
            // Only a resume (paused == false) triggers the catch-up; pausing does nothing.
            if (!paused)
            {
                CheckOfflineRefill();
            }
        }

        // Update
        /////////////////////////

        protected void Update()
        {
            // Once MinutesBetweenFuelRefill minutes have passed, NumFuelPerRefill units are tried.
            // The timer resets only when at least one unit was added, so at MaxFuel the check
            // passes on every frame and changes nothing.
            if ((DateTime.Now - _userData.LastRefillDate).TotalMinutes >= DocumentManager.GlobalParameters.MinutesBetweenFuelRefill)
            {
                if (TryRefillFuel(DocumentManager.GlobalParameters.NumFuelPerRefill))
                {
                    ResetLastRefillDate();
                    SavePlayerData();
                }
            }
        }



        // Public Methods
        //////////////////////////


        public void ResetUser()
        {
            // Replaces the whole record with defaults, and no events are raised for the changed
            // values.
            _userData = User.GetNewDefaultUser();
            SavePlayerData();
        }

        // FUEL
        public bool TryRefillFuel(int numFuel)
        {
            var fuelCount = 0;
            // Adds fuel one unit at a time and skips a unit once MaxFuel is reached. For example,
            // with fuel 3, MaxFuel 5 and numFuel 4, it adds 2 units, reports "Refill" with 2 and
            // returns true. Each unit saves and raises OnFuelChange on its own.
            for (var i = 0; i < numFuel; i++)
            {
                if (_userData.Fuel < DocumentManager.GlobalParameters.MaxFuel && TryModifyFuel(1))
                {
                    fuelCount++;
                }
            }
            if (fuelCount > 0)
            {
                AnalyticsManager.Instance.SendEventFuelBalance("Refill", fuelCount);
                return true;
            }
            return false;
        }
        public bool TryModifyFuel(int amount)
        {
            // Rejects only changes that would go below zero; gains are clamped to MaxFuel rather
            // than refused.
            if (_userData.Fuel + amount >= 0)
            {
                var prevFuel = _userData.Fuel;
                _userData.Fuel = Mathf.Clamp(_userData.Fuel + amount, 0, DocumentManager.GlobalParameters.MaxFuel);
                // Spending from a full tank restarts the refill timer, so the first unit comes
                // back one full interval after fuel drops below max. For example, 5/5 spent by 1
                // gives 4, with LastRefillDate set to now.
                if (amount < 0 && prevFuel == DocumentManager.GlobalParameters.MaxFuel)
                {
                    ResetLastRefillDate();
                }

                SavePlayerData();

                if (OnFuelChange != null)
                {
                    OnFuelChange(prevFuel, _userData.Fuel);
                }
                return true;
            }
            return false;
        }

        // MONEY
        public bool ModifyCoins(int amount)
        {
            // Coins have no upper bound; a change is refused only if the balance would go
            // negative.
            if (_userData.Coins + amount >= 0)
            {
                _userData.Coins = _userData.Coins + amount;

                SavePlayerData();

                if (OnCoinsChange != null)
                {
                    // The old value is rebuilt as new minus amount, which is exact because no
                    // clamping happens.
                    OnCoinsChange(_userData.Coins - amount, _userData.Coins);
                }
                return true;
            }
            return false;
        }

        public void ResetMoneyToStartValue()
        {
            var prevCoins = _userData.Coins;
            // Sets coins to StartCoins outright, whatever the current balance.
            _userData.Coins = DocumentManager.GlobalParameters.StartCoins;
            SavePlayerData();
            if (OnCoinsChange != null)
            {
                OnCoinsChange(prevCoins, _userData.Coins);
            }
        }

        // CARS
        public bool TryToBuyCar(CarInstance carInstance)
        {
            var carPrice = carInstance.CarClass.GetCarPrice();
            // A price equal to the balance is allowed and leaves 0 coins.
            if (carPrice > UserCoins)
            {
                return false;
            }

            carInstance.OwnerGUID = _userData.UserGuid;
            // Dictionary.Add throws if this car class is already owned, and that happens before
            // any coins are taken.
            _userData.BoughtCars.Add(carInstance.CarClassId, carInstance);
            // ModifyCoins saves the record, and that save also writes the car just added.
            ModifyCoins(-carPrice);
            AnalyticsManager.Instance.SendEventCoinsBalance("BuyCar_" + carInstance.CarClassId, -carPrice);

            if (OnBuyCarSuccess != null)
            {
                OnBuyCarSuccess(carInstance);
            }

            return true;
        }
        public bool TryToBuyUpgrade(CarInstance carInstance, string upgradeName)
        {
            if (_userData.BoughtCars.ContainsKey(carInstance.CarClassId) == false)
            {
                return false;
            }
            var price = carInstance.GetUpgradeNextLevelPrice(upgradeName);
            // A negative next-level price is treated as a refusal before any coins are touched.
            if (price < 0)
            {
                return false;
            }
            // Coins are taken first. If the upgrade then fails, they are refunded, which raises a
            // second OnCoinsChange.
            if (ModifyCoins(-price) == false)
            {
                return false;
            }
            if (carInstance.TryToImproveUpgrade(upgradeName) == false)
            {
                ModifyCoins(price);
                return false;
            }
            AnalyticsManager.Instance.SendEventCoinsBalance("BuyUpgrade", -price);
            SavePlayerData();
            return true;
        }
        public void ResetBoughtCars()
        {
            if (_userData.BoughtCars != null)
            {
                // Clears the old dictionary as well as replacing it, so any holder of the previous
                // reference from UserBoughtCars sees it empty.
                _userData.BoughtCars.Clear();
            }
            _userData.BoughtCars = new Dictionary<string, CarInstance>();
            SavePlayerData();
        }

        // TOURNAMENT / SINGLE
        public void CompleteTournamentRace(int tournamentNumber)
        {
            if (_userData.TournamentsCompletedSteps == null)
            {
                _userData.TournamentsCompletedSteps = new List<int>();
            }

            // Pads the list with zeros up to the index and then increments it. For example, [5]
            // with tournamentNumber 1 becomes [5, 0] and then [5, 1].
            while (_userData.TournamentsCompletedSteps.Count <= tournamentNumber)
            {
                _userData.TournamentsCompletedSteps.Add(0);
            }

            _userData.TournamentsCompletedSteps[tournamentNumber]++;

            if (_userData.TournamentsCompletedSteps[tournamentNumber] >= DocumentManager.Instance.TournamentsList[tournamentNumber].RacesList.Count)
            {
                // Ended, go to next tournament or finish the game
                if (tournamentNumber < (DocumentManager.Instance.TournamentsList.Count - 1))
                {
                    // When the finished tournament is the last entry, a 0 is appended, so the next
                    // tournament is included in the progress scans.
                    if (_userData.TournamentsCompletedSteps.Count == tournamentNumber + 1)
                    {
                        _userData.TournamentsCompletedSteps.Add(0);
                    }

                    if (OnTournamentCompleted != null)
                    {
                        OnTournamentCompleted(tournamentNumber, DocumentManager.Instance.TournamentsList[tournamentNumber]);
                    }
                }
                else
                {
                    if (OnGameCompleted != null)
                    {
                        OnGameCompleted();
                    }
                }
            }

            // Saving comes after the events, so handlers see the updated in-memory record before
            // it is written.
            SavePlayerData();
        }
        public void ClearLastTournamentRace(int tournamentNumber)
        {
            if (_userData.TournamentsCompletedSteps == null)
            {
                _userData.TournamentsCompletedSteps = new List<int>();
            }

            while (_userData.TournamentsCompletedSteps.Count <= tournamentNumber)
            {
                _userData.TournamentsCompletedSteps.Add(0);
            }

            // Decrements this tournament's count. When it is already 0, the previous tournament's
            // count is decremented instead; for example, [3, 0] cleared at 1 gives [2, 0].
            if (_userData.TournamentsCompletedSteps[tournamentNumber] > 0)
            {
                _userData.TournamentsCompletedSteps[tournamentNumber]--;
            }
            else if(tournamentNumber > 0)
            {
                _userData.TournamentsCompletedSteps[tournamentNumber - 1]--;
            }

            SavePlayerData();
        }

        public int GetCurrentTournamentIndex()
        {
            if (_userData.TournamentsCompletedSteps == null || _userData.TournamentsCompletedSteps.Count == 0)
            {
                return 0;
            }

            int i;
            // Returns the first tournament with fewer completed races than it has races. When
            // every entry is complete, the result is Count; for example, [3, 3] with three-race
            // tournaments gives 2.
            for (i = 0; i < _userData.TournamentsCompletedSteps.Count; i++)
            {
                if (_userData.TournamentsCompletedSteps[i] < DocumentManager.Instance.TournamentsList[i].RacesList.Count)
                {
                    return i;
                }
            }
            return i;
        }
        public TournamentRace GetCurrentTournamentRace()
        {
            if (_userData.TournamentsCompletedSteps == null || _userData.TournamentsCompletedSteps.Count == 0)
            {
                return DocumentManager.Instance.TournamentsList[0].RacesList[0];
            }

            // Uses the same scan, and the completed count doubles as the index of the next race to
            // run. Null means every listed tournament is complete.
            for (var i = 0; i < _userData.TournamentsCompletedSteps.Count; i++)
            {
                if (_userData.TournamentsCompletedSteps[i] < DocumentManager.Instance.TournamentsList[i].RacesList.Count)
                {
                    return DocumentManager.Instance.TournamentsList[i].RacesList[_userData.TournamentsCompletedSteps[i]];
                }
            }

            return null;
        }
        public int GetCurrentTournamentRaceIndex()
        {
            if (_userData.TournamentsCompletedSteps == null || _userData.TournamentsCompletedSteps.Count == 0)
            {
                return 0;
            }

            for (var i = 0; i < _userData.TournamentsCompletedSteps.Count; i++)
            {
                if (_userData.TournamentsCompletedSteps[i] < DocumentManager.Instance.TournamentsList[i].RacesList.Count)
                {
                    return _userData.TournamentsCompletedSteps[i];
                }
            }

            // -1 mirrors the null result of GetCurrentTournamentRace when no unfinished tournament
            // is found.
            return -1;
        }

        public int GetCurrentTournamentRaceDifficulty()
        {
            var tr = GetCurrentTournamentRace();
            if (tr == null)
            {
                return -1;
            }
            // Difficulty is measured against the selected car, which may be the unowned fallback
            // instance.
            return tr.GetDifficulty(UserSelectedCarInstance);
        }

        public int GetTournamentHighestCompletedRace(int tournamentNumber)
        {
            if (_userData.TournamentsCompletedSteps == null || _userData.TournamentsCompletedSteps.Count == 0)
            {
                return 0;
            }

            // An index past the list means no progress and returns 0.
            if (tournamentNumber >= _userData.TournamentsCompletedSteps.Count)
            {
                return 0;
            }
            return _userData.TournamentsCompletedSteps[tournamentNumber];
        }

        // TUTORIALS
        public void CurrentTutorialFinished()
        {
            // The event fires before the step advances, so handlers receive the step that just
            // finished.
            if (OnTutorialFinished != null)
            {
                OnTutorialFinished(_userData.CurrentTutorial);
            }

            if (_userData.CurrentTutorial == User.TutorialStep.MENUS2)
            {
                _userData.CurrentTutorial = User.TutorialStep.NONE;
            }
            else
            {
                // Assume they are in order
                _userData.CurrentTutorial = (User.TutorialStep)((int)_userData.CurrentTutorial + 1);
            }
            SavePlayerData();
        }

        // DateTime for refilling full in X minutes...
        public DateTime GetDateTimeForCompleteFuelRefill()
        {
            if (_userData.Fuel >= DocumentManager.GlobalParameters.MaxFuel)
            {
                return Singleton<UserManager>.Instance.UserLastRefillDate;
            }

            // Full time is the last refill plus one interval per missing unit. For example, with
            // MaxFuel 5, fuel 2 and 10 minutes per unit, the result is LastRefillDate plus 30
            // minutes.
            var numNewFuel = DocumentManager.GlobalParameters.MaxFuel - _userData.Fuel;
            return Singleton<UserManager>.Instance.UserLastRefillDate
                .AddMinutes(numNewFuel * DocumentManager.GlobalParameters.MinutesBetweenFuelRefill);

        }

        // Remaining time span for refilling X fuel
        public TimeSpan GetTimeSpanForCompleteFuelRefill()
        {
            if (_userData.Fuel >= DocumentManager.GlobalParameters.MaxFuel)
            {
                // When fuel is full, the result is zero or negative, because LastRefillDate is now
                // or in the past.
                return Singleton<UserManager>.Instance.UserLastRefillDate - DateTime.Now;
            }

            var nextFillDate = GetDateTimeForCompleteFuelRefill();

            return nextFillDate - DateTime.Now;

        }

        // PRIVATE
        ////////////////



        private void LoadPlayerData()
        {
            var loadedCorrectly = false;
            try
            {
                string encryptedJson = PlayerPrefs.GetString(PlayerPrefsUserData, string.Empty);
                // An absent key yields the empty default, which skips decryption and falls through
                // to creating a new record.
                if (!string.IsNullOrEmpty(encryptedJson))
                {
                    var decryptedJson = StringEncryption.Decrypt(encryptedJson, PlayerPrefsKey);
                    _userData = JSON.Deserialize<User>(decryptedJson);
                    loadedCorrectly = true;
                }
            }
            catch (Exception)
            {
            }
            
            // A failure in decryption or deserialization leaves loadedCorrectly false, so a
            // default record replaces the stored one and is saved over it.
            if (!loadedCorrectly)
            {
                // Create new!!
                _userData = User.GetNewDefaultUser();
                SavePlayerData();
            }
        }

        private void SavePlayerData()
        {
            try
            {
                // Saving never writes a null record; any exception from serializing or encrypting
                // is swallowed, so a failed save gives no signal.
                if (_userData == null)
                {
                    _userData = User.GetNewDefaultUser();
                }

                PlayerPrefs.SetString(PlayerPrefsUserData,
                StringEncryption.Encrypt(JSON.Serialize(_userData, false, false), PlayerPrefsKey));
            }
            catch (Exception)
            {
            }
        }

        private void ResetLastRefillDate()
        {
            // Uses local time, matching the DateTime.Now comparisons in Update and
            // CheckOfflineRefill.
            _userData.LastRefillDate = DateTime.Now;
        }



        private void CheckOfflineRefill()
        {
            float minutesPerFuel = DocumentManager.GlobalParameters.MinutesBetweenFuelRefill;
            // A minimum of one minute keeps the loop below from stepping by zero, which would
            // never end.
            if (minutesPerFuel < 1f)
            {
                minutesPerFuel = 1f;
            }

            var fuelAmount = 0;

            // Moves LastRefillDate forward in whole intervals and keeps the leftover part of an
            // interval. For example, at 10 minutes per unit and 35 minutes elapsed, it takes 3
            // steps, moves the date forward 30 minutes and owes 3 × NumFuelPerRefill units.
            while (_userData.LastRefillDate.AddMinutes(minutesPerFuel) < DateTime.Now)
            {
                _userData.LastRefillDate = _userData.LastRefillDate.AddMinutes(minutesPerFuel);
                fuelAmount += DocumentManager.GlobalParameters.NumFuelPerRefill;
            }

            // TryRefillFuel caps the total at MaxFuel. Because fuel only rises here, the timer is
            // not reset again.
            TryRefillFuel(fuelAmount);
        }
    }
}
