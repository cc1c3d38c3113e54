/*
 * Slides a screen along x toward the position ScreenManager reports as its initial one. An
 * incoming screen is activated at the start, and an outgoing one is deactivated on the last frame.
 */
using UnityEngine;
using TaldeNor.DesignPatterns;

namespace TaldeNor.UI
{
    public class ScreenTransitionHorizontal : ScreenTransition
    {
        private int _offset;

        public ScreenTransitionHorizontal(int offset) : base()
        {
            _offset = offset;
        }

        public override void BeginTransition()
        {
            if (_isTransitionIn)
            {
                _screenController.ActivateScreen(true);
            }
        }
        
        public override void DoTransition(float t, bool lastFrame)
        {
            Vector3 initialPosition = ScreenManager.Instance.GetInitialScreenPosition(_screenController);
            // The x offset shrinks as t grows: with _offset 800 and t 0.25, the screen sits 600
            // units from its initial position, and at t 1 it is there.
            _screenController.transform.position = initialPosition + new Vector3((1.0f - t) * _offset, 0.0f, 0.0f);
            if (lastFrame)
            {
                if (!_isTransitionIn)
                {
                    _screenController.ActivateScreen(false);
                }
                _screenController.transform.position = initialPosition;
            }
        }
    }
}
