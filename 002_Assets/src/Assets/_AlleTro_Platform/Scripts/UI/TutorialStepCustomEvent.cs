/*
 * A step that subscribes through a callback on entry and unsubscribes through the same callback on
 * leaving, passing true or false along with its custom data.
 */
using UnityEngine;

namespace TaldeNor.UI
{
    public class TutorialStepCustomEvent : TutorialStep
    {
        public delegate void CustomEventSubscribeCallback(bool subscribe, object customData);
        private CustomEventSubscribeCallback _subscribeCallback;

        public TutorialStepCustomEvent(CustomEventSubscribeCallback subscribeCallback, object customData = null)
        {
            _subscribeCallback = subscribeCallback;
            CustomData = customData;
        }

        /// <summary>
        /// Since Execute never finishes, the handler hooked up here has to move the timeline on
        /// through NextStep or GoToLabel.
        /// </summary>
        public override void BeforeStep()
        {
            _subscribeCallback(true, CustomData);
        }

        public override void Execute(out bool hasFinished)
        {
            // Never finishes, waits for the event to stop
            hasFinished = false;
        }

        public override void BeforeNextStep()
        {
            _subscribeCallback(false, CustomData);
        }

    }
}
