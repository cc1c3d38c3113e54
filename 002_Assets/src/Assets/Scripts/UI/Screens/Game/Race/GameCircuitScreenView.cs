/*
 * Empty view type that the race controller casts its view to.
 */
using UnityEngine;
using UnityEngine.UI;
using TaldeNor.DesignPatterns;
using TaldeNor.UI;

namespace Game.UI
{
	public class GameCircuitScreenView : ScreenView
	{


	}
}
