using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Game.Documents;
using Game.Managers;
using UnityEngine;

namespace Game.Tests.Data
{
    /// <summary>
    /// The managers of the start scene on a fresh persistentDataPath, woken in the game's order; a restart on the
    /// same device; the temp sheets a past online fetch would have saved.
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
    }

    /// <summary>The spreadsheet web service on 127.0.0.1: the sheet named by the "sheet" query, or 404.</summary>
    public sealed class SheetServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public readonly string Url;

        public SheetServer(Dictionary<string, string> sheets)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    string sheet;
                    sheets.TryGetValue(context.Request.QueryString["sheet"] ?? "", out sheet);
                    context.Response.StatusCode = sheet == null ? 404 : 200;
                    byte[] body = Encoding.UTF8.GetBytes(sheet ?? "");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
        }

        public void Dispose() { _listener.Close(); }
    }
}
