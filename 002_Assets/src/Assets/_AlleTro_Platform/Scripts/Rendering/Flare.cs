namespace TaldeNor.Rendering.Components
{
	using UnityEngine;

	/// <summary>
	///   Destello de una luz: su visibilidad (Alpha) sube mientras la camara principal la ve sin nada delante y baja si no
	/// </summary>
	public class Flare : MonoBehaviour
	{
		#region Public static members

		/// <summary>
		///   Camara contra la que se calcula la visibilidad de todos los destellos
		/// </summary>
		public static Camera MainCamera { get; set; }

		#endregion


		#region Private members

		[SerializeField]
		private float _fadeSpeed = 8.0f;

		private float _alpha;

		#endregion


		#region Public members

		/// <summary>
		///   Visibilidad actual del destello, de 0 a 1
		/// </summary>
		public float Alpha
		{
			get { return _alpha; }
		}

		#endregion


		#region MonoBehaviour callbacks

		private void Update()
		{
			float target = IsVisible() ? 1.0f : 0.0f;
			_alpha = Mathf.MoveTowards(_alpha, target, _fadeSpeed * Time.unscaledDeltaTime);
		}

		#endregion


		#region Private methods

		/// <summary>
		///   Delante de la camara, dentro de la vista y sin ningun collider entre la camara y la luz
		/// </summary>
		private bool IsVisible()
		{
			if (MainCamera == null)
				return false;

			Vector3 viewport = MainCamera.WorldToViewportPoint(transform.position);
			if (viewport.z <= 0.0f || viewport.x < 0.0f || viewport.x > 1.0f || viewport.y < 0.0f || viewport.y > 1.0f)
				return false;

			Vector3 cameraPosition = MainCamera.transform.position;
			Vector3 toLight = transform.position - cameraPosition;
			RaycastHit hit;

			return !Physics.Raycast(cameraPosition, toLight, out hit, toLight.magnitude * 0.99f);
		}

		#endregion
	}
}
