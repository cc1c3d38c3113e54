namespace TaldeNor.Instancing
{
	using System;
	using System.Linq;
	using UnityEngine;

	/// <summary>
	/// Clase para controlar los assets bundles async
	/// </summary>
	public class AssetBundleAsync
	{
		#region Member
		private bool _finished;
		private UnityEngine.Object _singleFinal;
		private UnityEngine.Object[] _arrayFinal;
		private AssetBundleRequest _request;
		private System.Object _param;
		#endregion


		#region Public members
		/// <summary>
		///	   Constructor con un asset cargado
		/// </summary>
		public AssetBundleAsync(UnityEngine.Object asset, System.Object param)
		{
			// Each constructor sets one of three sources. Finished starts false even for ready
			// assets, so OnDone can be subscribed after construction and fires on the next Update.
			_param = param;
			_finished = false;
			_singleFinal = asset;
		}

		/// <summary>
		///   Constructor con array de assets cargado
		/// </summary>
		public AssetBundleAsync(UnityEngine.Object[] array, System.Object param)
		{
			_param = param;
			_finished = false;
			_arrayFinal = array;
		}

		/// <summary>
		///   Constructor con solicitud de ejecucion en curso
		/// </summary>
		public AssetBundleAsync(AssetBundleRequest request, System.Object param)
		{
			_param = param;
			_finished = false;
			_request = request;
		}

		/// <summary>
		///   Delegados para avisar del fin de la carga
		/// </summary>
		public delegate void DoneDelegate(AssetBundleAsync obj, object param);

		/// <summary>
		///   Evento invocado cuando la carga del assetbundle termino
		///   Se invoca con la referencia al objeto y un parametro optativo
		/// </summary>
		public event DoneDelegate OnDone;

		/// <summary>
		///   Bandera que indica si la carga del asset bundle termino 
		/// </summary>
		public bool Finished
		{
			get { return _finished; }
		}

		/// <summary>
		///   Retorna el puntero al asset cargado
		/// </summary>
		public T GetAsset<T>() where T : UnityEngine.Object
		{
			if (_singleFinal != null)
				return _singleFinal as T;

			// An object built from an array has no single asset.
			if (_arrayFinal != null)
				return null;

			// Null while the request is still running.
			if (_request != null && _request.isDone)
				return _request.asset as T;

			return null;
		}

		/// <summary>
		///   Retorna el puntero al asset cargado en forma de array
		/// </summary>
		public T[] GetAllAssets<T>() where T : UnityEngine.Object
		{
			if (_singleFinal != null)
				return null;

			if (_arrayFinal != null)
				return _arrayFinal as T[];

			if (_request != null && _request.isDone)
			{
				// OfType drops sub-assets of other types.
				return _request.allAssets.OfType<T>().ToArray();
			}

			return null;
		}

		/// <summary>
		///   Actualizar este objeto de carga de assets bundles
		/// </summary>
		public void Update()
		{
			// OnDone is raised before _finished is set, so handlers still see Finished as false;
			// it fires at most once.
			if (!_finished)
			{  
				// Load de un asset simple descargado de la web
				if (_singleFinal != null)
				{
					if (OnDone != null)
						OnDone(this, _param);

					_finished = true;
				}
				// Load de un array de assets descargados de la web
				else if (_arrayFinal != null)
				{
					if (OnDone != null)
						OnDone(this, _param);

					_finished = true;
				}
				// Load en progreso
				else if (_request != null)
				{                    
					if (_request.isDone)
					{
						if (OnDone != null)
							OnDone(this, _param);

						_finished = true;
					}
				}
			}
		}
		#endregion
	}
}
