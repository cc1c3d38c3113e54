/*
 * Drives the options menu. While controls are enabled, it attaches handlers to the view's buttons
 * and toggles, and it detaches them when controls are disabled. Each handler first checks that the
 * screen manager is not in a transition or loading state. It then stores the changed setting in
 * the user manager, passes sound and music choices to the audio manager as full or zero volume,
 * and asks the view to redraw its toggles. Activation turns the 3D menu background camera to its
 * rear angle, and closing turns it back to the default angle.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TaldeNor.DesignPatterns;
using TaldeNor.Audio;
using TaldeNor.UI;
using Game.Managers;

namespace Game.UI
{
	// MenuOptionsScreenController ---------------------------------------------
	public class MenuOptionsScreenController : ScreenController
	{
		// Properties -----------------------------------------------

		public override string SceneName { get { return "SCR_MenuOptions"; } }
		public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.KeepAlways; } }

		/// <summary>
		/// Fetched from the screen manager on every access rather than cached, so it returns
		/// whatever instance the manager currently holds.
		/// </summary>
		public static MenuOptionsScreenController ScreenController { get { return Singleton<ScreenManager>.Instance.GetScreen<MenuOptionsScreenController>(); } }

		// ScreenController Overrides  ------------------------------

		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();

			// The cast gives null if the loaded view is not a MenuOptionsScreenView, and every
			// later handler uses this field, so the scene's view must be of that type.
			_menuOptionsScreenView = _screenView as MenuOptionsScreenView;
		}

		public override void OnControlsActivate(bool isEnable)
		{
			base.OnControlsActivate(isEnable);

			if (isEnable)
			{
				// Removing before adding keeps each handler attached exactly once even if controls
				// are enabled several times in a row; removing a handler that is not attached does
				// nothing.
				_menuOptionsScreenView.ButtonClose.OnInputClickEvent -= OnButtonCloseClick;
				_menuOptionsScreenView.ButtonClose.OnInputClickEvent += OnButtonCloseClick;

				// The background control shares the close handler, so tapping it closes the screen
				// the same way the close button does.
				_menuOptionsScreenView.ButtonBackground.OnInputClickEvent -= OnButtonCloseClick;
				_menuOptionsScreenView.ButtonBackground.OnInputClickEvent += OnButtonCloseClick;

				_menuOptionsScreenView.ToggleSound.OnInputClickEvent -= OnToggleSoundClick;
				_menuOptionsScreenView.ToggleSound.OnInputClickEvent += OnToggleSoundClick;

				_menuOptionsScreenView.ToggleMusic.OnInputClickEvent -= OnToggleMusicClick;
				_menuOptionsScreenView.ToggleMusic.OnInputClickEvent += OnToggleMusicClick;

				_menuOptionsScreenView.ToggleNotifications.OnInputClickEvent -= OnToggleNotificationsClick;
				_menuOptionsScreenView.ToggleNotifications.OnInputClickEvent += OnToggleNotificationsClick;

				_menuOptionsScreenView.ButtonRateUs.OnInputClickEvent -= OnButtonRateUsClick;
				_menuOptionsScreenView.ButtonRateUs.OnInputClickEvent += OnButtonRateUsClick;

				_menuOptionsScreenView.ButtonCredits.OnInputClickEvent -= OnButtonCreditsClick;
				_menuOptionsScreenView.ButtonCredits.OnInputClickEvent += OnButtonCreditsClick;

				_menuOptionsScreenView.ButtonContactUs.OnInputClickEvent -= OnButtonContactUsClick;
				_menuOptionsScreenView.ButtonContactUs.OnInputClickEvent += OnButtonContactUsClick;
			}
			else
			{
				_menuOptionsScreenView.ButtonClose.OnInputClickEvent -= OnButtonCloseClick;
				_menuOptionsScreenView.ButtonBackground.OnInputClickEvent -= OnButtonCloseClick;
				_menuOptionsScreenView.ToggleSound.OnInputClickEvent -= OnToggleSoundClick;
				_menuOptionsScreenView.ToggleMusic.OnInputClickEvent -= OnToggleMusicClick;
				_menuOptionsScreenView.ToggleNotifications.OnInputClickEvent -= OnToggleNotificationsClick;
				_menuOptionsScreenView.ButtonRateUs.OnInputClickEvent -= OnButtonRateUsClick;
				_menuOptionsScreenView.ButtonCredits.OnInputClickEvent -= OnButtonCreditsClick;
				_menuOptionsScreenView.ButtonContactUs.OnInputClickEvent -= OnButtonContactUsClick;
			}
		}

		public override void OnScreenActivate()
		{
			base.OnScreenActivate();

			// Repainting on every activation makes the toggles match the stored settings each time
			// the screen is shown, not only after the first load.
			_menuOptionsScreenView.UpdateButtonsState();

			MenuBackground3DScreenController.ScreenController.SwitchCameraAngle(MenuBackground3DScreenController.CameraAngle.Rear, true, true);

			// Analytics
			AnalyticsManager appAnalytics = Singleton<AnalyticsManager>.Instance;
			appAnalytics.SendScreen("Options");
		}

		// Callbacks ------------------------------------------------

		private void OnButtonCloseClick(IControlInput controlInput, PointerEventData eventData)
		{
			if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				// Closes whichever channel the manager has this screen on, then restores the
				// default camera angle to undo the rear angle set on activation.
				Singleton<ScreenManager>.Instance.CloseScreen(Singleton<ScreenManager>.Instance.GetScreenChannel(this));

				MenuBackground3DScreenController.ScreenController.SwitchCameraAngle(MenuBackground3DScreenController.CameraAngle.Default, true, true);
			}
		}

		private void OnToggleSoundClick(IControlInput controlInput, PointerEventData eventData)
		{
			if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				// Flips the stored flag and then derives the volume from the new value; for
				// example, sound on becomes off and VolumeSoundFX is set to 0.0, and a second tap
				// restores 1.0. There is no level in between.
				Singleton<UserManager>.Instance.UserSettingsSound = !Singleton<UserManager>.Instance.UserSettingsSound;
				Singleton<AudioManager>.Instance.VolumeSoundFX = Singleton<UserManager>.Instance.UserSettingsSound ? 1.0f : 0.0f;

				_menuOptionsScreenView.UpdateButtonsState();
			}
		}

		private void OnToggleMusicClick(IControlInput controlInput, PointerEventData eventData)
		{
			if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				// Same scheme as sound: the music flag flips and VolumeMusic becomes 1.0 when on
				// and 0.0 when off.
				Singleton<UserManager>.Instance.UserSettingsMusic = !Singleton<UserManager>.Instance.UserSettingsMusic;
				Singleton<AudioManager>.Instance.VolumeMusic = Singleton<UserManager>.Instance.UserSettingsMusic ? 1.0f : 0.0f;

				_menuOptionsScreenView.UpdateButtonsState();
			}
		}

		private void OnToggleNotificationsClick(IControlInput controlInput, PointerEventData eventData)
		{
			if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				// Only the stored flag changes here; no audio or other system is updated, and the
				// view redraw picks up the new value.
				Singleton<UserManager>.Instance.UserSettingsNotifications = !Singleton<UserManager>.Instance.UserSettingsNotifications;

				_menuOptionsScreenView.UpdateButtonsState();
			}
		}

		private void OnButtonRateUsClick(IControlInput controlInput, PointerEventData eventData)
		{
			if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				UniRate.Instance.RateIfNetworkAvailable();
			}
		}

		private void OnButtonCreditsClick(IControlInput controlInput, PointerEventData eventData)
		{
			if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
			}
		}

		private void OnButtonContactUsClick(IControlInput controlInput, PointerEventData eventData)
		{
			if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				string email = AppEventHandlerData.Instance.SupportEmail;
				// The subject is built from the product name and version; for example, a product
				// named Demo at version 1.2 gives "Demo 1.2 Feedback". The address comes from
				// AppEventHandlerData.
				string subject = Application.productName + " " + Application.version + " Feedback";
				AndroidSocialGate.SendMail(string.Empty, string.Empty, subject, email, null);
			}
		}

		// Members --------------------------------------------------

		MenuOptionsScreenView	_menuOptionsScreenView;
	}
}
