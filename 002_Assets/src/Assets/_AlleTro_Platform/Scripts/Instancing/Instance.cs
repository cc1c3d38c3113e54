namespace TaldeNor.Instancing
{
	using UnityEngine;

	/// <summary>
	///   Clase base para instancias que interactuan con el SceneManager
	/// </summary>
	public class Instance : MonoBehaviour
	{
		#region Delegates

		/// <summary>
		///   Delegado para avisar de la destruccion de la instancia
		/// </summary>
		public delegate void DestroyInstanceEventHandler(Instance instance);

		#endregion


		#region Events

		/// <summary>
		///   Evento invocado cuando la instancia se destruye
		///   Se invoca con la referencia a la instancia
		/// </summary>
		public event DestroyInstanceEventHandler OnDestroyInstance;


		/// <summary>
		///   Código final del destructor
		/// </summary>
		private void OnDestroy()
		{
			// Raised from Unity's OnDestroy, so subscribers hear of every destruction of this
			// component, scene unloads included.
			if (OnDestroyInstance != null)
				OnDestroyInstance(this);
		}

		#endregion
	}
}
