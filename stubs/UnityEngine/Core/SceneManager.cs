// Stand-in for Unity (UnityEngine.SceneManagement): named empty scenes that hold the root objects made in them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		readonly int handle;

		internal Scene(int handle) { this.handle = handle; }

		SceneManager.SceneData Data { get { return SceneManager.Find(handle); } }

		internal int Handle { get { return handle; } }

		public string name { get { return Data?.name; } }

		public GameObject[] GetRootGameObjects()
		{
			int h = handle;
			return GameObject.all.Where(g => g.transform.parent == null && g.sceneHandle == h).ToArray();
		}

	}

	public static class SceneManager
	{
		internal sealed class SceneData
		{
			internal int handle;
			internal string name, path;
		}

		internal const int DontDestroyOnLoadHandle = -1;
		static readonly SceneData dontDestroyOnLoad = new SceneData { handle = DontDestroyOnLoadHandle, name = "DontDestroyOnLoad" };
		static readonly List<SceneData> scenes = new List<SceneData> { dontDestroyOnLoad };
		static int nextHandle;

		// The active scene's handle; 0 until the first scene loads (objects made before it join it).
		internal static int ActiveHandle { get; private set; }

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		internal static SceneData Find(int handle) { return scenes.FirstOrDefault(s => s.handle == handle); }

		public static Scene GetSceneByName(string name) { return new Scene(scenes.FirstOrDefault(s => s.name == name)?.handle ?? 0); }

		public static Scene GetSceneByPath(string scenePath) { return new Scene(scenes.FirstOrDefault(s => s.path == scenePath)?.handle ?? 0); }

		// The host's first scene loads at once; the game's own loads come on the next frame.
		public static void LoadScene(string sceneName) { Load(sceneName, LoadSceneMode.Single); }

		/// <summary>
		/// Any name loads here as a new empty scene; Unity loads only scenes in the build and
		/// otherwise logs an error and gives no operation.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return new AsyncOperation(() => Load(sceneName, mode)); }

		/// <summary>
		/// Here the only loaded scene can be unloaded, while Unity refuses to unload the last
		/// loaded scene.
		/// </summary>
		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			var data = Find(scene.Handle);
			if (data == null || data == dontDestroyOnLoad)
				return null;
			return new AsyncOperation(() => Unload(data));
		}

		static void Load(string sceneName, LoadSceneMode mode)
		{
			var data = new SceneData
			{
				handle = ++nextHandle,
				name = Path.GetFileNameWithoutExtension(sceneName),
				path = sceneName.EndsWith(".unity") ? sceneName : "Assets/" + sceneName + ".unity"
			};
			scenes.Add(data);
			if (mode == LoadSceneMode.Single)
				foreach (var old in scenes.Where(s => s != data && s != dontDestroyOnLoad).ToArray())
					Unload(old);
			foreach (var go in GameObject.all.Where(g => g.sceneHandle == 0))
				go.sceneHandle = data.handle;
			if (mode == LoadSceneMode.Single || ActiveHandle == 0)
				ActiveHandle = data.handle;
			sceneLoaded?.Invoke(new Scene(data.handle), mode);
		}

		static void Unload(SceneData data)
		{
			foreach (var root in new Scene(data.handle).GetRootGameObjects())
				Object.DestroyNow(root);
			scenes.Remove(data);
			if (ActiveHandle == data.handle)
				ActiveHandle = scenes.FirstOrDefault(s => s != dontDestroyOnLoad)?.handle ?? 0;
		}

		internal static void Reset()
		{
			scenes.Clear();
			scenes.Add(dontDestroyOnLoad);
			nextHandle = 0;
			ActiveHandle = 0;
			sceneLoaded = null;
		}
	}
}
