using System.Collections.Generic;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests.Framework
{
    public class TutorialTests : FrameworkTest
    {
        private readonly TutorialManager _tutorials;
        private readonly List<string> _trace = new List<string>();

        public TutorialTests()
        {
            _tutorials = Create<TutorialManager>();
            Host.RunFrame();
        }

        /// <summary>A step that notes its name in the trace and goes on.</summary>
        private TutorialStepExecute Note(string name) { return new TutorialStepExecute(data => _trace.Add(name)); }

        private static void Click(ControlInput control)
        {
            ExecuteEvents.Execute(control.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        }

        [Fact]
        public void ATimelineRunsItsStepsInTurnUntilItFinishes()
        {
            ControlInput button = Create<ControlInput>();
            TutorialTimeline timeline = new TutorialTimeline("Menus");
            System.Action drifted = null;
            System.Action onDrift = () => _tutorials.NextStep(timeline);
            timeline.AddTutorialStep(new TutorialStepShowMessage("Welcome", null, (message, data) => _trace.Add(message)));
            timeline.AddTutorialStep(new TutorialStepWaitSeconds(0.5f, false));
            timeline.AddTutorialStep(new TutorialStepWaitControlInput(button, (control, text, data) => _trace.Add("mask " + text), "Race!"));
            timeline.DefineLabel("drift");
            timeline.AddTutorialStep(new TutorialStepCustomEvent((subscribe, data) =>
            {
                _trace.Add(subscribe ? "listen" : "stop");
                drifted = subscribe ? drifted + onDrift : drifted - onDrift;
            }));
            timeline.AddTutorialStep(new TutorialStepGoToLabelConditional(data => _trace.Count < 6, "drift", "done"));
            timeline.DefineLabel("done");
            timeline.AddTutorialStep(Note("done"));
            var finished = new List<TutorialTimeline>();
            _tutorials.OnTutorialFinished += finished.Add;

            _tutorials.StartTutorial(timeline);
            RunSeconds(0.4f);
            Assert.Equal(new[] { "Welcome" }, _trace);

            RunSeconds(0.2f);
            Assert.Equal(new[] { "Welcome", "mask Race!" }, _trace);

            Click(button);
            Host.RunFrames(2);
            Assert.Equal("listen", _trace[^1]);

            drifted();
            Host.RunFrames(2);
            Assert.Equal(new[] { "Welcome", "mask Race!", "listen", "stop", "listen" }, _trace);

            drifted();
            Host.RunFrames(3);
            Assert.Equal(new[] { "Welcome", "mask Race!", "listen", "stop", "listen", "stop", "done" }, _trace);
            Assert.Equal(new[] { timeline }, finished);
            Assert.False(_tutorials.IsTutorialRunning(timeline));
            Assert.Null(drifted);
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void AWaitInRealTimeEndsWhileTheGameIsPausedAndAScaledOneDoesNot(bool realtime, bool ended)
        {
            TutorialTimeline timeline = new TutorialTimeline("Pause");
            timeline.AddTutorialStep(new TutorialStepWaitSeconds(0.5f, realtime));
            timeline.AddTutorialStep(Note("after the wait"));
            Time.timeScale = 0f;

            _tutorials.StartTutorial(timeline);
            RunSeconds(1f);

            Assert.Equal(ended, _trace.Count == 1);
        }

        [Fact]
        public void AGoToLabelJumpsBackItsMaximumNumberOfLoopsThenGoesOn()
        {
            TutorialTimeline timeline = new TutorialTimeline("Retry");
            timeline.DefineLabel("try");
            timeline.AddTutorialStep(Note("try"));
            timeline.AddTutorialStep(new TutorialStepGoToLabel("try", 2, (label, data) => _trace.Add("jump to " + label)));
            timeline.AddTutorialStep(Note("go on"));

            _tutorials.StartTutorial(timeline);
            Host.RunFrames(10);

            Assert.Equal(new[] { "try", "jump to try", "try", "jump to try", "try", "go on" }, _trace);
        }

        [Fact]
        public void AMessageWithAControlWaitsForItsClick()
        {
            ControlInput ok = Create<ControlInput>();
            TutorialTimeline timeline = new TutorialTimeline("Results");
            timeline.AddTutorialStep(new TutorialStepShowMessage("Results!", ok, (message, data) => _trace.Add(message), (control, data) => _trace.Add("hide")));
            timeline.AddTutorialStep(Note("next"));

            _tutorials.StartTutorial(timeline);
            Host.RunFrames(5);
            Assert.Equal(new[] { "Results!" }, _trace);

            Click(ok);
            Host.RunFrame();
            Assert.Equal(new[] { "Results!", "hide", "next" }, _trace);
        }

        [Fact]
        public void AClearedTimelineIsRebuiltWithItsLabelsAnew()
        {
            TutorialTimeline timeline = new TutorialTimeline("Rebuilt");
            timeline.AddTutorialStep(Note("old"));
            timeline.DefineLabel("end");
            timeline.Clear();
            timeline.AddTutorialStep(new TutorialStepGoToLabel("end"));
            timeline.AddTutorialStep(Note("skipped"));
            timeline.DefineLabel("end");
            timeline.AddTutorialStep(Note("end"));

            _tutorials.StartTutorial(timeline);
            Host.RunFrames(3);

            Assert.Equal(new[] { "end" }, _trace);
        }

        [Fact]
        public void AControlStepLeftBeforeItsClickAnswersTheClickOnceWhenEnteredAgain()
        {
            ControlInput ok = Create<ControlInput>();
            TutorialTimeline timeline = new TutorialTimeline("Again");
            timeline.AddTutorialStep(new TutorialStepShowMessage("ask", ok, (message, data) => _trace.Add(message), (control, data) => _trace.Add("hide")));
            timeline.AddTutorialStep(new TutorialStepWaitControlInput(ok, null, null, (control, text, data) => _trace.Add("unmask")));

            _tutorials.StartTutorial(timeline);
            _tutorials.StopAllTutorials();
            _tutorials.StartTutorial(timeline);
            Click(ok);
            Host.RunFrame();
            _tutorials.GoToLabel(timeline, 1);
            Click(ok);

            Assert.Equal(new[] { "ask", "ask", "hide", "unmask" }, _trace);
        }
    }
}
