using UnityEngine;
using TaldeNor.DesignPatterns;

namespace Game.UI
{
	// AppEventHandlerData ------------------------------------------------------
	/// <summary>
	/// The app's data that the screens show or send: the support address, as set in the start scene.
	/// </summary>
	public class AppEventHandlerData : Singleton<AppEventHandlerData>
	{
		[SerializeField]
		private string _supportEmail = "support@driftracing.example";

		public string SupportEmail
		{
			get { return _supportEmail; }
		}
	}
}
