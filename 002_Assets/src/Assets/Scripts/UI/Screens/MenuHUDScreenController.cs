/*
 * Keeps the menu HUD's fuel and coin display in step with UserManager. On load it gives the view
 * the current values and subscribes to the fuel and coin change events, and on destroy it
 * unsubscribes. The fuel button opens the fuel purchase popup. Another screen can call
 * StopUpdatingCoins to freeze the coin counter, then ResumeUpdatingCoins to animate it to the
 * current total.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using TaldeNor.DesignPatterns;
using TaldeNor.UI;

using Game.Managers;



namespace Game.UI
{

	public class MenuHUDScreenController : ScreenController
	{
		
		private MenuHUDScreenView _menuHUDScreenView;
		private bool _updateCoins = true;


		public override string SceneName { get { return "SCR_MenuHUD"; } }
		/// <summary>
		/// This screen is kept loaded, so these subscriptions last until OnScreenDestroy.
		/// </summary>
		public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.KeepAlways; } }
		public static MenuHUDScreenController ScreenController { get { return ScreenManager.Instance.GetScreen <MenuHUDScreenController> (); } }


		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded ();

			_menuHUDScreenView = _screenView as MenuHUDScreenView;
			_menuHUDScreenView.Setup (UserManager.Instance.UserFuel, UserManager.Instance.UserCoins);

			// Removing each handler before adding it prevents duplicate subscriptions if the
			// screen loads again.
			UserManager.Instance.OnFuelChange -= this.OnFuelChange;
			UserManager.Instance.OnFuelChange += this.OnFuelChange;

			UserManager.Instance.OnCoinsChange -= this.OnCoinsChange;
			UserManager.Instance.OnCoinsChange += this.OnCoinsChange;
		}

		

		public override void OnScreenDestroy()
		{
			UserManager.Instance.OnFuelChange -= this.OnFuelChange;
			UserManager.Instance.OnCoinsChange -= this.OnCoinsChange;
		}


		public override void OnControlsActivate (bool isEnable)
		{
			base.OnControlsActivate (isEnable);
			
			if (isEnable)
			{
				_menuHUDScreenView.ButtonFuel.OnInputClickEvent -= this.OnButtonFuelClick;
				_menuHUDScreenView.ButtonFuel.OnInputClickEvent += this.OnButtonFuelClick;
			}
			else
			{
				_menuHUDScreenView.ButtonFuel.OnInputClickEvent -= this.OnButtonFuelClick;
			}
		}
		


		public void StopUpdatingCoins ()
		{
			_updateCoins = false;
		}
		


		/// <summary>
		/// A negative delay sets the coin text at once; a delay of zero or more animates from the
		/// shown value after that many seconds.
		/// </summary>
		public void ResumeUpdatingCoins (float delaySeconds = -1f)
		{
			_updateCoins = true;
			_menuHUDScreenView.UpdateCoins (UserManager.Instance.UserCoins, delaySeconds);
		}



		public void BuyFuel ()
		{
			// The click handler ignores its arguments, so nulls are passed to reuse it from code.
			OnButtonFuelClick (null, null);
		}



		void OnButtonFuelClick (IControlInput controlInput, PointerEventData eventData)
		{
			// Clicks during a screen transition or load are ignored.
			if (!ScreenManager.Instance.IsInTransitionOrLoadingState ())
			{
				ScreenController extScreen = ScreenManager.Instance.LoadAsyncOrGetScreen <MenuBuyFuelScreenController> (false);
				ScreenManager.Instance.ShowScreenPopup (extScreen, new ScreenManager.ShowParametersPopup (0f, 0f, 0.3f, new ScreenTransitionAlpha ()));
			}
		}



		void OnFuelChange (int oldValue, int newValue)
		{
			_menuHUDScreenView.FuelChange (oldValue, newValue);
		}

		void OnCoinsChange (int oldValue, int newValue)
		{
			// While updating is paused, coin changes are dropped; ResumeUpdatingCoins later
			// catches the display up from UserManager.
			if (_updateCoins)
			{
				_menuHUDScreenView.CoinsChange (oldValue, newValue);
			}
		}

	}

}
