// Unity's part: runs the game's [RuntimeInitializeOnLoadMethod] methods, loads the "Start" scene and steps frames.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	public static int Main(string[] args)
	{
		// The game reads its files from the working folder: the repository's data/ folder, found above the program or the current folder.
		var repo = FindRepository(AppContext.BaseDirectory) ?? FindRepository(Environment.CurrentDirectory);
		if (repo != null)
			Environment.CurrentDirectory = Path.Combine(repo, "data");

		Type[] types;
		try
		{
			types = Assembly.Load("Fenratro").GetTypes();
		}
		catch (ReflectionTypeLoadException e)
		{
			types = e.Types.Where(t => t != null).ToArray();
		}
		var starts = types
			.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			.Select(m => (method: m, attribute: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
			.Where(s => s.attribute != null)
			.ToList();

		Run(starts.Where(s => s.attribute.loadType == RuntimeInitializeLoadType.BeforeSceneLoad).Select(s => s.method));
		SceneManager.LoadScene("Start");
		Run(starts.Where(s => s.attribute.loadType == RuntimeInitializeLoadType.AfterSceneLoad).Select(s => s.method));

		int frames = PlayerLoop.Run(600);
		Console.WriteLine(PlayerLoop.QuitRequested ? $"Application.Quit() after {frames} frame(s)" : $"stopped after {frames} frame(s)");
		return 0;
	}

	static string FindRepository(string start)
	{
		for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			if (File.Exists(Path.Combine(dir.FullName, "Fenratro.slnx")))
				return dir.FullName;
		return null;
	}

	static void Run(System.Collections.Generic.IEnumerable<MethodInfo> methods)
	{
		foreach (var method in methods)
		{
			try
			{
				method.Invoke(null, null);
			}
			catch (TargetInvocationException e)
			{
				UnityEngine.Debug.LogException(e.InnerException);
			}
		}
	}
}
