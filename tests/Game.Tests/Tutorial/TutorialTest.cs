using System;
using System.Linq;
using Game.Documents;
using Game.Managers;
using Game.UI;
using TaldeNor.UI;
using UnityEngine;
using Xunit;
using Step = Game.Documents.User.TutorialStep;

namespace Game.Tests
{
    /// <summary>
    /// The first scene for a player at a step of the tutorial; the player's touches on the race's touch panel and clicks
    /// on what the tutorial's overlay masks.
    /// </summary>
    public abstract class TutorialTest : MenuFixture
    {
        private bool _inLane, _tap, _down;

        protected static RaceManager Race { get { return RaceManager.Instance; } }

        protected static GlobalParameters Parameters { get { return DocumentManager.GlobalParameters; } }

        /// <summary>The first car of the data, the one the tutorial gives.</summary>
        protected static CarClass FirstCar { get { return DocumentManager.Instance.CarClassesList[0]; } }

        /// <summary>A profile owning the first car, as the tutorial's menus leave it.</summary>
        protected static void BuyFirstCar(UserManager user) { user.TryToBuyCar(new CarInstance(FirstCar, Guid.Empty)); }

        protected static TutorialScreenView Overlay { get { return (TutorialScreenView)TutorialScreenController.ScreenController.View; } }

        /// <summary>The control the overlay masks, the one the player is asked to tap.</summary>
        protected static ControlInput Masked { get { return GetField<ControlInput>(Overlay, "_currentMaskedButton"); } }

        protected TutorialTest() { GoogleAnalytics.Hits.Clear(); }

        /// <summary>The game started for a player at that step, the profile first set up as given; one frame run (Startup's).</summary>
        protected static void StartAt(Step step, Action<UserManager> profile = null)
        {
            Start.StartScene.RegisterPlaceholders();
            Start.StartScene.CreateManagers();
            User.CurrentTutorial = step;
            profile?.Invoke(User);
            Start.StartScene.Create<Startup>();
            Host.RunFrame();
        }

        protected static void RunUntil(Func<bool> condition) { Assert.True(Host.RunUntil(condition)); }

        /// <summary>The labels of the tutorial's analytics events, in the order sent: "Step1", ...</summary>
        protected static string[] TutorialEvents() { return GoogleAnalytics.Hits.Where(h => h.Category == "Tutorial").Select(h => h.Action).ToArray(); }

        /// <summary>At the first drift's pause, the player holds until the lane ends, as the tutorial asks.</summary>
        protected static void HoldThroughTheFirstLane()
        {
            RaceTest.Touch(true);
            RunUntil(() => TutorialEvents().Contains("Step2"));
            RaceTest.Touch(false);
        }

        /// <summary>
        /// Runs frames, the player holding on every drift lane and tapping every nitro token (each touch between
        /// frames, as a finger's), until done.
        /// </summary>
        protected void PlayUntil(Func<bool> done)
        {
            Race.OnHoverDriftZone += OnLane;
            Race.OnHoverNitroToken += OnToken;
            bool reached = Host.RunUntil(() =>
            {
                if (_tap)
                    Press(false);
                Press(_tap || _inLane);
                _tap = false;
                return done();
            });
            Race.OnHoverDriftZone -= OnLane;
            Race.OnHoverNitroToken -= OnToken;
            Assert.True(reached);
        }

        private void Press(bool down)
        {
            if (down != _down)
                RaceTest.Touch(_down = down);
        }

        private void OnLane(int player, bool isUser, float t, int zone, int zones, bool isStart, bool isContinue, bool isFinish)
        {
            if (isUser)
                _inLane = !isFinish;
        }

        private void OnToken(int player, bool isUser, int token, int tokens, bool isStart, bool isContinue, bool isFinish, bool firstHalfPassed)
        {
            _tap |= isUser && isStart;
        }
    }
}
