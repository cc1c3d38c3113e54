/*
 * Loads the game's design data (global parameters, races, tournaments with their races, and car
 * classes with per-car upgrade sheets) from spreadsheet worksheets through one GoogleSpreadsheet
 * component, and exposes it through lookups and read-only lists. Every read first sets
 * gss.worksheetName, so the shared component only serves one sheet at a time, and online requests
 * are chained one after another through callbacks. Loading reads either the bundled resources copy
 * or the temp copy of each sheet, chosen by comparing their Version sheets, and falls back to
 * resources when a temp sheet fails to parse. Sheets load in a fixed order because later loaders
 * look up entries built by earlier ones.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using NiceJson;

using LabCave;
using TaldeNor.DesignPatterns;
using TaldeNor.Utils;
using Game.Documents;

namespace Game.Managers
{
    /// <summary>
    /// Awake creates every collection before the first load, so the lookups are usable as soon as
    /// the instance has awoken.
    /// </summary>
    public class DocumentManager : Singleton<DocumentManager>
    {
        /// <summary>
        /// Filled by reflection in LoadGlobalParameters: each sheet row names a public field and
        /// gives its value.
        /// </summary>
        private GlobalParameters _globalParameters;

        /// <summary>
        /// Keyed by ClassId and holds the same CarClass objects as _carClassesList, which keeps
        /// sheet row order for iteration.
        /// </summary>
        private Dictionary<string, CarClass> _carClassesDictionary;
        private List<CarClass> _carClassesList;

        /// <summary>
        /// Keyed by RaceId; TournamentRaces rows resolve their race through this dictionary.
        /// </summary>
        private Dictionary<string, Race> _racesDictionary;
        private List<Race> _racesList;

        /// <summary>
        /// A tournament's index in this list is the TournamentId that TournamentRaces rows refer
        /// to.
        /// </summary>
        private List<Tournament> _tournaments;

        /// <summary>
        /// Static shortcut through Instance, so it needs the singleton to exist.
        /// </summary>
        public static GlobalParameters GlobalParameters { get { return Instance._globalParameters; } }
        /// <summary>
        /// Read-only wrappers over the live lists: callers see later reloads but cannot add or
        /// remove entries.
        /// </summary>
        public IList<CarClass> CarClassesList { get { return _carClassesList.AsReadOnly(); } }
        public IList<Race> RacesList { get { return _racesList.AsReadOnly(); } }
        public IList<Tournament> TournamentsList { get { return _tournaments.AsReadOnly(); } }
        /// <summary>
        /// Raised when the online Version differs from the stored one, instead of refreshing the
        /// caches.
        /// </summary>
        public event Action OnShouldUpdateGame;

        /// <summary>
        /// Signature shared by all sheet loaders; data carries extra context, such as the car
        /// ClassId passed to LoadCar.
        /// </summary>
        delegate void TransformCacheToDocument(JsonArray jsonArray, object data = null);

        protected override void Awake()
        {
            base.Awake();

            // The loaders clear and fill these collections rather than allocate them, so they must
            // exist before LoadDocuments runs.
            _globalParameters = new GlobalParameters();

            _carClassesDictionary = new Dictionary<string, CarClass>();
            _carClassesList = new List<CarClass>();

            _racesDictionary = new Dictionary<string, Race>();
            _racesList = new List<Race>();

            _tournaments = new List<Tournament>();

            LoadDocuments();
        }

        /// <summary>
        /// With refreshCacheForDevelopment, every sheet is fetched online in sequence and only then
        /// loaded, and callback runs at the very end. Otherwise the existing caches load
        /// synchronously, a background update starts, and callback runs at once, before that update
        /// finishes, so newly fetched data is only used by a later load.
        /// </summary>
        public void LoadDocuments(bool refreshCacheForDevelopment = false, Action callback = null)
        {
            // One component on this GameObject is reused across calls.
            GoogleSpreadsheet gss = gameObject.GetComponent<GoogleSpreadsheet>();
            if (gss == null)
                gss = gameObject.AddComponent<GoogleSpreadsheet>();
            gss.webServiceUrl = Environment.GetEnvironmentVariable("SPREADSHEET_SERVICE_URL") ?? "https://script.google.com/macros/s/YOUR_SCRIPT_ID/exec";
            gss.spreadsheetId = "YOUR_SPREADSHEET_ID";

            gss.cache = true; // Local Temp Cache
            
            if (refreshCacheForDevelopment)
            {
                // Each nested request starts only after the previous one answers. UpdateCarsCaches
                // walks _carClassesList, which at this point still holds the car classes from the
                // previous load, so the per-car sheets fetched are the ones already known.
                UpdateCache(gss, "GlobalParameters", (a) => {
                    UpdateCache(gss, "Races", (d) => {
                        UpdateCache(gss, "Tournaments", (c) => {
                            UpdateCache(gss, "TournamentRaces", (b) => {
                                UpdateCache(gss, "Cars", (e) => {
                                    UpdateCarsCaches(gss, 0, () => {
                                        LoadAllDocumentsFromCache(gss);
                                        callback?.Invoke();
                                    });
                                });
                            });
                        });
                    });
                });
            }
            else
            {
                // First Load The Cache We Already Have
                LoadAllDocumentsFromCache(gss);

                // Then Update It For The Next Time, If Possible
                UpdateAllCaches(gss);

                callback?.Invoke();
            }
        }

        /// <summary>
        /// Returns null for an unknown id; a null id makes the dictionary throw.
        /// </summary>
        public CarClass GetCarClass(string carClassId)
        {
            CarClass cachedDocument = null;

            if (!_carClassesDictionary.TryGetValue(carClassId, out cachedDocument))
            {
                return null;
            }

            return cachedDocument;
        }

        /// <summary>
        /// Looks the race up by its RaceId and returns null when it is missing.
        /// </summary>
        public Race GetRace(string name)
        {
            Race race = null;

            if (_racesDictionary.TryGetValue(name, out race))
            {
                return race;
            }

            return null;
        }

        public void SetCurrentLanguage(string language)
        {

        }

        /// <summary>
        /// Hands the label to I2 Localization's term lookup.
        /// </summary>
        public string GetLocalizedString(string label)
        {
            return I2.Loc.LocalizationManager.GetTermTranslation(label);
        }

        /// <summary>
        /// Order matters: TournamentRaces needs races and tournaments already loaded, and the
        /// per-car loop needs the Cars sheet to have filled _carClassesList. Each car class has its
        /// own sheet named by its ClassId.
        /// </summary>
        void LoadAllDocumentsFromCache(GoogleSpreadsheet gss)
        {
            // Decided once here, so every sheet in this pass comes from the same source.
            bool loadFromResourcesCache = ShouldUseResourcesCache(gss);

            LoadFromCache(gss, loadFromResourcesCache, "GlobalParameters", LoadGlobalParameters);
            LoadFromCache(gss, loadFromResourcesCache, "Races", LoadRaces);
            LoadFromCache(gss, loadFromResourcesCache, "Tournaments", LoadTournaments);
            LoadFromCache(gss, loadFromResourcesCache, "TournamentRaces", LoadTournamentRaces);
            LoadFromCache(gss, loadFromResourcesCache, "Cars", LoadCarsList);
            
            foreach (var carClass in _carClassesList)
            {
                LoadFromCache(gss, loadFromResourcesCache, carClass.ClassId, LoadCar, carClass.ClassId);
            }
        }

        /// <summary>
        /// The caches are only refreshed when ShouldUpdateCacheOrNot finds the online Version equal
        /// to the stored one. Otherwise OnShouldUpdateGame is raised and nothing is fetched. The
        /// Version sheet is requested last, after all data sheets.
        /// </summary>
        void UpdateAllCaches(GoogleSpreadsheet gss, Action finishedUpdatingCallback = null)
        {
            ShouldUpdateCacheOrNot(gss,
                () => {
                    UpdateCache(gss, "GlobalParameters", (a) => {
                        UpdateCache(gss, "Races", (e) => {
                            UpdateCache(gss, "Tournaments", (d) => {
                                UpdateCache(gss, "TournamentRaces", (c) => {
                                    UpdateCache(gss, "Cars", (b) => {
                                        UpdateCarsCaches(gss, 0, () => {
                                            UpdateVersionCache(gss, finishedUpdatingCallback);                                                
                                        });
                                    });
                                });
                            });
                        });
                    });
                },
                () => {
                    OnShouldUpdateGame?.Invoke();
                });
        }

        /// <summary>
        /// Returns true when either copy of the Version sheet is missing or their first-row Value
        /// differs, so the temp cache is used only when it matches the bundled version. Example:
        /// resources "3" and temp "3" gives false (use temp); a missing temp copy gives true.
        /// </summary>
        bool ShouldUseResourcesCache(GoogleSpreadsheet gss)
        {
            gss.worksheetName = "Version";
            JsonArray jsonOfflineVersion = gss.GetResourcesData();
            JsonArray jsonTempVersion = gss.GetTempData();

            if (jsonOfflineVersion == null || jsonTempVersion == null)
            {                
                return true;
            }
            else
            {
                // Only the first row's Value column is compared, and it is read as a string here.
                string offlineVersion = (string)((JsonObject)jsonOfflineVersion[0])["Value"];
                string tempVersion = (string)((JsonObject)jsonTempVersion[0])["Value"];
                return offlineVersion != tempVersion;
            }
        }

        /// <summary>
        /// Fetches Version online and compares its first-row Value, read as int, with the offline
        /// copy. Equal values run callbackUpdateCache and different values run
        /// callbackDontUpdateCache. Neither runs if the online request never calls back.
        /// </summary>
        void ShouldUpdateCacheOrNot(GoogleSpreadsheet gss, Action callbackUpdateCache, Action callbackDontUpdateCache)
        {
            gss.worksheetName = "Version";
            gss.GetOnlineData((jsonArrayOnline) =>
            {
                JsonArray jsonArrayOffline = gss.GetOfflineData();

                int onlineVersion = (int)((JsonObject)jsonArrayOnline[0])["Value"];
                int offlineVersion = (int)((JsonObject)jsonArrayOffline[0])["Value"];

                if (onlineVersion == offlineVersion)
                {
                    callbackUpdateCache?.Invoke();
                }
                else {
                    callbackDontUpdateCache?.Invoke();
                }
            });
        }

        /// <summary>
        /// Requests the Version sheet online and then reports completion. It is called only after
        /// every data sheet has answered.
        /// </summary>
        void UpdateVersionCache(GoogleSpreadsheet gss, Action versionUpdatedCallback = null)
        {
            gss.worksheetName = "Version";
            gss.GetOnlineData((jsonArrayOnline) =>
            {                
                versionUpdatedCallback?.Invoke();
            });
        }

        /// <summary>
        /// Exceptions from the transformer are caught here. A temp-cache failure retries the same
        /// sheet from resources, and a resources failure only logs, keeping whatever the loader
        /// filled before it threw.
        /// </summary>
        void LoadFromCache(GoogleSpreadsheet gss, bool loadFromResourcesCache, string sheetName, TransformCacheToDocument transformer, object data = null)
        {
            gss.worksheetName = sheetName;
            JsonArray jsonArray;

            if (loadFromResourcesCache)
            {
                jsonArray = gss.GetResourcesData();

                try
                {
                    transformer(jsonArray, data);
                }
                catch (Exception e)
                {
                    Debug.LogError("DocumentManager: could not load the sheet " + sheetName + " (" + e.Message + ")");
                }
            }
            else
            {
                jsonArray = gss.GetTempData();

                try
                {
                    transformer(jsonArray, data);
                }
                catch (Exception e)
                {
                    // The retry passes loadFromResourcesCache as true, so the recursion stops
                    // after one level.
                    LoadFromCache(gss, true, sheetName, transformer, data);
                }
            }
        }

        /// <summary>
        /// The callback is how the chains in LoadDocuments and UpdateAllCaches move on to the next
        /// sheet.
        /// </summary>
        void UpdateCache(GoogleSpreadsheet gss, string sheetName, GoogleSpreadsheet.CallBack successCallback = null)
        {
            gss.worksheetName = sheetName;
            gss.GetOnlineData(successCallback);
        }

        /// <summary>
        /// Recursion through callbacks: each car sheet is requested only after the previous one
        /// answers, with i advancing by one. When i reaches the count, or the list is empty, the
        /// finished callback runs. Example: with 2 classes the calls go i=0, i=1, then i=2 invokes
        /// the callback.
        /// </summary>
        void UpdateCarsCaches(GoogleSpreadsheet gss, int i, Action finishedUpdatingCarsCacheCallback)
        {
            if (_carClassesList.Count > 0)
            {
                if (i < _carClassesList.Count)
                {
                    UpdateCache(gss, _carClassesList[i].ClassId, (a) => {
                        UpdateCarsCaches(gss, i + 1, finishedUpdatingCarsCacheCallback);
                    });
                }
                else
                {
                    finishedUpdatingCarsCacheCallback();
                }
            }
            else
            {
                finishedUpdatingCarsCacheCallback();
            }
        }

        /// <summary>
        /// Each row's Name picks a public field of GlobalParameters by reflection, and rows naming
        /// no field are ignored. The value's type comes from the text, not from the field: int
        /// first, then float, then bool, else the raw string. For example "3" sets an int, "0.5" a
        /// float and "true" a bool.
        /// </summary>
        void LoadGlobalParameters(JsonArray jsonArray, object data = null)
        {
            for (int i = 0; i < jsonArray.Count; ++i)
            {
                JsonObject entry = (JsonObject)jsonArray[i];
                string key = (string)entry["Name"];
                string valueStr = "666";

                try
                {
                    valueStr = (string)entry["Value"];

                    FieldInfo fieldInfo = _globalParameters.GetType().GetField(key);
                    if (fieldInfo != null)
                    {
                        int parsedInt;
                        if (int.TryParse(valueStr, out parsedInt))
                        {
                            fieldInfo.SetValue(_globalParameters, parsedInt);
                        }
                        else
                        {
                            float parsedFloat;
                            // Invariant culture makes "0.5" parse the same on devices whose locale
                            // uses a comma as the decimal separator.
                            if (float.TryParse(valueStr, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out parsedFloat))
                            {
                                fieldInfo.SetValue(_globalParameters, parsedFloat);
                            }
                            else
                            {
                                bool parsedBool;
                                if (bool.TryParse(valueStr, out parsedBool))
                                {
                                    fieldInfo.SetValue(_globalParameters, parsedBool);
                                }
                                else
                                {
                                    fieldInfo.SetValue(_globalParameters, valueStr);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Rebuilds both car collections from scratch; Upgrades are added per class later by
        /// LoadCar. A duplicate ClassId makes Dictionary.Add throw, which LoadFromCache catches,
        /// leaving only the rows before it loaded.
        /// </summary>
        void LoadCarsList(JsonArray jsonArray, object data = null)
        {
            _carClassesDictionary.Clear();
            _carClassesList.Clear();

            for (int i = 0; i < jsonArray.Count; ++i)
            {
                JsonObject entry = (JsonObject)jsonArray[i];

                string classId = (string)entry["ClassId"];

                CarClass carClass = new CarClass
                {
                    ClassId = classId,
                    DisplayName = (string)entry["DisplayName"]
                };

                _carClassesDictionary.Add(classId, carClass);
                _carClassesList.Add(carClass);
            }
        }

        /// <summary>
        /// Each row is one upgrade level. Rows with the same normalised Upgrade name are grouped,
        /// and level order follows row order. Example: rows "Engine", "engine", "Tires" give ENGINE
        /// with 2 levels and TIRES with 1. Unknown class ids are skipped, and Upgrades is replaced
        /// on every load.
        /// </summary>
        void LoadCar(JsonArray jsonArray, object carClassId = null)
        {
            CarClass carClass;
            if (!_carClassesDictionary.TryGetValue((string)carClassId, out carClass))
            {
                return;
            }

            carClass.Upgrades = new Dictionary<string, CarUpgrade>();

            for (int i = 0; i < jsonArray.Count; ++i)
            {
                JsonObject entry = (JsonObject)jsonArray[i];
                // The whole row is deserialized, so CarGameValues takes whichever columns match
                // its members.
                CarGameValues gameValues = JSON.Deserialize<CarGameValues>(entry.ToJsonString());

                CarUpgradeLevel carLevel = new CarUpgradeLevel
                {
                    Price = (int)entry["Price"],
                    GameValues = gameValues
                };

                string upgradeClassId = ParseStringToValidName((string)entry["Upgrade"]);
                CarUpgrade carUpgrade;
                if (!carClass.Upgrades.TryGetValue(upgradeClassId, out carUpgrade))
                {
                    carUpgrade = new CarUpgrade
                    {
                        ClassId = upgradeClassId,
                        Levels = new List<CarUpgradeLevel>()
                    };

                    carClass.Upgrades.Add(upgradeClassId, carUpgrade);
                }

                carUpgrade.Levels.Add(carLevel);
            }
        }

        /// <summary>
        /// Each row is deserialized whole into a Race keyed by RaceId. A duplicate RaceId throws in
        /// Add.
        /// </summary>
        void LoadRaces(JsonArray jsonArray, object data = null)
        {
            _racesDictionary.Clear();
            _racesList.Clear();

            for (int i = 0; i < jsonArray.Count; ++i)
            {
                JsonObject entry = (JsonObject)jsonArray[i];

                Race race = JSON.Deserialize<Race>(entry.ToJsonString());

                _racesDictionary.Add(race.RaceId, race);
                _racesList.Add(race);
            }
        }

        /// <summary>
        /// Creates tournaments with empty race lists in row order; LoadTournamentRaces must run
        /// afterwards to fill them.
        /// </summary>
        void LoadTournaments(JsonArray jsonArray, object data = null)
        {
            _tournaments.Clear();

            for (int i = 0; i < jsonArray.Count; ++i)
            {
                JsonObject entry = (JsonObject)jsonArray[i];

                Tournament tournament = new Tournament
                {
                    Name = (string)entry["TournamentName"],
                    RacesList = new List<TournamentRace>()
                };

                _tournaments.Add(tournament);
            }
        }

        /// <summary>
        /// Each tournament's races are cleared first so a reload does not append duplicates.
        /// TournamentId is used as a zero-based index into _tournaments, so it must match the
        /// tournament's row position; an out-of-range id throws, and LoadFromCache catches it. An
        /// unknown RaceId leaves Race null.
        /// </summary>
        void LoadTournamentRaces(JsonArray jsonArray, object data = null)
        {
            _tournaments.ForEach(t => t.RacesList.Clear());

            for (int i = 0; i < jsonArray.Count; ++i)
            {
                JsonObject entry = (JsonObject)jsonArray[i];
                int tournamentId = (int)entry["TournamentId"];

                TournamentRace tournamentRace = new TournamentRace();

                string raceId = (string)entry["RaceId"];
                Race race;
                if (_racesDictionary.TryGetValue(raceId, out race))
                {
                    tournamentRace.Race = race;
                }

                tournamentRace.Reward = (int)entry["Reward"];
                tournamentRace.FuelCost = (int)entry["FuelCost"];
                tournamentRace.UpgradesLimitHard = (int)entry["UpgradesLimitHard"];
                tournamentRace.UpgradesLimitMedium = (int)entry["UpgradesLimitMedium"];
                tournamentRace.UpgradesLimitEasy = (int)entry["UpgradesLimitEasy"];
                tournamentRace.EnemyOffsetImpossible = (int)entry["EnemyOffsetImpossible"];
                tournamentRace.EnemyOffsetHard = (int)entry["EnemyOffsetHard"];
                tournamentRace.EnemyOffsetMedium = (int)entry["EnemyOffsetMedium"];
                tournamentRace.EnemyOffsetEasy = (int)entry["EnemyOffsetEasy"];

                // The opponent is a new CarClass with only an id and a name, not the entry in
                // _carClassesDictionary, so it has no Upgrades.
                CarClass carClass = new CarClass
                {
                    ClassId = (string)entry["ClassId"],
                    DisplayName = (string)entry["DisplayName"]
                };

                tournamentRace.OpponentCar = carClass;

                // The AI parameters are deserialized from the same row's columns.
                CarAIParameters carAIParameters = JSON.Deserialize<CarAIParameters>(entry.ToJsonString());
                tournamentRace.OpponentCarAIParameters = carAIParameters;

                _tournaments[tournamentId].RacesList.Add(tournamentRace);
            }
        }

        /// <summary>
        /// Uppercases the text and removes every character other than A-Z, 0-9 and underscore, e.g.
        /// "Top speed-2" becomes "TOPSPEED2".
        /// </summary>
        string ParseStringToValidName(string originalString)
        {
            string result = originalString.ToUpper();
            
            var regex = new System.Text.RegularExpressions.Regex(@"[^A-Z0-9_]");
            result = regex.Replace(result, string.Empty);

            return result;
        }
    }
}
