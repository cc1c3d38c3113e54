/*
 * A step that shows a message through a callback on entry and, when given a ControlInput, waits
 * for a click on it before finishing. The click handler unsubscribes itself, calls the optional
 * click callback and sets the flag that Execute reads.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace TaldeNor.UI
{
    public class TutorialStepShowMessage : TutorialStep
    {
        public delegate void ShowMessageCallback(string message, object customData);
        public delegate void WaitControlInputClickCallback(ControlInput controlInput, object customData);

        private bool _controlClicked;
        private string _message;
        private ControlInput _controlInput;
        private ShowMessageCallback _showMessageCallback;
        private WaitControlInputClickCallback _onControlInputClicked;

        public TutorialStepShowMessage(string message, ControlInput controlInput, ShowMessageCallback showMessageCallback, WaitControlInputClickCallback onControlInputClicked = null,
                object customData = null)
        {
            _message = message;
            _controlInput = controlInput;
            _showMessageCallback = showMessageCallback;
            _onControlInputClicked = onControlInputClicked;
            CustomData = customData;
        }
        
        public override void BeforeStep()
        {
            // Reset on every entry, so a jump back to this step waits for a new click.
            _controlClicked = false;
            _showMessageCallback(_message, CustomData);

            if (_controlInput != null)
            {
                // Each entry adds one subscription, which is taken off by either the click handler
                // or BeforeNextStep.
                _controlInput.OnInputClickEvent += OnRegisteredControlClick;
            }
        }
        
        public override void Execute(out bool hasFinished)
        {
            // If no control registered to be pressed, then it finishes immediately after the BeforeStep
            hasFinished = _controlInput == null || _controlClicked;
        }

        public override void BeforeNextStep()
        {
            // Left before the click: stop listening to the control
            if (_controlInput != null)
            {
                // Removing a handler that the click has already taken off leaves the event
                // unchanged.
                _controlInput.OnInputClickEvent -= OnRegisteredControlClick;
            }
        }

        private void OnRegisteredControlClick(IControlInput controlInputInterface, PointerEventData eventData)
        {
            // The cast relies on the sender being a ControlInput, the concrete type this step
            // listens on.
            ControlInput controlInput = (ControlInput)controlInputInterface;
            _controlInput.OnInputClickEvent -= OnRegisteredControlClick;
            if (_onControlInputClicked != null)
            {
                _onControlInputClicked(controlInput, CustomData);
            }
            _controlClicked = true;
        }
    }
}
