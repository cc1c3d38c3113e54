/*
 * A step that calls its callback once with the custom data and finishes immediately, so the
 * manager enters the next step in the same frame.
 */
using UnityEngine;

namespace TaldeNor.UI
{
    public class TutorialStepExecute : TutorialStep
    {
        public delegate void ExecutionCallback(object customData);
        private ExecutionCallback _executionCallback;

        public TutorialStepExecute(ExecutionCallback executionCallback, object customData = null)
        {
            _executionCallback = executionCallback;
            CustomData = customData;
        }
        
        /// <summary>
        /// Entering and leaving do nothing, because the callback runs inside Execute.
        /// </summary>
        public override void BeforeStep()
        {
            
        }

        public override void Execute(out bool hasFinished)
        {
            _executionCallback(CustomData);
            hasFinished = true;
        }

        public override void BeforeNextStep()
        {
            
        }

    }
}
