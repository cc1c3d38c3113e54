using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TaldeNor.DesignPatterns;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// A new player for each test: the engine stand-in reset, a fresh persistentDataPath, the singletons forgotten
    /// (the reset destroys them, which leaves their "destroyed" flag set until another awakes), the static events
    /// emptied (a destroyed behaviour's handlers would otherwise still run), and the log kept for checks.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        protected readonly List<string> Log = new List<string>();

        protected EngineTest()
        {
            Host.Reset();
            ForgetSingletons();
            ForgetStaticEvents();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
            Environment.SetEnvironmentVariable("SPREADSHEET_SERVICE_URL", null);
            Application.logMessageReceived += OnLog;
        }

        public virtual void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            Host.Reset();
            ForgetSingletons();
            if (Directory.Exists(DataPath))
                Directory.Delete(DataPath, true);
        }

        private void OnLog(string condition, string stackTrace, LogType type) { Log.Add(type + ": " + condition); }

        /// <summary>A new object with one component, as the start scene would hold it.</summary>
        protected static T Create<T>() where T : Component { return Start.StartScene.Create<T>(); }

        protected static T GetField<T>(object target, string field)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo info = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                    return (T)info.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        protected static void ForgetSingletons()
        {
            foreach (Type type in typeof(TaldeNor.UI.ScreenManager).Assembly.GetTypes().Where(IsSingleton))
            {
                Type closed = typeof(Singleton<>).MakeGenericType(type);
                closed.GetField("s_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                closed.GetField("s_isDestroyed", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            }
        }

        private static void ForgetStaticEvents()
        {
            const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (Type type in typeof(TaldeNor.UI.ScreenManager).Assembly.GetTypes().Append(typeof(Application)))
            {
                foreach (EventInfo e in type.GetEvents(statics).Where(e => !type.ContainsGenericParameters))
                    type.GetField(e.Name, statics).SetValue(null, null);
            }
        }

        private static bool IsSingleton(Type type)
        {
            return !type.IsAbstract && !type.IsGenericType && type.BaseType != null && type.BaseType.IsGenericType
                && type.BaseType.GetGenericTypeDefinition() == typeof(Singleton<>);
        }

    }
}
