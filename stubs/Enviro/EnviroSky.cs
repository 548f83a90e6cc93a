// Stand-in for Enviro - Sky and Weather (global namespace): the sky keeps its settings, time and weather as set; it simulates nothing.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class EnviroWeatherEffects
{
	public GameObject prefab;
}

public class EnviroWeatherPreset : ScriptableObject
{
	public float WindStrenght;
	public List<EnviroWeatherEffects> effectSystems = new List<EnviroWeatherEffects>();
}

public class EnviroSky : MonoBehaviour
{
	public delegate void isDay();
	public delegate void isNightE();
	public delegate void WeatherChanged(EnviroWeatherPreset weatherType);

	public enum EnviroCloudsMode { Volume, Flat }

	public class EnviroZone
	{
		public EnviroWeatherPreset currentActiveZoneWeatherPreset;
	}

	public class EnviroWeather
	{
		public EnviroWeatherPreset startWeatherPreset;
		public EnviroZone currentActiveZone = new EnviroZone();
	}

	public class EnviroQualitySettings
	{
		public float GlobalParticleEmissionRates = 1f;
	}

	public class EnviroLightSettings
	{
		public AmbientMode ambientMode;
	}

	public class EnviroSkySettings
	{
		public bool renderMoon = true;
	}

	public event isDay OnDayTime;
	public event isNightE OnNightTime;
	public event WeatherChanged OnWeatherChanged;

	public EnviroWeather Weather = new EnviroWeather();
	public EnviroQualitySettings qualitySettings = new EnviroQualitySettings();
	public EnviroLightSettings lightSettings = new EnviroLightSettings();
	public EnviroSkySettings skySettings = new EnviroSkySettings();
	public EnviroCloudsMode cloudsMode;
	public Camera moonCamera;
	public float currentHour;
	public bool isNight;
}

public class EnviroSkyRendering : MonoBehaviour
{
	public enum VolumtericResolution { Full, Half }

	public bool volumeLighting = true;
	public VolumtericResolution Resolution = VolumtericResolution.Half;
}
