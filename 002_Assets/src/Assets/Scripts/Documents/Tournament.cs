/*
 * Defines a tournament as a named list of TournamentRace entries, and TournamentRace as a race
 * plus reward, fuel cost and opponent car. Random races come from GetRandom, which filters
 * DocumentManager's race list by the user's progress and keeps the chosen index so the same race
 * can be rebuilt later from that index. For tournament races, GenerateTournamentOpponent compares
 * the user's total upgrade level against three ascending limits, replaces the opponent's upgrades
 * with one offset "base" upgrade and writes the chosen difficulty into the Race. GetDifficulty
 * applies the same limits without side effects.
 */
using Game.Managers;
using TaldeNor.DesignPatterns;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;


namespace Game.Documents
{
    public class Tournament
    {
        #region Constructor
        public Tournament()
        {
        }
        #endregion

        #region Properties
        public string Name { get; set; }
        public List<TournamentRace> RacesList { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns null for an index at or past the end; a negative index still throws from the
        /// List indexer, and a null RacesList throws.
        /// </summary>
        public TournamentRace GetTournamentRace(int raceNumber)
        {
            if (raceNumber >= RacesList.Count)
            {
                return null;
            }
            return RacesList[raceNumber];
        }

        public override string ToString()
        {
            string s = string.Empty;
            s += "TournamentName: " + Name + "\n";
            foreach (var tournamentRace in RacesList)
            {
                s += tournamentRace.ToString();
            }
            return s;
        }
        #endregion
    }

    [Serializable]
    public class TournamentRace
    {
        #region Private Members
        /// <summary>
        /// The parameterless constructor keeps these defaults (tournament true, index -1), while
        /// both other constructors default isTournament to false.
        /// </summary>
        private bool _isTournament = true;
        private int _randomIndex = -1;
        #endregion

        #region Constructor
        public TournamentRace()
        {
        }

        public TournamentRace(Race race, int reward, int fuelCost = 0, CarClass opponentCar = null, bool isTournament = false, int randomIndex = -1)
        {
            Race = race;
            Reward = reward;
            FuelCost = fuelCost;
            OpponentCar = opponentCar;

            _isTournament = isTournament;
            _randomIndex = randomIndex;
        }

        /// <summary>
        /// Looks up the Race by name through DocumentManager, so the manager must be ready before
        /// this constructor runs.
        /// </summary>
        public TournamentRace(string raceName, int reward, int fuelCost, CarClass opponentCar, bool isTournament = false, int randomIndex = -1)
        {
            Race = Singleton<DocumentManager>.Instance.GetRace(raceName);
            Reward = reward;
            FuelCost = fuelCost;
            OpponentCar = opponentCar;

            _isTournament = isTournament;
            _randomIndex = randomIndex;
        }
        #endregion

        #region Properties
        public Race Race { get; set; }
        public int Reward { get; set; }
        public int FuelCost { get; set; }
        public CarClass OpponentCar { get; set; }

        public int UpgradesLimitHard { get; set; }
        public int UpgradesLimitMedium { get; set; }
        public int UpgradesLimitEasy { get; set; }

        public int EnemyOffsetImpossible { get; set; }
        public int EnemyOffsetHard { get; set; }
        public int EnemyOffsetMedium { get; set; }
        public int EnemyOffsetEasy { get; set; }

        public CarAIParameters OpponentCarAIParameters { get; set; }
        #endregion

        #region Read-only Properties
        public bool IsTournament { get { return _isTournament; } }
        public int RandomIndex { get { return _randomIndex; } }
        #endregion

        #region Public Methods
        /// <summary>
        /// Throws if Race or OpponentCar is null.
        /// </summary>
        public override string ToString()
        {
            string s = string.Empty;
            s += "Race: [" + Race.ToString() + "]\n";
            s += "Reward: " + Reward + "\n";
            s += "FuelCost: " + FuelCost + "\n";
            s += "OpponentCar: " + OpponentCar.ToString() + "\n";
            return s;
        }
        #endregion

        #region Static methods

        /// <summary>
        /// UnityEngine.Random.Range with ints excludes the upper bound, so the index is in [0,
        /// Count); with no eligible races it returns 0 and the indexer throws.
        /// </summary>
        public static TournamentRace GetRandom(int reward, int fuelCost, CarClass opponentCar)
        {
            List<Race> availableRaces = GetAvailableRandomRaces();
            int randomIndex = UnityEngine.Random.Range(0, availableRaces.Count);
            Race race = availableRaces[randomIndex];
            return new TournamentRace(race, reward, fuelCost, opponentCar, false, randomIndex);
        }
        /// <summary>
        /// Rebuilds the filtered list and reuses a stored index, so it yields the same race only if
        /// user progress and the race list are unchanged since the index was drawn; otherwise it
        /// returns a different race or throws.
        /// </summary>
        public static TournamentRace GetRandom(int randomIndex, int reward, int fuelCost, CarClass opponentCar)
        {
            List<Race> availableRaces = GetAvailableRandomRaces();
            Race race = availableRaces[randomIndex];
            return new TournamentRace(race, reward, fuelCost, opponentCar, false, randomIndex);

        }
        #endregion

        #region Public Methods (tournament only)

        /// <summary>
        /// The first limit the total upgrade level falls below picks the tier, so the limits must
        /// ascend Hard &lt; Medium &lt; Easy. Example: limits 10, 20, 30 and a total of 25 pass the
        /// first two checks, fall below 30, and give difficulty 1 with EnemyOffsetMedium. Each
        /// tier's offset is one step harder than its limit name.
        /// </summary>
        public void GenerateTournamentOpponent(CarInstance userCar)
        {
            int totalUpgradesLevel = userCar.GetTotalUpgradesLevel();

            CarGameValues carGameValues = userCar.GetCarGameValuesWithCurrentUpgrades();
            int newDifficulty;
            int newOffset;
            if (totalUpgradesLevel < UpgradesLimitHard)
            {
                newDifficulty = 3;
                newOffset = EnemyOffsetImpossible;
            }
            else if (totalUpgradesLevel < UpgradesLimitMedium)
            {
                newDifficulty = 2;
                newOffset = EnemyOffsetHard;
            }
            else if (totalUpgradesLevel < UpgradesLimitEasy)
            {
                newDifficulty = 1;
                newOffset = EnemyOffsetMedium;
            }
            else
            {
                newDifficulty = 0;
                newOffset = EnemyOffsetEasy;
            }

            // The opponent gets the user's current values shifted by the offset, wrapped in one
            // level of one upgrade keyed "base".
            CarGameValues newGameValues = carGameValues.GetNewCarGameValuesWithOffset(newOffset);
            CarUpgradeLevel newCarUpgradeLevel = new CarUpgradeLevel();
            newCarUpgradeLevel.GameValues = newGameValues;
            CarUpgrade newCarUpgrade = new CarUpgrade();
            newCarUpgrade.ClassId = "base";
            newCarUpgrade.Levels = new List<CarUpgradeLevel>();
            newCarUpgrade.Levels.Add(newCarUpgradeLevel);

            // Replaces any upgrades the opponent car already had, so the offset values are the
            // only ones left.
            OpponentCar.Upgrades = new Dictionary<string, CarUpgrade>();
            OpponentCar.Upgrades.Add(newCarUpgrade.ClassId, newCarUpgrade);
            // Writes into the referenced Race object, so any other holder of that same instance
            // sees the new difficulty.
            Race.Difficulty = newDifficulty; 
        }

        /// <summary>
        /// Uses the same thresholds as GenerateTournamentOpponent, so both must change together.
        /// </summary>
        public int GetDifficulty(CarInstance userCar)
        {
            int totalUpgradesLevel = userCar.GetTotalUpgradesLevel();

            if (totalUpgradesLevel < UpgradesLimitHard)
            {
                return 3; 
            }
            if (totalUpgradesLevel < UpgradesLimitMedium)
            {
                return 2;
            }
            if (totalUpgradesLevel < UpgradesLimitEasy)
            {
                return 1; 
            }

            return 0; 
        }

        #endregion


        #region Private methods
        /// <summary>
        /// MinProgress is inclusive and MaxProgress exclusive: a race with 2 and 5 qualifies for
        /// progress 2, 3 and 4. The result keeps DocumentManager's order, which stored random
        /// indices rely on.
        /// </summary>
        private static List<Race> GetAvailableRandomRaces()
        {
            int userProgress = Singleton<UserManager>.Instance.UserProgress;
            List<Race> allAvailableRaces = new List<Race>();
            foreach (var race in Singleton<DocumentManager>.Instance.RacesList)
            {
                if (userProgress >= race.MinProgress && userProgress < race.MaxProgress)
                {
                    allAvailableRaces.Add(race);
                }
            }
            return allAvailableRaces;
        }
        #endregion
    }

}
