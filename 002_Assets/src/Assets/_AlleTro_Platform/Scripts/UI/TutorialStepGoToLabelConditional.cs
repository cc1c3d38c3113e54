/*
 * A step that always jumps. A comparison callback on the custom data picks the true or false
 * label, and the matching optional callback runs before the jump.
 */
using UnityEngine;
using TaldeNor.DesignPatterns;

namespace TaldeNor.UI
{
    public class TutorialStepGoToLabelConditional : TutorialStep
    {
        public delegate bool ComparisonCallback(object customData);
        public delegate void BeforeJumpCallback(string label, object customData);

        private ComparisonCallback _comparisonCallback;
        private string _labelTrue;
        private string _labelFalse;
        private BeforeJumpCallback _beforeJumpCallbackTrue;
        private BeforeJumpCallback _beforeJumpCallbackFalse;

        public TutorialStepGoToLabelConditional(ComparisonCallback comparisonCallback, string labelTrue, string labelFalse,
                BeforeJumpCallback beforeJumpCallbackTrue = null, BeforeJumpCallback beforeJumpCallbackFalse = null, object customData = null)
        {
            _comparisonCallback = comparisonCallback;
            _labelTrue = labelTrue;
            _labelFalse = labelFalse;
            _beforeJumpCallbackTrue = beforeJumpCallbackTrue;
            _beforeJumpCallbackFalse = beforeJumpCallbackFalse;
            CustomData = customData;
        }

        public override void BeforeStep()
        {
            // Nothing
        }
        
        public override void Execute(out bool hasFinished)
        {
            // hasFinished stays false because the jump itself moves the manager's index, and the
            // new step executes on the next Update rather than this one.
            hasFinished = false;
            // The comparison runs on every Execute, so a jump back to this step evaluates it
            // again.
            if (_comparisonCallback(CustomData))
            {
                if (_beforeJumpCallbackTrue != null)
                {
                    _beforeJumpCallbackTrue(_labelTrue, CustomData);
                }
                // Labels resolve when this runs, not at construction. An undefined label gives -1,
                // which GoToLabel refuses, and this step is evaluated again on the next frame.
                TutorialManager.Instance.GoToLabel(Timeline, Timeline.GetLabelStep(_labelTrue));
            }
            else
            {
                if (_beforeJumpCallbackFalse != null)
                {
                    _beforeJumpCallbackFalse(_labelFalse, CustomData);
                }
                TutorialManager.Instance.GoToLabel(Timeline, Timeline.GetLabelStep(_labelFalse));
            }
        }

        public override void BeforeNextStep()
        {
            // Nothing
        }
    }
}
