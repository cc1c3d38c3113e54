using TaldeNor.DesignPatterns;
using TaldeNor.Instancing;
using TaldeNor.UI;
using UnityEngine;

namespace TaldeNor.Bindings
{
    /// <summary>
    /// Manager class for binding the InstanceManager with other singletons, ex.: ScreenManager.
    /// </summary>
    public class InstanceManagerBindings : Singleton<InstanceManagerBindings>
    {
        #region Basic methods

        /// <summary>
        /// Initialize the class.
        /// </summary>
        private void Start()
        {
            // Subscribing in Start runs after every Awake, so ScreenManager.Instance is set. Each
            // load registers the screen's GameObject and the matching unload unregisters the same
            // object.
            ScreenManager.Instance.OnScreenLoadRequest += OnScreenLoadRequest;
            ScreenManager.Instance.OnScreenUnloadRequest += OnScreenUnloadRequest;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Callback received on screen load.
        /// </summary>
        /// <param name="screenController">The screen controller loaded.</param>
        private void OnScreenLoadRequest(ScreenController screenController)
        {
            // Register the screen on Instance Manager
            InstanceManager.Instance.RegisterScene(screenController.gameObject);
        }

        /// <summary>
        /// Callback received on screen unload.
        /// </summary>
        /// <param name="screenController">The screen controller unloaded.</param>
        private void OnScreenUnloadRequest(ScreenController screenController)
        {
            // Unregister the screen on Instance Manager
            InstanceManager.Instance.UnregisterScene(screenController.gameObject);
        }

        #endregion
    }
}
