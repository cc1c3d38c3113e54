namespace TaldeNor.Instancing
{
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using TaldeNor.DesignPatterns;

	/// <summary>
	///   Singleton para instanciar prefabs de Resources en las escenas (pantallas).
	///   Las instancias se guardan por escena y se reutilizan al liberarlas; al descargar una escena se destruyen las suyas.
	/// </summary>
	public class InstanceManager : Singleton<InstanceManager>
	{
		#region Private members
		private Dictionary<string, GameObject> _cachedPrefabs = new Dictionary<string, GameObject>();
		private Dictionary<GameObject, SceneInstances> _scenes = new Dictionary<GameObject, SceneInstances>();
		private Dictionary<Instance, InstanceRef> _instances = new Dictionary<Instance, InstanceRef>();
		#endregion


		#region Public members

		/// <summary>
		///   Crea (o reutiliza de la escena) una instancia activa del prefab, hija de la raiz de la escena
		/// </summary>
		/// <param name="sceneRoot">Raiz de la escena (pantalla) a la que pertenece la instancia</param>
		/// <param name="original">Prefab a instanciar; si es null se carga de Resources con assetID</param>
		/// <param name="assetID">Ruta del prefab en Resources</param>
		/// <param name="cachePrefab">Mantener el prefab cargado para las siguientes instancias</param>
		/// <param name="debug">Escribir en el log cada instancia creada</param>
		public GameObject Instantiate(GameObject sceneRoot, GameObject original, string assetID, bool cachePrefab = false, bool debug = false)
		{
			SceneInstances scene = GetScene(sceneRoot);

			Stack<GameObject> pool;
			if (scene.Pools.TryGetValue(assetID, out pool) && pool.Count > 0)
			{
				GameObject reused = pool.Pop();
				reused.SetActive(true);
				return reused;
			}

			GameObject prefab = original != null ? original : LoadPrefab(assetID, cachePrefab);
			if (prefab == null)
			{
				UnityEngine.Debug.LogError("InstanceManager: no se encuentra el prefab " + assetID);
				return null;
			}

			GameObject newInstance = Object.Instantiate(prefab, sceneRoot.transform, false);
			newInstance.SetActive(true);

			Instance instance = newInstance.AddComponent<Instance>();
			instance.OnDestroyInstance += OnDestroyInstance;
			_instances.Add(instance, new InstanceRef(sceneRoot, assetID));
			scene.Instances.Add(instance);

			if (debug)
				UnityEngine.Debug.Log("InstanceManager: " + assetID + " instanciado en " + sceneRoot.name);

			return newInstance;
		}

		/// <summary>
		///   Devuelve la instancia a la reserva de su escena (inactiva); si no fue creada aqui, se destruye
		/// </summary>
		public void Release(GameObject go)
		{
			Instance instance = go.GetComponent<Instance>();
			InstanceRef instanceRef;

			if (instance == null || !_instances.TryGetValue(instance, out instanceRef) || instanceRef.SceneRoot == null)
			{
				Object.Destroy(go);
				return;
			}

			go.SetActive(false);
			go.transform.SetParent(instanceRef.SceneRoot.transform, false);

			SceneInstances scene = GetScene(instanceRef.SceneRoot);
			Stack<GameObject> pool;
			if (!scene.Pools.TryGetValue(instanceRef.AssetID, out pool))
			{
				pool = new Stack<GameObject>();
				scene.Pools.Add(instanceRef.AssetID, pool);
			}

			if (!pool.Contains(go))
				pool.Push(go);
		}

		/// <summary>
		///   Crea de antemano instancias del prefab en la reserva de la escena
		/// </summary>
		public void PreCacheByResources(GameObject sceneRoot, string assetID, int count)
		{
			var created = new List<GameObject>();
			for (int i = 0; i < count; ++i)
			{
				GameObject go = Instantiate(sceneRoot, null, assetID, true);
				if (go != null)
					created.Add(go);
			}

			foreach (GameObject go in created)
				Release(go);
		}

		/// <summary>
		///   Registra una escena (la raiz de una pantalla) para guardar sus instancias
		/// </summary>
		public void RegisterScene(GameObject sceneRoot)
		{
			GetScene(sceneRoot);
		}

		/// <summary>
		///   Olvida una escena y destruye todas sus instancias
		/// </summary>
		public void UnregisterScene(GameObject sceneRoot)
		{
			SceneInstances scene;
			if (!_scenes.TryGetValue(sceneRoot, out scene))
				return;

			_scenes.Remove(sceneRoot);

			foreach (Instance instance in scene.Instances)
			{
				_instances.Remove(instance);
				if (instance != null)
				{
					instance.OnDestroyInstance -= OnDestroyInstance;
					Object.Destroy(instance.gameObject);
				}
			}
		}
		#endregion


		#region Private members

		private SceneInstances GetScene(GameObject sceneRoot)
		{
			SceneInstances scene;
			if (!_scenes.TryGetValue(sceneRoot, out scene))
			{
				scene = new SceneInstances();
				_scenes.Add(sceneRoot, scene);
			}
			return scene;
		}

		private GameObject LoadPrefab(string assetID, bool cachePrefab)
		{
			GameObject prefab;
			if (_cachedPrefabs.TryGetValue(assetID, out prefab) && prefab != null)
				return prefab;

			prefab = Resources.Load<GameObject>(assetID);
			if (cachePrefab && prefab != null)
				_cachedPrefabs[assetID] = prefab;

			return prefab;
		}

		/// <summary>
		///   Una instancia destruida fuera del manager (por ejemplo con su pantalla) se olvida
		/// </summary>
		private void OnDestroyInstance(Instance instance)
		{
			InstanceRef instanceRef;
			if (!_instances.TryGetValue(instance, out instanceRef))
				return;

			_instances.Remove(instance);

			SceneInstances scene;
			if (_scenes.TryGetValue(instanceRef.SceneRoot, out scene))
			{
				scene.Instances.Remove(instance);
				Stack<GameObject> pool;
				if (scene.Pools.TryGetValue(instanceRef.AssetID, out pool))
					scene.Pools[instanceRef.AssetID] = new Stack<GameObject>(pool.Where(go => go != null && go != instance.gameObject).Reverse());
			}
		}
		#endregion


		#region Private classes

		/// <summary>
		///   Instancias de una escena: todas las creadas y las que estan en reserva por prefab
		/// </summary>
		private class SceneInstances
		{
			public List<Instance> Instances = new List<Instance>();
			public Dictionary<string, Stack<GameObject>> Pools = new Dictionary<string, Stack<GameObject>>();
		}

		/// <summary>
		///   Escena y prefab de una instancia
		/// </summary>
		private class InstanceRef
		{
			public GameObject SceneRoot;
			public string AssetID;

			public InstanceRef(GameObject sceneRoot, string assetID)
			{
				SceneRoot = sceneRoot;
				AssetID = assetID;
			}
		}
		#endregion
	}
}
