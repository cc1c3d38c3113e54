/*
 * Base for tutorial steps: BeforeStep runs on entry, Execute runs each frame and reports whether
 * to advance, and BeforeNextStep runs on leaving.
 */
using UnityEngine;

namespace TaldeNor.UI
{
    public abstract class TutorialStep
    {
        public TutorialTimeline Timeline { get; set; }
        public object CustomData { get; set; }

        public abstract void BeforeStep();
        public abstract void Execute(out bool hasFinished);
        public abstract void BeforeNextStep();
    }
}
