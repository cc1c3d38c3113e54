/*
 * A step that waits for a click on a given ControlInput. One optional callback receives the
 * control and optional text on entry, and another is called on the click. Unlike the message step,
 * a null control never finishes through Execute, so only NextStep or GoToLabel from elsewhere can
 * leave it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace TaldeNor.UI
{
    public class TutorialStepWaitControlInput : TutorialStep
    {
        public delegate void WaitControlInputClickCallback(ControlInput controlInput, string optionalText, object customData);

        private bool _controlClicked;
        private ControlInput _controlInput;
        private WaitControlInputClickCallback _waitControlInputCallback;
        private string _optionalText;
        private WaitControlInputClickCallback _onControlInputClicked;

        public TutorialStepWaitControlInput(ControlInput controlInput, WaitControlInputClickCallback waitControlInputCallback = null, string optionalText = null, WaitControlInputClickCallback onControlInputClicked = null,
                object customData = null)
        {
            _controlInput = controlInput;
            _waitControlInputCallback = waitControlInputCallback;
            _optionalText = optionalText;
            _onControlInputClicked = onControlInputClicked;
            CustomData = customData;
        }

        public override void BeforeStep()
        {
            // Reset on each entry, so a revisit through a label waits for a new click.
            _controlClicked = false;
            if (_waitControlInputCallback != null)
            {
                _waitControlInputCallback(_controlInput, _optionalText, CustomData);
            }

            if (_controlInput != null)
            {
                // Each entry adds one subscription, which the handler or BeforeNextStep removes.
                _controlInput.OnInputClickEvent += OnRegisteredControlClick;
            }
        }

        public override void Execute(out bool hasFinished)
        {
            hasFinished = _controlClicked;
        }

        public override void BeforeNextStep()
        {
            // Left before the click: stop listening to the control
            if (_controlInput != null)
            {
                _controlInput.OnInputClickEvent -= OnRegisteredControlClick;
            }
        }

        private void OnRegisteredControlClick(IControlInput controlInputInterface, PointerEventData eventData)
        {
            ControlInput controlInput = (ControlInput)controlInputInterface;
            // Unsubscribing immediately means later clicks during this step don't call the click
            // callback again.
            _controlInput.OnInputClickEvent -= OnRegisteredControlClick;
            if (_onControlInputClicked != null)
            {
                _onControlInputClicked(controlInput, _optionalText, CustomData);
            }
            // Execute reads this on its next call, after the click callback has already run.
            _controlClicked = true;
        }
    }
}
