/*
 * Runs tutorial timelines, keeping each running timeline's current step index in a dictionary.
 * StartTutorial registers a timeline and enters its first step. Each Update runs Execute on the
 * current step and, while steps report they are finished, advances through NextStep within the
 * same frame. NextStep and GoToLabel call BeforeNextStep on the step being left and BeforeStep on
 * the one entered. A timeline whose index passes its last step is reported through
 * OnTutorialFinished and then removed.
 */
using System.Collections.Generic;
using TaldeNor.DesignPatterns;

namespace TaldeNor.UI
{
    public class TutorialManager : Singleton<TutorialManager>
    {
        public delegate void TutorialEventHandler(TutorialTimeline timeline);
        public const string ChnTutorial = "Tutorial";
        
        private class TutorialState
        {
            public TutorialState()
            {
                CurrentStep = 0;
            }
            
            public int CurrentStep { get; set; }
        }
        
        private Dictionary<TutorialTimeline, TutorialState> _tutorials;
        public event TutorialEventHandler OnTutorialStart;
        public event TutorialEventHandler OnTutorialFinished;

        protected override void Awake()
        {
            base.Awake();
            _tutorials = new Dictionary<TutorialTimeline, TutorialState>();
        }
        
        void Update()
        {
            List<TutorialTimeline> tutorialsFinished = null;
            foreach (var timeline in _tutorials)
            {
                // The index reaches Steps.Count only after NextStep has moved past the last step,
                // so the timeline finishes on the next Update.
                if (timeline.Value.CurrentStep >= timeline.Key.Steps.Count)
                {
                    tutorialsFinished = tutorialsFinished ?? new List<TutorialTimeline>();
                    tutorialsFinished.Add(timeline.Key);
                }
                else
                {
                    bool shouldNextStep = false;
                    // Chains finished steps within one frame. With steps Execute, Execute,
                    // WaitSeconds, both callbacks run and the wait's first Execute adds this
                    // frame's time, all in one Update.
                    do {
                        timeline.Key.Steps[timeline.Value.CurrentStep].Execute(out shouldNextStep);
                        if (shouldNextStep)
                        {
                            if (!NextStep(timeline.Key))
                            {
                                // Past the last step NextStep returns false, and Execute must not
                                // run on that out-of-range index.
                                break;
                            }
                        }
                    } 
                    while (shouldNextStep);
                }
            }
            // Removal waits until after the loop, because removing from a Dictionary while
            // enumerating it throws.
            if (tutorialsFinished != null)
            {
                for (int i = 0; i < tutorialsFinished.Count; ++i)
                {
                    // Send finished event before destroying the timeline
                    if (OnTutorialFinished != null)
                    {
                        OnTutorialFinished(tutorialsFinished[i]);
                    }
                    _tutorials.Remove(tutorialsFinished[i]);
                }
            }
        }

        public void StartTutorial(TutorialTimeline timeline)
        {
            // Dictionary.Add throws if this timeline is already running, and Steps[0] throws for a
            // timeline with no steps.
            _tutorials.Add(timeline, new TutorialState());
            if (OnTutorialStart != null)
            {
                OnTutorialStart(timeline);
            }
            timeline.Steps[0].BeforeStep();
        }

        public bool IsTutorialRunning(TutorialTimeline timeline)
        {
            if (_tutorials != null && timeline != null)
            {
                return _tutorials.ContainsKey(timeline);
            }
            return false;
        }

        /// <summary>
        /// Returns false when the timeline is not running, or when the index has passed the last
        /// step, which the next Update then reports as finished.
        /// </summary>
        public bool NextStep(TutorialTimeline timeline)
        {
            if (_tutorials.ContainsKey(timeline))
            {
                timeline.Steps[_tutorials[timeline].CurrentStep].BeforeNextStep();
                _tutorials[timeline].CurrentStep++;
                if (_tutorials[timeline].CurrentStep < timeline.Steps.Count)
                {
                    timeline.Steps[_tutorials[timeline].CurrentStep].BeforeStep();
                    return true;
                }
                return false;
            }
            return false;
        }

        public bool GoToLabel(TutorialTimeline timeline, int step)
        {
            if (_tutorials.ContainsKey(timeline))
            {
                // Out-of-range targets, including the -1 that GetLabelStep returns for an unknown
                // label, change nothing and return false.
                if (step < 0 || step >= timeline.Steps.Count)
                {
                    return false;
                }
                // The step being left gets BeforeNextStep even when the jump lands on that same
                // step, which then gets BeforeStep again.
                timeline.Steps[_tutorials[timeline].CurrentStep].BeforeNextStep();
                _tutorials[timeline].CurrentStep = step;
                timeline.Steps[step].BeforeStep();
                return true;
            }
            return false;
        }

        public int GetCurrentStep(TutorialTimeline timeline)
        {
            if (_tutorials.ContainsKey(timeline))
            {
                return _tutorials[timeline].CurrentStep;
            }
            return -1;
        }

        public void StopAllTutorials()
        {
            foreach (var tutorial in _tutorials)
            {
                // Each unfinished current step gets BeforeNextStep so it can drop its
                // subscriptions, and no finished event is raised for stopped timelines.
                if (_tutorials[tutorial.Key].CurrentStep < tutorial.Key.Steps.Count)
                {
                    tutorial.Key.Steps[_tutorials[tutorial.Key].CurrentStep].BeforeNextStep();
                }
            }
            _tutorials.Clear();
        }
    }
}
