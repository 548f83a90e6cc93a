// Unity's part: runs the game's [RuntimeInitializeOnLoadMethod] methods, loads the "Start" scene and steps frames.
using System;
using System.Linq;
using System.Reflection;

public static class Program
{
	public static int Main(string[] args)
	{
		var game = Assembly.Load("Fenratro");
		var starts = game.GetTypes()
			.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			.Where(m => m.GetCustomAttributes().Any(a => a.GetType().Name == "RuntimeInitializeOnLoadMethodAttribute"))
			.ToList();
		Console.WriteLine($"{starts.Count} start method(s) in the game assembly");
		foreach (var start in starts)
			start.Invoke(null, null);
		return 0;
	}
}
