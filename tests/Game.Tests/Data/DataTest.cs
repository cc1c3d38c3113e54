using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Game.Documents;
using Game.Managers;
using SpreadsheetService;
using UnityEngine;

namespace Game.Tests.Data
{
    /// <summary>
    /// The managers of the start scene on a fresh persistentDataPath, woken in the game's order; a restart on the
    /// same device; the temp sheets a past online fetch would have saved; the spreadsheet service that serves them.
    /// </summary>
    public abstract class DataTest : EngineTest
    {
        protected static DocumentManager Documents { get { return DocumentManager.Instance; } }

        protected static UserManager Users { get { return UserManager.Instance; } }

        /// <summary>The profile UserManager keeps (it has no member that sets the last refill date).</summary>
        protected static User Profile { get { return GetField<User>(UserManager.Instance, "_userData"); } }

        protected void StartGame()
        {
            GoogleAnalytics.Hits.Clear();
            LocalNotifications.Scheduled.Clear();
            Create<DocumentManager>();
            Create<UserManager>();
            Create<AnalyticsManager>();
        }

        /// <summary>The player quits (PlayerPrefs written) and starts the game again.</summary>
        protected void RestartGame()
        {
            Host.Quit();
            Host.Reset();
            ForgetSingletons();
            StartGame();
        }

        /// <summary>Runs frames until the condition holds, letting real time pass for the web requests (ten seconds at most).</summary>
        protected static bool RunUntilAnswered(Func<bool> condition)
        {
            return Host.RunUntil(() => condition() || Sleep(), 1000);
        }

        private static bool Sleep()
        {
            Thread.Sleep(10);
            return false;
        }

        protected static string ShippedSheet(string sheet) { return Resources.Load<TextAsset>("Spreadsheets/" + sheet).text; }

        protected string TempSheetPath(string sheet) { return Path.Combine(DataPath, "Spreadsheets", sheet + ".json"); }

        protected void WriteTempSheet(string sheet, string json)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(TempSheetPath(sheet)));
            File.WriteAllText(TempSheetPath(sheet), json);
        }

        /// <summary>The spreadsheet service's stand-in serving those sheets (no file for a null text), the game's setting pointed at it.</summary>
        protected SheetService Serve(Dictionary<string, string> sheets)
        {
            string folder = Path.Combine(DataPath, "Served");
            Directory.CreateDirectory(folder);
            foreach (KeyValuePair<string, string> sheet in sheets.Where(s => s.Value != null))
                File.WriteAllText(Path.Combine(folder, sheet.Key + ".json"), sheet.Value);
            var service = new SheetService(folder);
            Environment.SetEnvironmentVariable("SPREADSHEET_SERVICE_URL", service.Url);
            return service;
        }
    }
}
