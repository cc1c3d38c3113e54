using Game;
using TaldeNor.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests.Framework
{
    /// <summary>Screens of the tests' own, each in a placeholder scene "SCR_" + its class name.</summary>
    public abstract class TestScreen : ScreenController
    {
        public string Music = "";
        public bool MusicOverrides;
        public ScreenManager.PersistenceHint Hint;

        public override string SceneName { get { return "SCR_" + GetType().Name; } }

        public override string AudioName { get { return Music; } }

        public override bool AudioOverrides { get { return MusicOverrides; } }

        public override ScreenManager.PersistenceHint Persistence { get { return Hint; } }
    }

    public class ScreenA : TestScreen { }

    public class ScreenB : TestScreen { }

    public class ScreenC : TestScreen { }

    /// <summary>A screen whose scene nobody registered.</summary>
    public class ScreenNotBuilt : TestScreen { }

    /// <summary>The start scene's ScreenManager and the placeholder scenes of the test screens.</summary>
    public abstract class FrameworkTest : EngineTest
    {
        protected readonly ScreenManager Screens;

        protected FrameworkTest()
        {
            foreach (string name in new[] { "SCR_ScreenA", "SCR_ScreenB", "SCR_ScreenC" })
                Host.RegisterScreenScene(name, typeof(TemplateScreenView), typeof(Canvas));
            Screens = Create<ScreenManager>();
        }

        /// <summary>Runs the frames of that many unscaled seconds, whole frames counted exactly.</summary>
        protected static void RunSeconds(float seconds) { Host.RunFrames(Mathf.RoundToInt(seconds / Host.FrameStep)); }

        /// <summary>Loads a screen through the manager and runs frames until it has finished loading.</summary>
        protected T Load<T>() where T : ScreenController, new()
        {
            T screen = Screens.LoadAsyncOrGetScreen<T>();
            Assert.True(Host.RunUntil(() => Screens.HasScreenFinishedLoading(screen)));
            return screen;
        }

        /// <summary>Shows a screen on a channel and runs a frame.</summary>
        protected void Show(ScreenController screen, int channel, ScreenManager.ShowMode mode = ScreenManager.ShowMode.Push,
            float duration = 0f, ScreenTransition transitionIn = null, ScreenTransition transitionOut = null)
        {
            Assert.True(Screens.ShowScreen(screen, new ScreenManager.ShowParameters(channel, 0, 0, false, mode, duration, transitionIn, transitionOut)));
            Host.RunFrame();
        }

        /// <summary>Screen A loaded and shown on channel 5, screen B loaded to go over it.</summary>
        protected (ScreenA first, ScreenB second) FirstShownSecondLoaded()
        {
            ScreenA first = Load<ScreenA>();
            ScreenB second = Load<ScreenB>();
            Show(first, 5);
            return (first, second);
        }
    }
}
