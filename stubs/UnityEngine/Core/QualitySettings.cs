// Stand-in for Unity (UnityEngine): QualitySettings (keeps what is set) and ScreenCapture (nothing renders: a black shot).
using System.IO;

namespace UnityEngine
{
	public enum ShadowQuality
	{
		Disable = 0,
		HardOnly = 1,
		All = 2
	}

	public static class QualitySettings
	{
		static int level;

		public static float shadowDistance { get; set; } = 150f;
		public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
		public static int vSyncCount { get; set; } = 1;
		public static int GetQualityLevel() { return level; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
	}

	public static class ScreenCapture
	{
		public static void CaptureScreenshot(string filename)
		{
			var shot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			shot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			File.WriteAllBytes(filename, shot.EncodeToPNG());
		}
	}
}
