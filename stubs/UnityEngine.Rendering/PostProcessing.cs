// Stand-in for Unity (UnityEngine.Rendering, UnityEngine.Rendering.PostProcessing, UnityStandardAssets.ImageEffects): post effects as components that keep their settings; nothing is rendered.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
	public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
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
		public enum Quality { Low, Medium, High }
		public Quality quality = Quality.High;
	}

	public sealed class PostProcessLayer : MonoBehaviour
	{
		public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }
		public Antialiasing antialiasingMode;
		public SubpixelMorphologicalAntialiasing subpixelMorphologicalAntialiasing = new SubpixelMorphologicalAntialiasing();
	}
}

namespace UnityStandardAssets.ImageEffects
{
	public class BlurOptimized : UnityEngine.MonoBehaviour { }
}
