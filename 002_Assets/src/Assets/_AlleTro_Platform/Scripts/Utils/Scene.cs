namespace TaldeNor.Utils
{
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	///   Utilidades para buscar componentes en la jerarquia de una escena
	/// </summary>
	public static class Scene
	{
		#region Public members

		/// <summary>
		///   Retorna el primer componente T de la jerarquia (en profundidad, incluidos los objetos inactivos) o null
		/// </summary>
		public static T SearchForFirstComponentInHierarchy<T>(GameObject root) where T : Component
		{
			return root.GetComponentInChildren<T>(true);
		}

		/// <summary>
		///   Agrega a la lista todos los componentes T de la jerarquia, incluidos los de objetos inactivos
		/// </summary>
		public static void SearchForAllComponentsInHierarchy<T>(GameObject root, ref List<T> list) where T : Component
		{
			list.AddRange(root.GetComponentsInChildren<T>(true));
		}

		#endregion
	}
}
