using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Fenratro.Utility.Pool
{
	/// <summary>依資源路徑快取 prefab（引用計數）並重複使用其實例</summary>
	public class ObjectPoolManager
	{
		private static ObjectPoolManager instance;

		public static ObjectPoolManager Instance => instance ?? (instance = new ObjectPoolManager());

		private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		private readonly Dictionary<string, int> prefabReferences = new Dictionary<string, int>();
		private readonly Dictionary<string, Stack<GameObject>> pools = new Dictionary<string, Stack<GameObject>>();

		public GameObject GetPrefabFromPool(string path)
		{
			var prefab = LoadPrefab(path);
			if (prefab == null)
			{
				return null;
			}
			prefabReferences.TryGetValue(path, out var count);
			prefabReferences[path] = count + 1;
			return prefab;
		}

		public void ReturnPrefabToPool(string path)
		{
			if (!prefabReferences.TryGetValue(path, out var count))
			{
				return;
			}
			if (count > 1)
			{
				prefabReferences[path] = count - 1;
				return;
			}
			prefabReferences.Remove(path);
			if (!pools.ContainsKey(path))
			{
				prefabs.Remove(path);
			}
		}

		public GameObject GetObjectFromPool(string path)
		{
			var pool = GetPool(path);
			while (pool.Count > 0)
			{
				var pooled = pool.Pop();
				if (pooled != null)
				{
					pooled.SetActive(true);
					return pooled;
				}
			}
			var prefab = LoadPrefab(path);
			return prefab != null ? Create(path, prefab) : null;
		}

		/// <summary>池中至少備妥 count 個實例，取出一個放到 parent 下</summary>
		public GameObject GetObjectFromPool(string path, int count, Transform parent)
		{
			var pool = GetPool(path);
			var prefab = LoadPrefab(path);
			if (prefab == null)
			{
				return null;
			}
			while (pool.Count < count)
			{
				var go = Create(path, prefab);
				go.SetActive(false);
				pool.Push(go);
			}
			var obj = GetObjectFromPool(path);
			obj.transform.SetParent(parent, false);
			return obj;
		}

		public async void GetObjectFromPoolAsync(string path, Action<GameObject> callback)
		{
			if (!prefabs.ContainsKey(path) && GetPool(path).Count == 0)
			{
				var prefab = await Game.Resource.LoadAsync<GameObject>(path);
				if (prefab != null)
				{
					prefabs[path] = prefab;
				}
			}
			callback?.Invoke(GetObjectFromPool(path));
		}

		/// <summary>收回實例；deletePool 時銷毀它與該路徑的整個池</summary>
		public void ReturnObjectToPool(GameObject go, bool deletePool = false)
		{
			if (go == null)
			{
				return;
			}
			var pooled = go.GetComponent<PooledObject>();
			if (pooled == null)
			{
				Object.Destroy(go);
				return;
			}
			if (deletePool)
			{
				Object.Destroy(go);
				if (pools.TryGetValue(pooled.Path, out var pool))
				{
					foreach (var item in pool)
					{
						if (item != null)
						{
							Object.Destroy(item);
						}
					}
					pools.Remove(pooled.Path);
				}
				if (!prefabReferences.ContainsKey(pooled.Path))
				{
					prefabs.Remove(pooled.Path);
				}
				return;
			}
			go.SetActive(false);
			go.transform.SetParent(null, false);
			GetPool(pooled.Path).Push(go);
		}

		private Stack<GameObject> GetPool(string path)
		{
			if (!pools.TryGetValue(path, out var pool))
			{
				pool = new Stack<GameObject>();
				pools[path] = pool;
			}
			return pool;
		}

		private GameObject LoadPrefab(string path)
		{
			if (!prefabs.TryGetValue(path, out var prefab))
			{
				prefab = Game.Resource.Load<GameObject>(path);
				if (prefab != null)
				{
					prefabs[path] = prefab;
				}
			}
			return prefab;
		}

		private GameObject Create(string path, GameObject prefab)
		{
			var go = Object.Instantiate(prefab);
			go.AddComponent<PooledObject>().Path = path;
			return go;
		}
	}
}
