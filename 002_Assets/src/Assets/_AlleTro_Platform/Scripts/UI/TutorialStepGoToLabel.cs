/*
 * A step that jumps to a labelled step of its timeline a limited number of times, then falls
 * through to the next step.
 */
using UnityEngine;
using TaldeNor.DesignPatterns;

namespace TaldeNor.UI
{
    public class TutorialStepGoToLabel : TutorialStep
    {
        public delegate void BeforeJumpCallback(string label, object customData);

        private string _label;
        /// <summary>
        /// Any negative value means no limit. Only the constructor sets the counter, so it counts
        /// jumps over this object's whole life.
        /// </summary>
        private int _maxLoops;
        private int _loopCounter;
        private BeforeJumpCallback _beforeJumpCallback;

        public TutorialStepGoToLabel(string label, int maxLoops = -1, BeforeJumpCallback beforeJumpCallback = null, object customData = null)
        {
            _label = label;
            _maxLoops = maxLoops;
            _loopCounter = 0;
            _beforeJumpCallback = beforeJumpCallback;
            CustomData = customData;
        }

        public override void BeforeStep()
        {
            // Nothing
        }
        
        public override void Execute(out bool hasFinished)
        {
            hasFinished = false;
            // With maxLoops 2, the first two runs jump and the third moves on with NextStep.
            if (_loopCounter >= _maxLoops && _maxLoops >= 0)
            {
                // Continue to next step
                TutorialManager.Instance.NextStep(Timeline);
            }
            else
            {
                if (_beforeJumpCallback != null)
                {
                    _beforeJumpCallback(_label, CustomData);
                }
                _loopCounter++;
                // An undefined label gives -1, which GoToLabel rejects, so this step runs again on
                // the next Update.
                TutorialManager.Instance.GoToLabel(Timeline, Timeline.GetLabelStep(_label));
            }
        }

        public override void BeforeNextStep()
        {
         
        }
    }
}
