namespace TaldeNor.Utils
{
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	///   Extensiones para cambiar la transparencia de colores y graficos de UI
	/// </summary>
	public static class GraphicExtensions
	{
		#region Public members

		/// <summary>
		///   Cambia el alpha del color del grafico
		/// </summary>
		public static void SetAlpha(this Graphic graphic, float alpha)
		{
			graphic.color = graphic.color.SetAlpha(alpha);
		}

		/// <summary>
		///   Retorna una copia del color con otro alpha
		/// </summary>
		public static Color SetAlpha(this Color color, float alpha)
		{
			color.a = alpha;
			return color;
		}

		#endregion
	}
}
