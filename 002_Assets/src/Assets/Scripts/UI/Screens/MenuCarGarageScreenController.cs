/*
 * Controls the car garage screen. On activation the view builds its thumbnail strip once, slides
 * its panel in and syncs its buttons to the user's current car. The shared 3D background is then
 * switched to the rotate camera, with drag rotation and the car bars panel on. During control
 * activation it subscribes to the view's typed events rather than to raw buttons, so the view
 * decides which car index each event carries. Back slides the panel out, closes the channel and
 * hands the selected car back to the background. Buy and select write the user's car model through
 * UserManager.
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

    public class MenuCarGarageScreenController : ScreenController
    {
        // Vars.
        private MenuCarGarageScreenView _menuCarGarageScreenView;

        public override string SceneName
        {
            get
            {
                return "SCR_MenuCarGarage";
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

        public static MenuCarGarageScreenController ScreenController
        {
            get
            {
                return Singleton<ScreenManager>.Instance.GetScreen<MenuCarGarageScreenController>();
            }
        }

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            // The cast requires the scene's view to be a MenuCarGarageScreenView.
            _menuCarGarageScreenView = (MenuCarGarageScreenView)_screenView;
        }

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();

            // CheckLoad must come before Setup, because Setup iterates the thumbnail list and that
            // list is created only inside CheckLoad.
            _menuCarGarageScreenView.CheckLoad();
            _menuCarGarageScreenView.StartTweensTransition(true);
            _menuCarGarageScreenView.Setup();

            MenuBackground3DScreenController.ScreenController.SwitchCameraAngle(MenuBackground3DScreenController.CameraAngle.Rotate, true, true);
            MenuBackground3DScreenController.ScreenController.EnableCarRotationDragInput(true, 3f);
            MenuBackground3DScreenController.ScreenController.ShowCarBarsPanel(true, true);
            MenuBackground3DScreenController.ScreenController.SwitchCar(null, null, true);

            AnalyticsManager.Instance.SendScreen("Garage");
        }

        public override void OnControlsActivate(bool isEnable)
        {
            base.OnControlsActivate(isEnable);

            if (isEnable)
            {
                // Remove-then-add on each view event keeps repeated enable calls from stacking
                // duplicate handlers.
                _menuCarGarageScreenView.OnButtonBackClick -= new MenuCarGarageScreenView.ButtonBackClickEventHandler(OnButtonCloseClick);
                _menuCarGarageScreenView.OnButtonBackClick += new MenuCarGarageScreenView.ButtonBackClickEventHandler(OnButtonCloseClick);

                _menuCarGarageScreenView.OnButtonBuyCarClick -= new MenuCarGarageScreenView.ButtonBuyCarClickEventHandler(OnButtonBuyCarClick);
                _menuCarGarageScreenView.OnButtonBuyCarClick += new MenuCarGarageScreenView.ButtonBuyCarClickEventHandler(OnButtonBuyCarClick);

                _menuCarGarageScreenView.OnButtonSelectCarClick -= new MenuCarGarageScreenView.ButtonSelectCarClickEventHandler(OnButtonSelectCarClick);
                _menuCarGarageScreenView.OnButtonSelectCarClick += new MenuCarGarageScreenView.ButtonSelectCarClickEventHandler(OnButtonSelectCarClick);

                _menuCarGarageScreenView.OnButtonCarThumbnailClick -= new MenuCarGarageScreenView.ButtonCarThumbnailClickEventHandler(OnButtonCarThumbnailClick);
                _menuCarGarageScreenView.OnButtonCarThumbnailClick += new MenuCarGarageScreenView.ButtonCarThumbnailClickEventHandler(OnButtonCarThumbnailClick);
            }
            else
            {
                _menuCarGarageScreenView.OnButtonBackClick -= new MenuCarGarageScreenView.ButtonBackClickEventHandler(OnButtonCloseClick);
                _menuCarGarageScreenView.OnButtonBuyCarClick -= new MenuCarGarageScreenView.ButtonBuyCarClickEventHandler(OnButtonBuyCarClick);
                _menuCarGarageScreenView.OnButtonSelectCarClick -= new MenuCarGarageScreenView.ButtonSelectCarClickEventHandler(OnButtonSelectCarClick);
                _menuCarGarageScreenView.OnButtonCarThumbnailClick -= new MenuCarGarageScreenView.ButtonCarThumbnailClickEventHandler(OnButtonCarThumbnailClick);
            }
        }

        /// <summary>
        /// Receives the view's selected car, not the one merely being browsed. So when leaving, the
        /// background switches back to the car in use, with forward set to false. Nothing happens
        /// while the ScreenManager is transitioning or loading.
        /// </summary>
        private void OnButtonCloseClick(CarBehaviour carBehaviour, CarInstance carInstance)
        {
            if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                // Starts the slide-out tween before the close call.
                _menuCarGarageScreenView.StartTweensTransition(false);
                Singleton<ScreenManager>.Instance.CloseScreen(Singleton<ScreenManager>.Instance.GetScreenChannel(this));

                MenuBackground3DScreenController.ScreenController.ShowCarBarsPanel(false, true);
                MenuBackground3DScreenController.ScreenController.SwitchCar(carBehaviour, carInstance, false);
            }
        }

        /// <summary>
        /// The model changes only when TryToBuyCar reports success. The view is then told to mark
        /// the car being browsed as the selected one.
        /// </summary>
        private void OnButtonBuyCarClick(CarInstance carInstance)
        {
            if (UserManager.Instance.TryToBuyCar(carInstance))
            {
                UserManager.Instance.UserCarModel = carInstance.CarClassId;

                _menuCarGarageScreenView.BuyCarSuccess();
            }
        }

        /// <summary>
        /// No ownership check is made here; the view shows the select button only for owned cars
        /// that are not already in use.
        /// </summary>
        private void OnButtonSelectCarClick(CarInstance carInstance)
        {
            UserManager.Instance.UserCarModel = carInstance.CarClassId;

            // The car is assigned to the user before the selection event is sent to analytics.
            AnalyticsManager.Instance.SendEventCarSelected();
        }

        /// <summary>
        /// Forwards the browsed car to the 3D background. The forward flag is true when the clicked
        /// thumbnail's index is higher than the one previously shown.
        /// </summary>
        private void OnButtonCarThumbnailClick(CarBehaviour carBehaviour, CarInstance carInstance, bool forward)
        {
            MenuBackground3DScreenController.ScreenController.SwitchCar(carBehaviour, carInstance, forward);
        }
    }
}
