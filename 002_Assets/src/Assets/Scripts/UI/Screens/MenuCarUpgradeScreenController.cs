/*
 * Controls the car upgrade screen. On activation the view runs its load check, plays its entry
 * tween and sets itself up. The shared 3D background then switches to the stylish camera, with
 * drag rotation, the bars panel and the name panel shown. Close slides the view out, closes the
 * channel and hides the bars panel. Buying an upgrade asks the view which upgrade key is current,
 * buys it for the user's selected car instance and, on success, refreshes the labels and reports
 * the purchase.
 */
namespace Game.UI
{
    using Managers;
    using UnityEngine.EventSystems;
    using Behaviours;
    using Documents;
    using TaldeNor.DesignPatterns;
    using TaldeNor.UI;
    using UnityEngine;
    using UnityEngine.UI;

    public class MenuCarUpgradeScreenController : ScreenController
    {
        // Vars.
        private MenuCarUpgradeScreenView _menuCarUpgradeScreenView;

        public override string SceneName
        {
            get
            {
                return "SCR_MenuCarUpgrade";
            }
        }

        public override string AudioName
        {
            get
            {
                return "Audio/Music/music_menu_loop_1";
            }
        }

        public override float AudioVolume
        {
            get
            {
                return 1f;
            }
        }

        public override ScreenManager.PersistenceHint Persistence
        {
            get
            {
                return ScreenManager.PersistenceHint.KeepAlways;
            }
        }

        public static MenuCarUpgradeScreenController ScreenController
        {
            get
            {
                return Singleton<ScreenManager>.Instance.GetScreen<MenuCarUpgradeScreenController>();
            }
        }

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            // The cast requires the scene's view to be a MenuCarUpgradeScreenView.
            _menuCarUpgradeScreenView = (MenuCarUpgradeScreenView)_screenView;
        }

        public override void OnControlsActivate(bool isEnable)
        {
            base.OnControlsActivate(isEnable);

            if (isEnable)
            {
                // Remove-then-add keeps repeated enable calls from stacking duplicate handlers on
                // the buttons.
                _menuCarUpgradeScreenView.ButtonClose.OnInputClickEvent -= new OnInputClickDelegate(OnButtonCloseClick);
                _menuCarUpgradeScreenView.ButtonClose.OnInputClickEvent += new OnInputClickDelegate(OnButtonCloseClick);

                _menuCarUpgradeScreenView.ButtonBuyUpgrade.OnInputClickEvent -= new OnInputClickDelegate(OnButtonBuyUpgradeClick);
                _menuCarUpgradeScreenView.ButtonBuyUpgrade.OnInputClickEvent += new OnInputClickDelegate(OnButtonBuyUpgradeClick);
            }
            else
            {
                _menuCarUpgradeScreenView.ButtonClose.OnInputClickEvent -= new OnInputClickDelegate(OnButtonCloseClick);
                _menuCarUpgradeScreenView.ButtonBuyUpgrade.OnInputClickEvent -= new OnInputClickDelegate(OnButtonBuyUpgradeClick);
            }
        }

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();

            _menuCarUpgradeScreenView.CheckLoad();
            _menuCarUpgradeScreenView.StartTweensTransition(true);
            _menuCarUpgradeScreenView.Setup();

            MenuBackground3DScreenController.ScreenController.SwitchCameraAngle(MenuBackground3DScreenController.CameraAngle.Stylish, true, true);
            MenuBackground3DScreenController.ScreenController.EnableCarRotationDragInput(true, 2f);
            MenuBackground3DScreenController.ScreenController.ShowCarBarsPanel(true, true);
            MenuBackground3DScreenController.ScreenController.ShowCarNamePanel(true, true);

            AnalyticsManager.Instance.SendScreen("Upgrades");
        }

        private void OnButtonCloseClick(IControlInput controlInput, PointerEventData eventData)
        {
            // Close is ignored while the ScreenManager is transitioning or loading, so a click
            // mid-transition does not start a second close.
            if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                _menuCarUpgradeScreenView.StartTweensTransition(false);
                Singleton<ScreenManager>.Instance.CloseScreen(Singleton<ScreenManager>.Instance.GetScreenChannel(this));

                MenuBackground3DScreenController.ScreenController.ShowCarBarsPanel(false, true);
            }
        }

        /// <summary>
        /// Unlike close, this handler has no transition-state check; it runs whenever the button
        /// fires while controls are enabled.
        /// </summary>
        private void OnButtonBuyUpgradeClick(IControlInput controlInput, PointerEventData eventData)
        {
            string keyName = _menuCarUpgradeScreenView.GetCurrentUpgradeKeyName();
            // The price is read before TryToBuyUpgrade, so analytics receives the value quoted
            // ahead of the purchase rather than one read after the level has changed.
            int price = UserManager.Instance.UserSelectedCarInstance.GetUpgradeNextLevelPrice(keyName);

            if (UserManager.Instance.TryToBuyUpgrade(UserManager.Instance.UserSelectedCarInstance, keyName))
            {
                // Labels are refreshed only after a successful purchase; a failed attempt leaves
                // the view and analytics untouched.
                _menuCarUpgradeScreenView.RefreshLabels();

                // The level is read after the purchase, so the reported level is the one just
                // reached.
                int level = UserManager.Instance.UserSelectedCarInstance.GetUpgradeCurrentLevel(keyName);
                AnalyticsManager.Instance.SendEventUpgrades(keyName, level, price);
            }
        }
    }
}
