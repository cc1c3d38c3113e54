namespace TaldeNor.Utils
{
	using System;
	using System.Security.Cryptography;
	using System.Text;

	/// <summary>
	///   Cifrado simetrico de textos (AES con una clave derivada del texto de la clave) firmado con HMAC, con resultado
	///   en Base64: IV, texto cifrado y firma
	/// </summary>
	public static class StringEncryption
	{
		#region Public members

		/// <summary>
		///   Cifra el texto; el resultado se puede guardar como texto
		/// </summary>
		public static string Encrypt(string text, string key)
		{
			using (Aes aes = CreateAes(key))
			{
				aes.GenerateIV();
				using (ICryptoTransform encryptor = aes.CreateEncryptor())
				{
					byte[] plain = Encoding.UTF8.GetBytes(text);
					byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);

					byte[] result = new byte[aes.IV.Length + cipher.Length + SignatureLength];
					Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
					Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
					byte[] signature = Sign(key, result, result.Length - SignatureLength);
					Buffer.BlockCopy(signature, 0, result, result.Length - SignatureLength, SignatureLength);

					return Convert.ToBase64String(result);
				}
			}
		}

		/// <summary>
		///   Descifra un texto cifrado con Encrypt y la misma clave; lanza una excepcion si no lo es (otra clave o
		///   texto cambiado)
		/// </summary>
		public static string Decrypt(string text, string key)
		{
			byte[] data = Convert.FromBase64String(text);

			using (Aes aes = CreateAes(key))
			{
				int ivLength = aes.BlockSize / 8;
				int signedLength = data.Length - SignatureLength;
				if (signedLength <= ivLength)
					throw new CryptographicException("Texto cifrado no valido");

				byte[] signature = new byte[SignatureLength];
				Buffer.BlockCopy(data, signedLength, signature, 0, SignatureLength);
				if (!CryptographicOperations.FixedTimeEquals(signature, Sign(key, data, signedLength)))
					throw new CryptographicException("Texto cifrado no valido o clave incorrecta");

				byte[] iv = new byte[ivLength];
				Buffer.BlockCopy(data, 0, iv, 0, ivLength);
				aes.IV = iv;

				using (ICryptoTransform decryptor = aes.CreateDecryptor())
				{
					byte[] plain = decryptor.TransformFinalBlock(data, ivLength, signedLength - ivLength);
					return Encoding.UTF8.GetString(plain);
				}
			}
		}

		#endregion


		#region Private members

		private const int SignatureLength = 32;

		private static Aes CreateAes(string key)
		{
			Aes aes = Aes.Create();
			aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
			return aes;
		}

		/// <summary>
		///   Firma de los primeros bytes, con una clave distinta de la del cifrado
		/// </summary>
		private static byte[] Sign(string key, byte[] data, int length)
		{
			byte[] signingKey = SHA256.HashData(Encoding.UTF8.GetBytes("firma:" + key));
			return HMACSHA256.HashData(signingKey, new ReadOnlySpan<byte>(data, 0, length));
		}

		#endregion
	}
}
