// Stand-in for Unity (UnityEngine.Rendering, UnityEngine.Rendering.PostProcessing, UnityStandardAssets.ImageEffects): post effects as components that keep their settings; nothing is rendered.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
	public enum AmbientMode { Trilight = 1, Flat = 3 }
}

namespace UnityEngine.Rendering.PostProcessing
{
	public class PostProcessEffectSettings : ScriptableObject
	{
		public bool active = true;
	}

	public sealed class MotionBlur : PostProcessEffectSettings { }

	public sealed class PostProcessProfile : ScriptableObject
	{
		public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
		public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
		{
			outSetting = settings.OfType<T>().FirstOrDefault();
			return outSetting != null;
		}
	}

	public sealed class PostProcessVolume : MonoBehaviour
	{
		public PostProcessProfile sharedProfile;
	}

	public sealed class SubpixelMorphologicalAntialiasing
	{
		public enum Quality { Low, High = 2 }
		public Quality quality = Quality.High;
	}

	public sealed class PostProcessLayer : MonoBehaviour
	{
		public enum Antialiasing { None, SubpixelMorphologicalAntialiasing = 2 }
		public Antialiasing antialiasingMode;
		public SubpixelMorphologicalAntialiasing subpixelMorphologicalAntialiasing = new SubpixelMorphologicalAntialiasing();
	}
}

namespace UnityStandardAssets.ImageEffects
{
	public class BlurOptimized : UnityEngine.MonoBehaviour { }
}
