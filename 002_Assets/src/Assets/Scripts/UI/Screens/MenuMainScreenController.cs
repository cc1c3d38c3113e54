/*
 * Runs the persistent main menu: it wires the race, garage, upgrade and options buttons while
 * controls are enabled and sets up the 3D background each time the screen activates. Race, garage
 * and upgrade push their screens on channel 5 with 0.3-second alpha fades. Options opens as a
 * popup instead. Every handler does nothing while a transition or load is running.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using TaldeNor.DesignPatterns;
using TaldeNor.UI;

using Game.Managers;



namespace Game.UI
{

	public class MenuMainScreenController : ScreenController
	{
		
		private MenuMainScreenView _menuMainScreenView;


		public override string SceneName { get { return "SCR_MenuMain"; } }
		public override string AudioName { get { return "Audio/Music/music_menu_loop_1"; } }
		public override float AudioVolume { get { return 1f; } }
		public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.KeepAlways; } }
		public static MenuMainScreenController ScreenController { get { return ScreenManager.Instance.GetScreen <MenuMainScreenController> (); } }

		
		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded ();

			_menuMainScreenView = _screenView as MenuMainScreenView;
		}



		/// <summary>
		/// Handlers are attached only while controls are enabled and removed when they are
		/// disabled; removing before adding avoids duplicates.
		/// </summary>
		public override void OnControlsActivate (bool isEnable)
		{
			base.OnControlsActivate (isEnable);
			
			if (isEnable)
			{
				_menuMainScreenView.ButtonRace.OnInputClickEvent -= this.OnButtonRaceClick;
				_menuMainScreenView.ButtonRace.OnInputClickEvent += this.OnButtonRaceClick;

				_menuMainScreenView.ButtonGarage.OnInputClickEvent -= this.OnButtonGarageClick;
				_menuMainScreenView.ButtonGarage.OnInputClickEvent += this.OnButtonGarageClick;

				_menuMainScreenView.ButtonUpgrade.OnInputClickEvent -= this.OnButtonUpgradeClick;
				_menuMainScreenView.ButtonUpgrade.OnInputClickEvent += this.OnButtonUpgradeClick;

				_menuMainScreenView.ButtonOptions.OnInputClickEvent -= this.OnButtonOptionsClick;
				_menuMainScreenView.ButtonOptions.OnInputClickEvent += this.OnButtonOptionsClick;
			}
			else
			{
				_menuMainScreenView.ButtonRace.OnInputClickEvent -= this.OnButtonRaceClick;
				_menuMainScreenView.ButtonGarage.OnInputClickEvent -= this.OnButtonGarageClick;
				_menuMainScreenView.ButtonUpgrade.OnInputClickEvent -= this.OnButtonUpgradeClick;
				_menuMainScreenView.ButtonOptions.OnInputClickEvent -= this.OnButtonOptionsClick;
			}
		}



		/// <summary>
		/// On every activation the background returns to the default camera angle, allows dragging
		/// to rotate the car, shows the car name panel and sends a screen event to analytics.
		/// </summary>
		public override void OnScreenActivate ()
		{
			base.OnScreenActivate ();
			MenuBackground3DScreenController.ScreenController.SwitchCameraAngle (MenuBackground3DScreenController.CameraAngle.Default, true, true);
			MenuBackground3DScreenController.ScreenController.EnableCarRotationDragInput (true, 0f);
			MenuBackground3DScreenController.ScreenController.ShowCarNamePanel (true, true);
			AnalyticsManager.Instance.SendScreen ("MainMenu");
		}



		void OnButtonRaceClick (IControlInput controlInput, PointerEventData eventData)
		{
			if (!ScreenManager.Instance.IsInTransitionOrLoadingState ())
			{
				ScreenController extScreen = ScreenManager.Instance.LoadAsyncOrGetScreen <MenuSelectGameModeScreenController> (false);
				// Push mode keeps the main menu underneath, and the new screen fades in over 0.3
				// seconds.
				ScreenManager.Instance.ShowScreen (extScreen, new ScreenManager.ShowParameters(channel: 5, mode: ScreenManager.ShowMode.Push, transitionDuration: 0.3f,
					transitionIn: new ScreenTransitionAlpha (),
					transitionOut: new ScreenTransitionAlpha ()));
				
				// The race flow hides the car name panel; OnScreenActivate shows it again when the
				// main menu comes back.
				MenuBackground3DScreenController.ScreenController.ShowCarNamePanel (false, true);
			}
		}



		void OnButtonGarageClick (IControlInput controlInput, PointerEventData eventData)
		{
			if (!ScreenManager.Instance.IsInTransitionOrLoadingState ())
			{
				ScreenController extScreen = ScreenManager.Instance.LoadAsyncOrGetScreen <MenuCarGarageScreenController> (false);
				ScreenManager.Instance.ShowScreen (extScreen, new ScreenManager.ShowParameters(channel: 5, mode: ScreenManager.ShowMode.Push, transitionDuration: 0.3f,
					transitionIn: new ScreenTransitionAlpha (),
					transitionOut: new ScreenTransitionAlpha ()));
			}
		}



		void OnButtonUpgradeClick (IControlInput controlInput, PointerEventData eventData)
		{
			if (!ScreenManager.Instance.IsInTransitionOrLoadingState ())
			{
				ScreenController extScreen = ScreenManager.Instance.LoadAsyncOrGetScreen <MenuCarUpgradeScreenController> (false);
				ScreenManager.Instance.ShowScreen (extScreen, new ScreenManager.ShowParameters(channel: 5, mode: ScreenManager.ShowMode.Push, transitionDuration: 0.3f,
					transitionIn: new ScreenTransitionAlpha (),
					transitionOut: new ScreenTransitionAlpha ()));
			}
		}



		void OnButtonOptionsClick (IControlInput controlInput, PointerEventData eventData)
		{
			if (!ScreenManager.Instance.IsInTransitionOrLoadingState ())
			{
				ScreenController extScreen = ScreenManager.Instance.LoadAsyncOrGetScreen <Game.UI.MenuOptionsScreenController> (false);
				// Options opens as a popup with a 0.3-second alpha fade, without replacing the
				// main menu on channel 5.
				ScreenManager.Instance.ShowScreenPopup (extScreen, new ScreenManager.ShowParametersPopup (0f, 0f, 0.3f, new ScreenTransitionAlpha ()));
			}
		}
		
	}

}
