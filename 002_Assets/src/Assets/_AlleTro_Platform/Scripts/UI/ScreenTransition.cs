/*
 * Defines the contract for screen transitions. ConfigureTransition stores the target controller
 * and direction, BeginTransition prepares the screen, and DoTransition is called repeatedly with a
 * progress value t. In each subclass here, t of 1 is the screen's resting state.
 */
namespace TaldeNor.UI
{
    public abstract class ScreenTransition
    {
        protected ScreenController _screenController;
        protected bool _isTransitionIn;

        public ScreenController Controller
        {
            get
            {
                return _screenController;
            }
        }
        
        public bool IsTransitionIn
        {
            get
            {
                return _isTransitionIn;
            }
        }

        /// <summary>
        /// Must precede BeginTransition, since every subclass reads both fields there.
        /// </summary>
        public void ConfigureTransition(ScreenController screenController, bool isTransitionIn)
        {
            _screenController = screenController;
            _isTransitionIn = isTransitionIn;
        }

        public abstract void BeginTransition();
        
        public abstract void DoTransition(float t, bool isEnding);
    }
}
