/*
 * Supplies one screen's settings to the screen manager and connects its view's button to the
 * controller. The overriding properties return fixed values for scene name, audio volume and
 * persistence, and the static ScreenController property looks the screen up through
 * ScreenManager.Instance. OnScreenLoaded caches the view as TemplateScreenView, and
 * OnControlsActivate then attaches or detaches OnScreenViewEvent on it, so it relies on loading
 * having run first. The remaining lifecycle overrides only call their base versions.
 */
using UnityEngine;
using TaldeNor.DesignPatterns;
using TaldeNor.UI;

namespace Game
{
    public class TemplateScreenController : ScreenController
    {
        private TemplateScreenView _templateScreenView;
        
        public override string SceneName
        {
            get
            {
                return "TheScene";
            }
        }

        public override float AudioVolume
        {
            get
            {
                return 1.0f;
            }
        }
        
        public override ScreenManager.PersistenceHint Persistence
        {
            get
            {
                return ScreenManager.PersistenceHint.UnloadAlways;
            }
        }

        public static TemplateScreenController ScreenController
        {
            get
            {
                ScreenManager screenManager = ScreenManager.Instance;
                return screenManager.GetScreen<TemplateScreenController>();
            }
        }

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();
            // The as cast yields null when the attached view is not a TemplateScreenView, and
            // OnControlsActivate dereferences this field, so the view must be of that type.
            _templateScreenView = _screenView as TemplateScreenView;
        }

        public override void OnScreenClose()
        {
            base.OnScreenClose();
        }

        public override void OnScreenDestroy()
        {
            base.OnScreenDestroy();
        }

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();
        }

        public override void OnScreenDeactivate()
        {
            base.OnScreenDeactivate();
        }

        public override void OnControlsActivate(bool isEnable)
        {
            base.OnControlsActivate(isEnable);
            if (isEnable)
            {
                // Removing before adding keeps a single subscription when controls are enabled
                // several times in a row.
                _templateScreenView.OnButtonClick -= OnScreenViewEvent;
                _templateScreenView.OnButtonClick += OnScreenViewEvent;
            }
            else
            {
                _templateScreenView.OnButtonClick -= OnScreenViewEvent;
            }
            
        }

        private void OnScreenViewEvent()
        {
            
        }

    }
}
