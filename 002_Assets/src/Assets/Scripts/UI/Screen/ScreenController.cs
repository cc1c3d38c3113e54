using UnityEngine;

namespace TaldeNor.UI
{

    /// <summary>
    /// Base class for all Screen Controllers.
    /// </summary>
    public abstract class ScreenController : MonoBehaviour
    {
        protected ScreenView _screenView;

        /// <summary>
        /// Each controller must name the scene it belongs to.
        /// </summary>
        public abstract string SceneName { get; }

        public virtual ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.Default; } }

        public virtual string AudioBundleName { get { return "main"; } }

        public virtual string AudioName { get { return string.Empty; } }

        public virtual bool AudioLoop { get { return true; } }

        public virtual bool AudioOverrides { get { return false; } }

        public virtual float AudioVolume { get { return 1; } }

        #region Screen events
        public ScreenView View
        {
            get { return _screenView; }
            set { _screenView = value; }
        }

        /// <summary>
        /// This is a callback after screen controller has been loaded. 
        /// The UI elements ready to be initialized in this function call.
        /// At the moment this will get called after other on screen callbacks.
        /// </summary>
        public virtual void OnScreenLoaded() { }


        public virtual void OnScreenClose() { }


        public virtual void OnScreenDestroy() { }


        public virtual void OnScreenActivate() { }


        public virtual void OnScreenDeactivate() { }

        /// <summary>
        /// Triggered when transition has started.
        /// </summary>
        /// <param name="isTransitionIn"></param>
        public virtual void OnTransitionBegin(bool isTransitionIn) { }

        /// <summary>
        /// Triggered when transition has ended.
        /// </summary>
        /// <param name="isTransitionIn"></param>
        public virtual void OnTransitionEnd(bool isTransitionIn) { }

        public virtual void OnControlsActivate(bool isEnable) { }
        #endregion Screen events

        /// <summary>
        /// Activation order differs by direction. The object is activated before OnScreenActivate,
        /// so the callback runs on an active object. OnScreenDeactivate runs while the object is
        /// still active, before it is hidden.
        /// </summary>
        public void ActivateScreen(bool isActive)
        {
            if (isActive)
            {
                gameObject.SetActive(true);
                OnScreenActivate();
            }
            else
            {
                OnScreenDeactivate();
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Registers the game object's control input with the screen view.
        /// </summary>
        /// <param name="go"></param>
        internal void OnGameObjectCreated(GameObject go)
        {
            // Does nothing when no view is assigned. Objects created before View is set are
            // therefore never registered by this call.
            if (_screenView != null)
                _screenView.RegisterControlInput(go);
        }

        /// <summary>
        /// Unregisters the game object's control input from the screen view.
        /// </summary>
        /// <param name="go"></param>
        internal void OnGameObjectReleased(GameObject go)
        {
            // Does nothing without a view, which mirrors registration.
            if (_screenView != null)
                _screenView.UnregisterControlInput(go);
        }


    }
}
