namespace TaldeNor.Instancing
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using TaldeNor.DesignPatterns;

	/// <summary>
	///   Singleton para administrar el Cache y la carga de Assets Bundles
	/// </summary>
	public class AssetBundleManager : Singleton<AssetBundleManager>
	{
		#region Private members
		private Dictionary<string, AssetBundleRef> _assetsBundlesRef;
		private List<AssetBundleAsync> _backgroundLoads;
		/// <summary>
		/// Each entry pairs a bundle name with its WWW; a null WWW means queued but not started.
		/// Every key here is also in _assetsBundlesRef, since RemoveAssetBundle clears both.
		/// </summary>
		private List<KeyValuePair<string, WWW>> _downloads = new List<KeyValuePair<string, WWW>>(); 
		#endregion

		#region Properties
		/// <summary>
		///		Número de downloads que están en curso para poder cargar los bundles
		/// </summary>
		public int DownloadCount
		{
			get
			{
				// Counts queued entries as well as running ones; finished downloads are excluded.
				return GetActiveDownloads(true);
			}
		}

		/// <summary>
		///		Porcentaje de descarga que se esta cargando desde la web. 
		///		El valor retornado es solo para el actual y no toma en cuenta los downloads que estan en cola.
		/// </summary>
		public float DownloadProgress
		{
			get
			{
				if (DownloadCount == 0)
					return 0;

				float percent = 0;
				// Only the first running download adds progress, while each failed one subtracts,
				// so the result can go negative.
				for (int i = 0; i < _downloads.Count; ++i)
				{
					if (_downloads[i].Value != null)
					{
						if (String.IsNullOrEmpty(_downloads[i].Value.error))
						{
							if (!_downloads[i].Value.isDone)
							{
								percent += _downloads[i].Value.progress;
								break;
							}
						}
						else
						{
							// Queremos que al generar un error, la barra se reduzca al minimo
							// Incrementamos un poco mas de 1 para mostrar la barra en roja
							// 1.01 es 100% + 1% to indicate that there is a problem
							percent -= 1.01f;
						}
					}
				}

				return percent;
			}
		}

		/// <summary>
		///   Retorna el avance de la descarga de los bundles (sin tener en cuenta el progreso del bundle actual)
		/// </summary>
		public float DownloadProgressBundles
		{
			get
			{
				// Sin bundles no queda nada por bajar
				if (_assetsBundlesRef.Count == 0)
					return 1.0f;

				// Example: 4 bundles, one queued and one running at 0.5: (4 − 2) × 0.25 + 0.5 ×
				// 0.25 = 0.625. The clamp absorbs negative progress from errors.
				float bundleVal = 1.0f / _assetsBundlesRef.Count;
				float result = (_assetsBundlesRef.Count - GetActiveDownloads(true)) * bundleVal;
				result += DownloadProgress * bundleVal;

				return Math.Max(0, Math.Min(1.0f, result));
			}
		}
		#endregion


		#region Public members

		/// <summary>
		///   Inicializar el Manager de Bundles
		/// </summary>
		protected override void Awake()
		{
			// base.Awake registers the singleton first; the collections exist only from here on.
			base.Awake();
			_assetsBundlesRef = new Dictionary<string, AssetBundleRef>();
			_backgroundLoads = new List<AssetBundleAsync>();
		}

		/// <summary>
		///   Update recurrente de las descargas
		/// </summary>
		public void Update()
		{
			int i = 0;
			// count is fixed up front and i advances only when nothing was removed, so every load
			// present at the start is updated once; loads added by OnDone handlers wait for the
			// next frame.
			for (int count = _backgroundLoads.Count; count > 0; count--)
			{
				AssetBundleAsync request = _backgroundLoads[i];

				request.Update();

				if (request.Finished)
				{
					_backgroundLoads.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}

			CheckDownloadAssetBundle();
		}


		/// <summary>
		///   Comprueba si el asset bundle pedido ya esta cargado
		/// </summary>
		/// <param name="assetBundleName">Nombre del bundle</param>
		public bool HasAssetBundle(string assetBundleName)
		{
			AssetBundleRef val;
			if (_assetsBundlesRef.TryGetValue(assetBundleName, out val))
			{
				return val.AssetBundle != null;
			}

			return false;
		}

		/// <summary>
		///		Obtener el AssetBundle correspondiente a un nombre. Retorna null si todavia no fue cargado la VERSION de este asset
		/// </summary>
		/// <param name="assetBundleName">Asset bundle deseado</param>
		public AssetBundle GetAssetBundle(string assetBundleName)
		{
			AssetBundleRef val;
			if (_assetsBundlesRef.TryGetValue(assetBundleName, out val))
			{
				return val.AssetBundle;
			}

			return null;
		}

		/// <summary>
		///		Agregar un assetbundle a la lista.
		/// </summary>
		/// <param name="assetBundleName">Nombre con el que se lo identifica</param>
		/// <param name="url">Dirección donde se encuentra el asset bundle</param>
		/// <param name="hash">Hash que asegura que se baja la última versión</param>
		/// <param name="download">Bandera que indica si debería bajarse automaticamente el assetBundle</param>
		public void AddAssetBundle(string assetBundleName, string url, Hash128 hash, bool download)
		{
			// A name already registered keeps its first url and hash.
			if (!_assetsBundlesRef.ContainsKey(assetBundleName))
			{
				var val = new AssetBundleRef(url, hash);
				_assetsBundlesRef.Add(assetBundleName, val);
			}

			// A name is queued once, and only while its bundle is not loaded.
			if (download && _assetsBundlesRef[assetBundleName].AssetBundle == null && !_downloads.Any(d => d.Key == assetBundleName))
			{
				_downloads.Add(new KeyValuePair<string, WWW>(assetBundleName, null));
			}
		}


		/// <summary>
		///		Comprueba si el bundle pedido está en la caché
		/// </summary>
		/// <param name="assetBundleName">Nombre del bundle</param>
		/// <returns>Bandera que indica si el bundle esta en el Caché</returns>
		public bool CheckAssetBundleInCache(string assetBundleName)
		{
			AssetBundleRef val;
			if (_assetsBundlesRef.TryGetValue(assetBundleName, out val))
			{
				// Unregistered names return false without querying the cache.
				return Caching.IsVersionCached(val.Url, val.Hash);
			}

			return false;
		}

		/// <summary>
		///   Comprueba si todos los bundles están en la Caché
		/// </summary>
		/// <returns>Bandera que indica si el bundle esta en el Caché</returns>
		public bool CheckAllAssetBundleInCache()
		{
			// With nothing registered this returns true.
			foreach (var val in _assetsBundlesRef)
			{
				if (!Caching.IsVersionCached(val.Value.Url, val.Value.Hash))
					return false;
			}

			return true;
		}

		/// <summary>
		///		Bajar un Asset bundle
		/// </summary>
		/// <param name="assetBundleName">Nombre del bundle</param>
		/// <returns>Bandera que indica si encontro el Bundle que buscaba</returns>
		public bool DownloadAssetBundle(string assetBundleName)
		{
			// Returns true also when the bundle was already queued; false for unknown names or
			// bundles already loaded.
			AssetBundleRef val;
			if (_assetsBundlesRef.TryGetValue(assetBundleName, out val) && 
					val.AssetBundle == null)
			{
				if (!_downloads.Any(d => d.Key == assetBundleName))
					_downloads.Add(new KeyValuePair<string, WWW>(assetBundleName, null));
				return true;
			}

			return false;
		}

		/// <summary>
		///   Bajar todos los Asset bundles que todavia no estan cargados
		/// </summary>
		public void DownloadAllAssetBundle()
		{
			foreach (var val in _assetsBundlesRef)
			{
				if (val.Value.AssetBundle == null && !_downloads.Any(d => d.Key == val.Key))
				{
					_downloads.Add(new KeyValuePair<string, WWW>(val.Key, null));
				}
			}
		}

		/// <summary>
		///		Descargar un Bundle de la memoria
		/// </summary>
		/// <param name="assetBundleName">Nombre del bundle</param>
		/// <param name="allObjects">Bandera que indica si se deben descargar tambien los objetos cargados desde el Bundle que esta descargando</param>
		public void UnloadAssetBundle(string assetBundleName, bool allObjects)
		{
			AssetBundleRef val;
			// The entry stays registered, so the bundle can be queued for download again.
			if (_assetsBundlesRef.TryGetValue(assetBundleName, out val) && val.AssetBundle != null)
			{
				val.AssetBundle.Unload(allObjects);
				val.AssetBundle = null;
			}
		}

		/// <summary>
		///   Remover un bundle de la memoria
		/// </summary>
		/// <param name="assetBundleName">Nombre del bundle</param>
		/// <param name="unloadAllObjects">Bandera que indica si se deben descargar tambien los objetos cargados desde el Bundle que esta descargando</param>
		public void RemoveAssetBundle(string assetBundleName, bool unloadAllObjects)
		{
			AssetBundleRef val;
			if (_assetsBundlesRef.TryGetValue(assetBundleName, out val))
			{
				if (val.AssetBundle != null)
					val.AssetBundle.Unload(unloadAllObjects);
				val.AssetBundle = null;
				_assetsBundlesRef.Remove(assetBundleName);
				// Dropping queued entries too keeps every key in _downloads registered, which the
				// lookups in CheckDownloadAssetBundle need.
				_downloads.RemoveAll(d => d.Key == assetBundleName);
			}
		}

		/// <summary>
		///		Cargar un objeto desde el asset bundle
		/// </summary>
		/// <param name="assetBundleName">Nombre con el nombre del asset bundle deseado</param>
		/// <param name="assetName">Nombre del asset</param>
		/// <returns>El objeto cargado</returns>
		public T LoadAsset<T>(string assetBundleName, string assetName)
			where T : UnityEngine.Object
		{
			if (string.IsNullOrEmpty(assetBundleName) || string.IsNullOrEmpty(assetName))
				return null;

			AssetBundle assetBundle = AssetBundleManager.Instance.GetAssetBundle(assetBundleName);
			if (assetBundle != null)
			{
				return assetBundle.LoadAsset<T>(assetName);
			}

			return null;
		}

		/// <summary>
		///		Cargar objeto desde un asset bundle en background
		/// </summary>
		/// <param name="assetBundleName">Nombre con el nombre del asset bundle deseado</param>
		/// <param name="assetName">Nombre del asset</param>
		/// <param name="param">Referencia a un parametro del usuario</param>
		public AssetBundleAsync LoadAssetAsync<T>(string assetBundleName, string assetName, System.Object param)
			where T : UnityEngine.Object
		{
			if (string.IsNullOrEmpty(assetBundleName) || string.IsNullOrEmpty(assetName))
				return null;

			AssetBundle assetBundle = AssetBundleManager.Instance.GetAssetBundle(assetBundleName);
			if (assetBundle != null)
			{
				var request = assetBundle.LoadAssetAsync<T>(assetName);
				AssetBundleAsync wrapper = new AssetBundleAsync(request, param);
				_backgroundLoads.Add(wrapper);
				return wrapper;
			}

			return null;
		}

		/// <summary>
		///   Cargar un listado de objetos desde el asset bundle
		/// </summary>
		/// <param name="assetBundleName">Nombre con el nombre del asset bundle deseado</param>
		/// <param name="assetName">Nombre del asset</param>
		/// <returns>El array de objetos cargado</returns>
		public T[] LoadAllAsset<T>(string assetBundleName, string assetName)
			where T : UnityEngine.Object
		{
			if (string.IsNullOrEmpty(assetBundleName) || string.IsNullOrEmpty(assetName))
				return null;

			AssetBundle assetBundle = AssetBundleManager.Instance.GetAssetBundle(assetBundleName);
			if (assetBundle != null)
			{
				return assetBundle.LoadAssetWithSubAssets<T>(assetName);
			}

			return null;
		}

		/// <summary>
		///		Cargar un array de objetos desde un asset bundle en background
		/// </summary>
		/// <param name="assetBundleName">Nombre con el nombre del asset bundle deseado</param>
		/// <param name="assetName">Nombre del asset</param>
		/// <param name="param">Referencia a un parametro del usuario</param>
		public AssetBundleAsync LoadAllAssetAsync<T>(string assetBundleName, string assetName, object param)
			where T : UnityEngine.Object
		{
			if (string.IsNullOrEmpty(assetBundleName) || string.IsNullOrEmpty(assetName))
				return null;

			AssetBundle assetBundle = AssetBundleManager.Instance.GetAssetBundle(assetBundleName);
			if (assetBundle != null)
			{
				var request = assetBundle.LoadAssetWithSubAssetsAsync<T>(assetName);
				AssetBundleAsync wrapper = new AssetBundleAsync(request, param);
				_backgroundLoads.Add(wrapper);
				return wrapper;
			}

			return null;
		}
	#endregion


		#region Private members
		/// <summary>
		///		Retorna el número de downloads que están en curso para poder cargar los bundles
		/// </summary>
		private int GetActiveDownloads(bool pendingToStart)
		{
			int result = 0;
			for (int i = 0; i < _downloads.Count; ++i)
			{
				// With pendingToStart, queued entries count; otherwise only running ones do.
				// Finished downloads never count.
				if (_downloads[i].Value != null || !pendingToStart)
				{
					// pending to start
					if (_downloads[i].Value == null)
						continue;
				    
					// Finalized
					if (_downloads[i].Value.isDone)
						continue;
				}

				result++;
			}

			return result;
		}

		/// <summary>
		///   Verificar la cola de descargas y disparar una nueva si corresponde
		/// </summary>
		private void CheckDownloadAssetBundle()
		{
			int activeDownloads = 0;
			if (_downloads.Count > 0)
			{
				for (int i = 0; i < _downloads.Count; ++i)
				{
					if (_downloads[i].Value != null)
					{
						if (!_downloads[i].Value.isDone)
						{
							activeDownloads++;
						}
					}
				}

				// No hay nada en curso y quedan assetBundles pendientes
				if (activeDownloads == 0)
				{
					// Only one download runs at a time: a queued one starts only when nothing is
					// running, in queue order.
					for (int i = 0; i < _downloads.Count; ++i)
					{
						if (_downloads[i].Value == null)
						{
							// Given the hash, a cached copy of that version is used instead of
							// downloading.
							var asset = WWW.LoadFromCacheOrDownload(_assetsBundlesRef[_downloads[i].Key].Url, _assetsBundlesRef[_downloads[i].Key].Hash);
							// KeyValuePair is immutable, so the list slot is replaced.
							_downloads[i] = new KeyValuePair<string, WWW>(_downloads[i].Key, asset);
							break;
						}
					}
				}
			}

			// Remover las cosas que hayan terminado de bajarse
			for (int i = _downloads.Count - 1; i >= 0; --i)
			{
				// Walking backwards lets RemoveAt run without skipping entries.
				var val = _downloads[i];
				if (val.Value != null)
				{
					if (!String.IsNullOrEmpty(val.Value.error))
					{
						UnityEngine.Debug.LogError("AssetBundleManager: no se pudo bajar el bundle " + val.Key + " (" + val.Value.error + ")");
						// Failed downloads leave the queue and are not retried; the bundle stays
						// unloaded.
						val.Value.Dispose();
						_downloads.RemoveAt(i);
					}
					else if (val.Value.isDone)
					{
						// Marcar como descargado el asset bundle
						var assetRef = _assetsBundlesRef[val.Key];
						assetRef.AssetBundle = val.Value.assetBundle;
						val.Value.Dispose();
						_downloads.RemoveAt(i);
					}
				}
			}
		}
		#endregion


		#region Private classes
		/// <summary>
		///   Referencia a un asset bundle
		/// </summary>
		private class AssetBundleRef
		{
			/// <summary>
			///   Asset bundle asociado
			/// </summary>
			public AssetBundle AssetBundle;

			/// <summary>
			/// Hash asociado para comprobar la version
			/// </summary>
			public Hash128 Hash;

			public string Url;
			public AssetBundleRef(string url, Hash128 hash)
			{
				Url = url;
				Hash = hash;
			}
		}
		#endregion
	}
}
