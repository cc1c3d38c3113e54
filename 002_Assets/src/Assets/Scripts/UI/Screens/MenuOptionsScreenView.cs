/*
 * Presents the options menu. It exposes its inspector-assigned controls so the controller can
 * subscribe to them, and it writes the app version into a label on start. On request, it repaints
 * the sound, music and notification toggles from the user manager's stored settings, swapping each
 * toggle's Image override sprite and setting its label to the on or off text.
 */
using UnityEngine;
using UnityEngine.UI;
using TaldeNor.DesignPatterns;
using TaldeNor.UI;
using Game.Managers;

namespace Game.UI
{
	// MenuOptionsScreenView ----------------------------------------------
	public class MenuOptionsScreenView : ScreenView
	{
		// Properties -----------------------------------------------

		public ControlInput ButtonClose { get { return _buttonClose; } }
		public ControlInput ButtonBackground { get { return _buttonBackground; } }
		public ControlInput ToggleSound { get { return _toggleSound; } }
		public ControlInput ToggleMusic { get { return _toggleMusic; } }
		public ControlInput ToggleNotifications { get { return _toggleNotifications; } }
		public ControlInput ButtonRateUs { get { return _buttonRateUs; } }
		public ControlInput ButtonCredits { get { return _buttonCredits; } }
		public ControlInput ButtonContactUs { get { return _buttonContactUs; } }

		// MonoBehaviour Overrides ----------------------------------

		void Start()
		{
			// Application.version is inserted into the format constant once at start; the label is
			// not refreshed afterwards.
			_textVersion.text = string.Format(GlobalConstants.Text_MenuOptions_VersionFormat, Application.version);			
		}

		// Interface Methods ----------------------------------------
		public void UpdateButtonsState()
		{
			// Reads each setting fresh from the user manager, so this must be called after any
			// change for the toggles to match the stored values.
			SetButtonState(_toggleSound, _textToggleSound, Singleton<UserManager>.Instance.UserSettingsSound);
			SetButtonState(_toggleMusic, _textToggleMusic, Singleton<UserManager>.Instance.UserSettingsMusic);
			SetButtonState(_toggleNotifications, _textToggleNotifications, Singleton<UserManager>.Instance.UserSettingsNotifications);
		}

		// Implementation -------------------------------------------
		private void SetButtonState(ControlInput button, Text text, bool state)
		{
			if (state)
			{
				// overrideSprite changes what the Image displays without replacing its assigned
				// sprite. The button's GameObject must carry an Image component, or GetComponent
				// returns null here.
				button.gameObject.GetComponent<Image>().overrideSprite = _spriteButtonOn;
				text.text = GlobalConstants.Text_MenuOptions_ON;
			}
			else
			{
				button.gameObject.GetComponent<Image>().overrideSprite = _spriteButtonOff;
				text.text = GlobalConstants.Text_MenuOptions_OFF;
			}
		}

		// Members --------------------------------------------------

		[SerializeField]
		private ControlInput	_buttonClose;
		[SerializeField]
		private ControlInput	_buttonBackground;

		[SerializeField]
		private ControlInput	_toggleSound;
		[SerializeField]
		private ControlInput	_toggleMusic;
		[SerializeField]
		private ControlInput	_toggleNotifications;

		[SerializeField]
		private Text			_textToggleSound;
		[SerializeField]
		private Text			_textToggleMusic;
		[SerializeField]
		private Text			_textToggleNotifications;
		[SerializeField]
		private Text			_textVersion;

		[SerializeField]
		private ControlInput	_buttonRateUs;
		[SerializeField]
		private ControlInput	_buttonCredits;
		[SerializeField]
		private ControlInput	_buttonContactUs;

		/// <summary>
		/// The on and off sprites are assigned in the inspector; SetButtonState chooses between
		/// them by the setting's value.
		/// </summary>
		[SerializeField]
		private Sprite			_spriteButtonOn;
		[SerializeField]
		private Sprite			_spriteButtonOff;
	}
}
