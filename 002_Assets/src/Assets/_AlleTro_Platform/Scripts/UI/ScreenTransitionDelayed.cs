/*
 * Changes nothing visible. An incoming screen is activated at once in BeginTransition, and an
 * outgoing one stays active until the last DoTransition call deactivates it, so the transition
 * only delays the switch.
 */
namespace TaldeNor.UI
{
    public class ScreenTransitionDelayed : ScreenTransition
    {
        public ScreenTransitionDelayed() : base()
        {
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
            if (lastFrame)
            {
                if (!_isTransitionIn)
                {
                    _screenController.ActivateScreen(false);
                }
            }
        }
    }
}
