using System.Reflection;
using Game.Managers;
using Game.UI;
using TaldeNor.Audio;
using TaldeNor.Bindings;
using TaldeNor.Instancing;
using TaldeNor.UI;
using UnityEngine;

namespace Game.Start
{
    /// <summary>
    /// The game's first scene, which the Unity editor would have built: the managers, in the order their Awake needs
    /// (DocumentManager, then UserManager, then AnalyticsManager), the ad mediation's test button, and Startup; with the
    /// placeholder scenes and prefabs of the screens registered first, and the circuits' levels once the data is loaded.
    /// </summary>
    public static class StartScene
    {
        /// <summary>The layer of the race's pattern, which RaceManager raycasts against.</summary>
        public const int PatternLayer = 8;

        public static void Load()
        {
            RegisterPlaceholders();
            CreateManagers();
            Create<Startup>();
        }

        public static void RegisterPlaceholders()
        {
            MenuScenes.Register();
            RaceScenes.Register();
        }

        public static void CreateManagers()
        {
            var loadingRoot = new GameObject("Loading", typeof(Canvas));
            var bar = new GameObject("Bar").AddComponent<UnityEngine.UI.Image>();
            bar.transform.SetParent(loadingRoot.transform, false);
            Wire(loadingRoot.AddComponent<Loading>(), "_loadingBarImage", bar);
            Wire(Create<ScreenManager>(), "_loadingScreenRoot", loadingRoot);
            Create<TweenManager>();
            Create<TutorialManager>();
            Create<InstanceManager>();
            Create<InstanceManagerBindings>();
            Create<AudioManager>();
            Create<AudioManagerBindings>();
            Create<DocumentManager>();
            Create<UserManager>();
            Create<AnalyticsManager>();
            Wire(Create<AdsManager>(), "_appId", "drift-racing");
            Create<BecomeActiveAdDisplayer>();
            TestMediation mediation = Create<TestMediation>();
            mediation.test = new GameObject("Test", typeof(UnityEngine.UI.Image)).AddComponent<UnityEngine.UI.Button>();
            mediation.test.transform.SetParent(mediation.transform, false);
            mediation.test.onClick.AddListener(mediation.MostrarTest);
            Create<LocalNotificationsManager>();
            Create<AppEventHandlerData>();
            RaceScenes.Wire(Create<RaceManager>());
        }

        public static T Create<T>() where T : Component
        {
            return new GameObject(typeof(T).Name).AddComponent<T>();
        }

        /// <summary>In a screen's scene being built: the root "ScreenObjects" holding the view on a canvas.</summary>
        public static T Screen<T>(string name) where T : Component
        {
            var view = new GameObject(name, typeof(T), typeof(Canvas));
            view.transform.SetParent(new GameObject("ScreenObjects").transform, false);
            return view.GetComponent<T>();
        }

        /// <summary>Sets a serialized field as the editor would have.</summary>
        public static void Wire(object component, string field, object value)
        {
            for (System.Type type = component.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(component, value);
                    return;
                }
            }
            throw new System.MissingFieldException(component.GetType().Name, field);
        }
    }
}
