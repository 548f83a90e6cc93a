using System;
using System.Threading.Tasks;
using Fenratro.Mod;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Fenratro.Resource
{
	/// <summary>
	/// 讀取UnityEngine.Object的資源來源基底
	/// </summary>
	public abstract class ObjectResourceProvider : IResourceProvider
	{
		protected readonly ICoroutineRunner runner;

		protected ObjectResourceProvider(ICoroutineRunner runner)
		{
			this.runner = runner;
		}

		public abstract T Load<T>(string path) where T : UnityEngine.Object;

		public virtual Task<T> LoadAsync<T>(string path) where T : UnityEngine.Object
		{
			return Task.FromResult(Load<T>(path));
		}

		/// <summary>
		/// 只讀取物件; 位元組由ResourceManager從檔案讀取
		/// </summary>
		public virtual byte[] LoadBytes(string path)
		{
			return null;
		}

		public virtual void Unload()
		{
		}

		public virtual void Unload(string assetPath)
		{
		}

		public virtual string[] GetAllBundleReferenceCount()
		{
			return Array.Empty<string>();
		}

		public virtual async Task<bool> LoadSceneAsync(string path)
		{
			var request = SceneManager.LoadSceneAsync(path, LoadSceneMode.Additive);
			if (request == null)
			{
				return false;
			}
			await request;
			return request.isDone;
		}

		public virtual void Reset(ICoroutineRunner runner, IModManager modManager, params Type[] dontCatchType)
		{
		}

		public virtual bool CheckHasResource(string path)
		{
			return Load<UnityEngine.Object>(path) != null;
		}
	}
}
