using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fenratro.Mod;

namespace Fenratro.Resource
{
	/// <summary>
	/// 資源來源串: AssetBundle(有設定且有AssetBundle.sheet時)再到Resources;
	/// 位元組先讀目前模組資料夾, 再讀遊戲資料夾的檔案
	/// </summary>
	public class ResourceManager : IResourceProvider
	{
		private readonly List<IResourceProvider> providers = new List<IResourceProvider>();
		private readonly Dictionary<string, UnityEngine.Object> cache = new Dictionary<string, UnityEngine.Object>();
		private Type[] dontCatchType = Array.Empty<Type>();
		private string modPath = string.Empty;

		public ResourceManager(ICoroutineRunner runner, IModManager modManager)
		{
			Reset(runner, modManager);
		}

		public void Reset(ICoroutineRunner runner, IModManager modManager, params Type[] dontCatchType)
		{
			Unload();
			cache.Clear();
			providers.Clear();
			this.dontCatchType = dontCatchType;
			modPath = modManager?.GetCurrentModPath() ?? string.Empty;
			if (GameConfig.IsResourcesLoadFromAssetBundle)
			{
				var assetBundle = new AssetBundleResourceProvider(runner);
				if (assetBundle.CheckActive())
				{
					providers.Add(assetBundle);
				}
			}
			providers.Add(new BuiltinResourceProvider(runner));
		}

		public T Load<T>(string path) where T : UnityEngine.Object
		{
			var key = typeof(T).Name + ":" + path;
			if (cache.TryGetValue(key, out var cached) && cached != null)
			{
				return (T)cached;
			}
			foreach (var provider in providers)
			{
				var asset = provider.Load<T>(path);
				if (asset != null)
				{
					if (!dontCatchType.Contains(typeof(T)))
					{
						cache[key] = asset;
					}
					return asset;
				}
			}
			return null;
		}

		public async Task<T> LoadAsync<T>(string path) where T : UnityEngine.Object
		{
			foreach (var provider in providers)
			{
				var asset = await provider.LoadAsync<T>(path);
				if (asset != null)
				{
					return asset;
				}
			}
			return null;
		}

		public byte[] LoadBytes(string path)
		{
			if (!string.IsNullOrEmpty(modPath) && File.Exists(Path.Combine(modPath, path)))
			{
				return File.ReadAllBytes(Path.Combine(modPath, path));
			}
			if (File.Exists(path))
			{
				return File.ReadAllBytes(path);
			}
			foreach (var provider in providers)
			{
				var bytes = provider.LoadBytes(path);
				if (bytes != null)
				{
					return bytes;
				}
			}
			return null;
		}

		public void Unload()
		{
			foreach (var provider in providers)
			{
				provider.Unload();
			}
		}

		public void Unload(string assetPath)
		{
			cache.Keys.Where(k => k.EndsWith(":" + assetPath)).ToList().ForEach(k => cache.Remove(k));
			foreach (var provider in providers)
			{
				provider.Unload(assetPath);
			}
		}

		public string[] GetAllBundleReferenceCount()
		{
			return providers.SelectMany(p => p.GetAllBundleReferenceCount()).ToArray();
		}

		public async Task<bool> LoadSceneAsync(string path)
		{
			foreach (var provider in providers)
			{
				if (await provider.LoadSceneAsync(path))
				{
					return true;
				}
			}
			return false;
		}

		public bool CheckHasResource(string path)
		{
			return (!string.IsNullOrEmpty(modPath) && File.Exists(Path.Combine(modPath, path))) || File.Exists(path) || providers.Any(p => p.CheckHasResource(path));
		}
	}
}
