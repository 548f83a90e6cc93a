// Stand-in for Unity (UnityEngine): particles, immediate-mode GUI and gizmos. Nothing is drawn: GUI calls answer the value passed in.
namespace UnityEngine
{
	public enum ParticleSystemStopBehavior { StopEmitting = 1 }

	public class ParticleSystem : Component
	{
		public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
	}

	public class GUIStyle { }

	public sealed class GUILayoutOption { }

	public static class GUI
	{
		public static bool Toggle(Rect position, bool value, string text) => value;
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) => new GUILayoutOption();
		public static GUILayoutOption Height(float height) => new GUILayoutOption();
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void BeginVertical(string style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
		public static void EndScrollView() { }
		public static void Space(float pixels) { }
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) => false;
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => value;
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
	}
}

namespace UnityEngine.Profiling
{
	// memory figures from the managed heap; Unity's native allocators do not exist here
	public static class Profiler
	{
		public static long GetMonoHeapSizeLong() => System.GC.GetGCMemoryInfo().HeapSizeBytes;
		public static long GetMonoUsedSizeLong() => System.GC.GetTotalMemory(false);
		public static uint GetTempAllocatorSize() => 0;
		public static long GetTotalAllocatedMemoryLong() => System.GC.GetTotalMemory(false);
		public static long GetTotalReservedMemoryLong() => System.GC.GetGCMemoryInfo().HeapSizeBytes;
		public static long GetTotalUnusedReservedMemoryLong() => System.GC.GetGCMemoryInfo().HeapSizeBytes - System.GC.GetTotalMemory(false);
	}
}

namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static bool raiseExceptions { get; set; } = true;
	}
}
