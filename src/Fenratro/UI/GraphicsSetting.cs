using System;
using Newtonsoft.Json;

namespace Fenratro.UI
{
	/// <summary>
	/// 畫面品質設定, 六個預設等級
	/// </summary>
	[Serializable]
	public class GraphicsSetting : ICloneable
	{
		public enum Level
		{
			Fastest,
			Fast,
			Simple,
			Good,
			Beautiful,
			Fantastic
		}

		public enum BinaryQuality
		{
			Low,
			High
		}

		public enum AntiAliasing
		{
			None,
			Low,
			High
		}

		[Serializable]
		public class SkyDomeSetting
		{
			public bool VolumeLighting { get; set; } = true;
			public EnviroSkyRendering.VolumtericResolution Resolution { get; set; } = EnviroSkyRendering.VolumtericResolution.Half;
			public float GlobalParticleEmissionRates { get; set; } = 1f;
			public BinaryQuality AmbientQuality { get; set; } = BinaryQuality.High;
			public BinaryQuality CloudsQuality { get; set; } = BinaryQuality.High;
		}

		[Serializable]
		public class PostProcessingSetting
		{
			public bool Occlusion { get; set; } = true;
			public bool Bloom { get; set; } = true;
			public bool EyeAdaptation { get; set; } = true;
			public bool ScreenSpaceShadow { get; set; } = true;
			public bool PostProcessVolume { get; set; } = true;
			public bool Beautify { get; set; } = true;
			public AntiAliasing AntiAliasing { get; set; } = AntiAliasing.High;
			public bool PerspectiveCamera { get; set; } = true;
		}

		[Serializable]
		public class VegetationSetting
		{
			public int Package { get; set; }
			public float VisibleDistance { get; set; } = 100f;
			public float Density { get; set; } = 1f;
			public float TreeDensity { get; set; } = 1f;
			public bool TouchReact { get; set; } = true;
			public bool FarVegetations { get; set; } = true;
			public bool Enable { get; set; } = true;
		}

		public Level QualityLevel { get; set; } = Level.Good;
		public bool PlayerIK { get; set; } = true;
		public float CullingDistanceMultiplier { get; set; } = 1f;
		public float ShadowDistance { get; set; } = 100f;
		public bool ShadowEnabled { get; set; } = true;
		public bool VSync { get; set; } = true;

		public SkyDomeSetting SkyDome { get; set; } = new SkyDomeSetting();
		public PostProcessingSetting PostProcessing { get; set; } = new PostProcessingSetting();
		public VegetationSetting Vegetation { get; set; } = new VegetationSetting();

		public static GraphicsSetting Fastest => Create(Level.Fastest, 0.5f, 0f, false, AntiAliasing.None, 2, 40f, 0.25f);
		public static GraphicsSetting Fast => Create(Level.Fast, 0.6f, 30f, false, AntiAliasing.None, 2, 60f, 0.4f);
		public static GraphicsSetting Simple => Create(Level.Simple, 0.75f, 50f, false, AntiAliasing.Low, 1, 80f, 0.6f);
		public static GraphicsSetting Good => Create(Level.Good, 1f, 100f, true, AntiAliasing.Low, 1, 100f, 0.8f);
		public static GraphicsSetting Beautiful => Create(Level.Beautiful, 1.25f, 150f, true, AntiAliasing.High, 0, 150f, 1f);
		public static GraphicsSetting Fantastic => Create(Level.Fantastic, 1.5f, 200f, true, AntiAliasing.High, 0, 200f, 1f);

		private static GraphicsSetting Create(Level level, float culling, float shadowDistance, bool high, AntiAliasing antiAliasing, int package, float visibleDistance, float density)
		{
			var quality = high ? BinaryQuality.High : BinaryQuality.Low;
			return new GraphicsSetting
			{
				QualityLevel = level,
				PlayerIK = high,
				CullingDistanceMultiplier = culling,
				ShadowDistance = shadowDistance,
				ShadowEnabled = shadowDistance > 0f,
				VSync = high,
				SkyDome = new SkyDomeSetting
				{
					VolumeLighting = high,
					GlobalParticleEmissionRates = density,
					AmbientQuality = quality,
					CloudsQuality = quality,
				},
				PostProcessing = new PostProcessingSetting
				{
					Occlusion = high,
					Bloom = level >= Level.Simple,
					EyeAdaptation = high,
					ScreenSpaceShadow = high,
					PostProcessVolume = level >= Level.Simple,
					Beautify = high,
					AntiAliasing = antiAliasing,
					PerspectiveCamera = true,
				},
				Vegetation = new VegetationSetting
				{
					Package = package,
					VisibleDistance = visibleDistance,
					Density = density,
					TreeDensity = density,
					TouchReact = high,
					FarVegetations = high,
				},
			};
		}

		public object Clone()
		{
			return JsonConvert.DeserializeObject<GraphicsSetting>(JsonConvert.SerializeObject(this));
		}
	}
}
