/*
 * Drives the fuel refill popup. When the scene loads it caches the typed view and writes the fuel
 * granted per video into the explanation text. While controls are enabled it listens to the video
 * and close buttons. Every frame it recomputes the countdown to the next refill and enables the
 * video button only while fuel is below the maximum. A video click shows an interstitial, adds
 * fuel, reports the fuel change to analytics and closes the screen on its channel.
 */
namespace Game.UI
{
    using TaldeNor.UI;
    using UnityEngine.EventSystems;
    using Documents;
    using TaldeNor.DesignPatterns;
    using Managers;
    using UnityEngine;
    using System;

    public class MenuBuyFuelScreenController : ScreenController
    {
        // Vars.
        private MenuBuyFuelScreenView _menuBuyFuelScreenView;

        public override string SceneName
        {
            get
            {
                return "SCR_MenuBuyFuel";
            }
        }

        public override ScreenManager.PersistenceHint Persistence
        {
            get
            {
                return ScreenManager.PersistenceHint.KeepAlways;
            }
        }

        /// <summary>
        /// Static shortcut that resolves the live instance through the ScreenManager singleton, so
        /// other screens can reach this controller without holding a reference.
        /// </summary>
        public static MenuBuyFuelScreenController ScreenController
        {
            get
            {
                return Singleton<ScreenManager>.Instance.GetScreen<MenuBuyFuelScreenController>();
            }
        }

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            // The cast requires the scene's view to be a MenuBuyFuelScreenView, or it throws
            // InvalidCastException. Until this runs the field is null, which is what Update checks
            // before touching the view.
            _menuBuyFuelScreenView = (MenuBuyFuelScreenView)_screenView;

            _menuBuyFuelScreenView.UpdateExplanationText(DocumentManager.GlobalParameters.NumFuelPerVideo.ToString());
        }

        public override void OnControlsActivate(bool isEnable)
        {
            base.OnControlsActivate(isEnable);

            if (isEnable)
            {
                // Removing before adding keeps repeated enable calls from registering the same
                // handler twice on the button event.
                _menuBuyFuelScreenView.ButtonVideo.OnInputClickEvent -= new OnInputClickDelegate(OnButtonVideoClick);
                _menuBuyFuelScreenView.ButtonVideo.OnInputClickEvent += new OnInputClickDelegate(OnButtonVideoClick);

                _menuBuyFuelScreenView.ButtonClose.OnInputClickEvent -= new OnInputClickDelegate(OnButtonCloseClick);
                _menuBuyFuelScreenView.ButtonClose.OnInputClickEvent += new OnInputClickDelegate(OnButtonCloseClick);
            }
            else
            {
                // On disable both handlers are detached, so clicks arriving while controls are off
                // do nothing.
                _menuBuyFuelScreenView.ButtonVideo.OnInputClickEvent -= new OnInputClickDelegate(OnButtonVideoClick);
                _menuBuyFuelScreenView.ButtonClose.OnInputClickEvent -= new OnInputClickDelegate(OnButtonCloseClick);
            }
        }

        protected void Update()
        {
            // Update can run before OnScreenLoaded has cached the view, so nothing is drawn until
            // the view exists.
            if (_menuBuyFuelScreenView != null)
            {
                // The next refill is the last refill time plus the configured interval. For
                // example, a last refill at 10:00 with 30 minutes gives 10:30, and at 10:12:05 the
                // remaining span is 17m 55s.
                DateTime nextRefillTime = UserManager.Instance.UserLastRefillDate.AddMinutes(DocumentManager.GlobalParameters.MinutesBetweenFuelRefill);

                // Once the refill moment has passed the span is negative, and the view then shows
                // its "full" text instead of a countdown.
                _menuBuyFuelScreenView.UpdateNextRefillTimeText(nextRefillTime - DateTime.Now);

                // The video button is enabled only while fuel is strictly below MaxFuel, so
                // reaching the cap greys it out every frame.
                _menuBuyFuelScreenView.SetVideoButtonActive((UserManager.Instance.UserFuel < DocumentManager.GlobalParameters.MaxFuel));
            }
        }

        private void OnButtonVideoClick(IControlInput controlInput, PointerEventData eventData)
        {
            bool watched = true;

            AdsManager.Instance.ShowInterstitial("UNITY-refill-fuel");

            if (watched)
            {
                // Grants the configured per-video amount through TryModifyFuel, and the same
                // amount is sent to analytics under the "Video" source.
                UserManager.Instance.TryModifyFuel(DocumentManager.GlobalParameters.NumFuelPerVideo);

                AnalyticsManager.Instance.SendEventFuelBalance("Video", DocumentManager.GlobalParameters.NumFuelPerVideo);

                // Closes whichever channel this screen occupies, as looked up from the
                // ScreenManager.
                Singleton<ScreenManager>.Instance.CloseScreen(Singleton<ScreenManager>.Instance.GetScreenChannel(this));
            }
        }

        private void OnButtonUseCoinsClick(IControlInput controlInput, PointerEventData eventData)
        {
            if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                GenericMessageScreenController.Global.Configure2Buttons("Buy coins", "Yes", "No",
                    true, false, 
                    null, null, 
                    null, 
                    true);

                GenericMessageScreenController.Global.ShowWithAlphaTransition();
            }
        }

        private void OnButtonCloseClick(IControlInput controlInput, PointerEventData eventData)
        {
            // Close is ignored while the ScreenManager is transitioning or loading, so a click
            // mid-transition does not start a second close.
            if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                Singleton<ScreenManager>.Instance.CloseScreen(Singleton<ScreenManager>.Instance.GetScreenChannel(this));
            }
        }
    }
}
