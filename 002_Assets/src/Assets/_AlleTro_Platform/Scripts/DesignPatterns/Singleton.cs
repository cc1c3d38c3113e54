namespace TaldeNor.DesignPatterns
{
	using UnityEngine;

	/// <summary>
	///   Un MonoBehaviour con el patron de diseño "Singleton"
	/// </summary>
	/// <typeparam name="T">Clase que va a derivar de Singleton</typeparam>
	public abstract class Singleton<T> : MonoBehaviour
		where T : MonoBehaviour
	{

		#region Public static members

		/// <summary>
		///   Acceso global a la instancia singleton
		/// </summary>
		public static T Instance
		{
			// Static fields exist per closed type, so each T has its own instance. Null once the
			// registered instance is destroyed.
			get
			{
				if (s_isDestroyed)
					return null;

				if (s_instance == null)
					return null;

				return s_instance;
			}
		}
		#endregion


		#region Private static members

		private static T s_instance;
		private static bool s_isDestroyed = false;

		#endregion


		#region MonoBehaviour callbacks
		/// <summary>
		///   Codigo inicial del Singleton
		/// </summary>
		protected virtual void Awake()
		{
			if (s_instance != null)
				Debug.LogError("Existe más de una instancia de " + this.GetType().Name);

			// A later instance replaces the earlier one after the error is logged.
			s_instance = this as T; 
			s_isDestroyed = false;
		}

		/// <summary>
		///   Código final del destructor
		/// </summary>
		private void OnDestroy()
		{
			// Destroying a duplicate leaves the registered instance in place.
			if (s_instance != this)
				return;

			s_instance = null;
			s_isDestroyed = true;
		}
		#endregion

	}
}
