/*
 * Holds the main menu's four serialized buttons and exposes them read-only, so
 * MenuMainScreenController can attach and remove its click handlers.
 */
using UnityEngine;
using UnityEngine.UI;

using TaldeNor.UI;
using TaldeNor.DesignPatterns;
using TaldeNor.Audio;



namespace Game.UI
{
	public class MenuMainScreenView : ScreenView
	{

		
		#pragma warning disable 169
		[SerializeField]
		ControlInput _buttonRace;
		[SerializeField]
		ControlInput _buttonGarage;
		[SerializeField]
		ControlInput _buttonUpgrade;
		[SerializeField]
		ControlInput _buttonOptions;
		#pragma warning restore 169

		

		
		public ControlInput ButtonRace { get { return _buttonRace; } }
		public ControlInput ButtonGarage { get { return _buttonGarage; } }
		public ControlInput ButtonUpgrade { get { return _buttonUpgrade; } }
		public ControlInput ButtonOptions { get { return _buttonOptions; } }

	}

}
