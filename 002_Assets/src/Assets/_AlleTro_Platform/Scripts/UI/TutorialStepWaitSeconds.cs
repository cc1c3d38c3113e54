/*
 * A step that waits a number of seconds, with optional callbacks when the wait begins and when the
 * step is left.
 */
using UnityEngine;

namespace TaldeNor.UI
{
    public class TutorialStepWaitSeconds : TutorialStep
    {
        public delegate void ExecutionCallback(object customData);

        private float _timer;
        private float _secondsToWait;
        private bool _realtime;
        private ExecutionCallback _onBeginWait;
        private ExecutionCallback _onWaitFinished;

        public TutorialStepWaitSeconds(float secondsToWait, bool realtime = true, ExecutionCallback onBeginWait = null, ExecutionCallback onWaitFinished = null,
                object customData = null)
        {
            _secondsToWait = secondsToWait;
            _realtime = realtime;
            _onBeginWait = onBeginWait;
            _onWaitFinished = onWaitFinished;
            CustomData = customData;
        }

        public override void BeforeStep()
        {
            // Reset on entry, so a revisit waits the full time again.
            _timer = 0;
            if (_onBeginWait != null)
            {
                _onBeginWait(CustomData);
            }
        }

        public override void Execute(out bool hasFinished)
        {
            // Unscaled time ignores Time.timeScale. With 2 seconds, realtime false and a timeScale
            // of 0.5, the wait takes 4 real seconds.
            _timer += _realtime ? Time.unscaledDeltaTime : Time.deltaTime;
            // A wait of zero or less finishes on the first Execute.
            hasFinished = _timer >= _secondsToWait;
        }

        public override void BeforeNextStep()
        {
            if (_onWaitFinished != null)
            {
                _onWaitFinished(CustomData);
            }
        }
    }
}
