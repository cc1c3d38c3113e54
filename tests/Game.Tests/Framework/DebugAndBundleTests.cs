using System.Collections.Generic;
using System.IO;
using System.Linq;
using TaldeNor.Debug;
using TaldeNor.Instancing;
using UnityEngine;
using Xunit;

namespace Game.Tests.Framework
{
    public class DebugAndBundleTests : FrameworkTest
    {
        private static IEnumerable<string> Texts(IEnumerable<LogEntry> entries) { return entries.Select(e => e.Channel + ": " + e.Text); }

        [Fact]
        public void TheDebugLogKeepsAnEntryPerMessageOnItsChannelAndTheEnginesLinesOnTheDefaultOne()
        {
            AlleTroDebug.Init();
            UnityEngine.Debug.Log("before any channel");
            AlleTroDebug.RegisterChannel(AlleTroDebug.ChnScreen, Color.cyan);

            AlleTroDebug.Log("menu shown", AlleTroDebug.ChnScreen);
            AlleTroDebug.LogWarning("slow load", AlleTroDebug.ChnScreen);
            UnityEngine.Debug.Log("from the engine");

            Assert.Equal(new[] { "SCREEN: menu shown", "SCREEN: slow load", "DEFAULT: from the engine" }, Texts(AlleTroDebug.Entries));
            Assert.Equal(LogType.Warning, AlleTroDebug.GetLogEntry(1).LogType);
            Assert.Single(Log, line => line.StartsWith("Log: ") && line.Contains("[SCREEN]") && line.EndsWith("menu shown"));
            Assert.Single(Log, line => line.StartsWith("Error: AlleTroDebug no inicializado"));
            var channels = new Dictionary<string, Color>();
            List<LogEntry> normal = AlleTroDebug.GetLogEntries(0, 10, true, false, false, false, false, ref channels);
            Assert.Equal(new[] { "SCREEN: menu shown", "DEFAULT: from the engine" }, Texts(normal));
            Assert.Equal(new[] { AlleTroDebug.ChnScreen }, channels.Keys);
            Assert.Equal(Color.cyan, channels[AlleTroDebug.ChnScreen]);
        }

        [Fact]
        public void LogEntriesAreReadFromTheirStartIndexLeavingOutExcludedChannels()
        {
            AlleTroDebug.Init();
            AlleTroDebug.RegisterChannel(AlleTroDebug.ChnInput, Color.green);
            foreach (string text in new[] { "a", "b", "c", "d", "e" })
                AlleTroDebug.Log(text, text == "d" ? AlleTroDebug.ChnInput : AlleTroDebug.ChnDefault);

            var channels = new Dictionary<string, Color>();
            List<LogEntry> page = AlleTroDebug.GetLogEntries(2, 4, true, true, true, true, true, ref channels, AlleTroDebug.ChnInput);

            Assert.Equal(new[] { "DEFAULT: c", "DEFAULT: e" }, Texts(page));
        }

        [Fact]
        public void AnAssetIsLoadedFromABundleDownloadedFromItsAddress()
        {
            string folder = Directory.CreateDirectory(Path.Combine(DataPath, "bundles", "cars")).FullName;
            File.WriteAllText(Path.Combine(folder, "carC.json"), "{\"Id\":\"carC\"}");
            AssetBundleManager bundles = Create<AssetBundleManager>();
            bundles.AddAssetBundle("cars", "file://" + folder, new Hash128("1"), true);

            Assert.True(Host.RunUntil(() => bundles.HasAssetBundle("cars"), 10));
            Assert.Equal("{\"Id\":\"carC\"}", bundles.LoadAsset<TextAsset>("cars", "carC").text);
            Assert.True(bundles.CheckAssetBundleInCache("cars"));
            Assert.Equal(0, bundles.DownloadCount);

            AssetBundleAsync request = bundles.LoadAssetAsync<TextAsset>("cars", "carC", "param");
            object doneWith = null;
            request.OnDone += (loaded, param) => doneWith = param;
            Host.RunFrame();
            Assert.Equal("param", doneWith);
            Assert.Equal("carC", request.GetAsset<TextAsset>().name);
        }

        [Fact]
        public void ABundleThatCannotBeDownloadedIsDroppedAndGivesNoAssets()
        {
            AssetBundleManager bundles = Create<AssetBundleManager>();
            bundles.AddAssetBundle("cars", "file://" + Path.Combine(DataPath, "nowhere"), new Hash128("1"), true);

            Host.RunFrames(5);

            Assert.False(bundles.HasAssetBundle("cars"));
            Assert.Equal(0, bundles.DownloadCount);
            Assert.Null(bundles.LoadAsset<TextAsset>("cars", "carC"));
            Assert.Null(bundles.LoadAssetAsync<TextAsset>("cars", "carC", null));
        }

        [Fact]
        public void ABundleNotDownloadedYetCanBeUnloadedAndRemoved()
        {
            string url = "file://" + Directory.CreateDirectory(Path.Combine(DataPath, "bundles", "cars")).FullName;
            AssetBundleManager bundles = Create<AssetBundleManager>();
            bundles.AddAssetBundle("cars", url, new Hash128("1"), false);
            bundles.AddAssetBundle("boats", url, new Hash128("1"), true);

            bundles.UnloadAssetBundle("cars", true);
            bundles.RemoveAssetBundle("boats", true);
            Assert.True(bundles.DownloadAssetBundle("cars"));

            Assert.True(Host.RunUntil(() => bundles.HasAssetBundle("cars"), 10));
            Assert.False(bundles.DownloadAssetBundle("boats"));
        }

        [Fact]
        public void TheBundleManagerOfASceneLoadedAgainGivesItsAssets()
        {
            Object.DestroyImmediate(Create<AssetBundleManager>().gameObject);
            AssetBundleManager old = Create<AssetBundleManager>();
            AssetBundleManager bundles = Create<AssetBundleManager>();
            Object.DestroyImmediate(old.gameObject);
            string folder = Directory.CreateDirectory(Path.Combine(DataPath, "boats")).FullName;
            File.WriteAllText(Path.Combine(folder, "boatA.json"), "{}");
            bundles.AddAssetBundle("boats", "file://" + folder, new Hash128("1"), true);

            Assert.True(Host.RunUntil(() => bundles.HasAssetBundle("boats"), 10));
            Assert.Equal("{}", bundles.LoadAsset<TextAsset>("boats", "boatA").text);
        }
    }
}
