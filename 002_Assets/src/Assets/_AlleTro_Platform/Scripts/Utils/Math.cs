namespace TaldeNor.Utils
{
	using UnityEngine;

	/// <summary>
	///   Utilidades matematicas
	/// </summary>
	public static class Math
	{
		#region Public members

		/// <summary>
		///   Indica si un punto del mundo esta dentro de la caja (orientada) de un BoxCollider
		/// </summary>
		public static bool PointInsideBox(Vector3 worldPoint, BoxCollider box)
		{
			Vector3 local = box.transform.InverseTransformPoint(worldPoint) - box.center;
			Vector3 half = box.size * 0.5f;

			return Mathf.Abs(local.x) <= half.x && Mathf.Abs(local.y) <= half.y && Mathf.Abs(local.z) <= half.z;
		}

		/// <summary>
		///   Ruido Perlin en tres canales independientes, centrado en 0 y escalado por la amplitud
		/// </summary>
		/// <param name="time">Tiempo en segundos</param>
		/// <param name="amplitude">Amplitud del ruido</param>
		/// <param name="frequency">Frecuencia de muestreo</param>
		/// <param name="seed">Desplazamiento para decorrelar distintos usos</param>
		public static Vector3 Perlin3(float time, float amplitude, float frequency, float seed)
		{
			float t = time * frequency;

			return new Vector3(
				(Mathf.PerlinNoise(t, seed) - 0.5f) * 2.0f * amplitude,
				(Mathf.PerlinNoise(seed + 31.7f, t) - 0.5f) * 2.0f * amplitude,
				(Mathf.PerlinNoise(t + 73.1f, seed + 59.3f) - 0.5f) * 2.0f * amplitude);
		}

		#endregion
	}
}
