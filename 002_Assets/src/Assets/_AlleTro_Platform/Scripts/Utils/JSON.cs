namespace TaldeNor.Utils
{
	using Newtonsoft.Json;

	/// <summary>
	///   Serializacion de objetos a JSON y de vuelta (con Newtonsoft.Json)
	/// </summary>
	public static class JSON
	{
		#region Public members

		/// <summary>
		///   Convierte el objeto en texto JSON
		/// </summary>
		/// <param name="obj">Objeto a serializar</param>
		/// <param name="indented">Texto con saltos de linea e indentacion</param>
		/// <param name="typeNames">Incluir los nombres de los tipos para deserializar objetos derivados</param>
		public static string Serialize(object obj, bool indented, bool typeNames)
		{
			var settings = new JsonSerializerSettings
			{
				TypeNameHandling = typeNames ? TypeNameHandling.Auto : TypeNameHandling.None
			};

			return JsonConvert.SerializeObject(obj, indented ? Formatting.Indented : Formatting.None, settings);
		}

		/// <summary>
		///   Crea un objeto T a partir de su texto JSON
		/// </summary>
		/// <param name="json">Texto JSON</param>
		/// <param name="typeNames">Leer los nombres de los tipos que incluyo Serialize (solo en texto propio: deciden que tipos se crean)</param>
		public static T Deserialize<T>(string json, bool typeNames = false)
		{
			return JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings { TypeNameHandling = typeNames ? TypeNameHandling.Auto : TypeNameHandling.None });
		}

		#endregion
	}
}
