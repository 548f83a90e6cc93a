using System;
using System.Collections.Generic;
using UnityEngine;

public class ChangeParameterByWeather : MonoBehaviour {
    [Serializable]
    public struct WeatherPresetParamPair {
        public EnviroWeatherPreset preset;
        public MonoBehaviour param;
    }

    [SerializeField] private EnviroSky sky;
    [SerializeField] private List<WeatherPresetParamPair> list;

    private MonoBehaviour current;

    void Awake() {
        for (int i = 0; i < list.Count; i++)
            list[i].param.enabled = false;

        sky.OnWeatherChanged += Sky_OnWeatherChanged;
        Sky_OnWeatherChanged(sky.Weather.currentActiveZone.currentActiveZoneWeatherPreset);
    }

    private void Sky_OnWeatherChanged(EnviroWeatherPreset weatherType) {
        if (current != null) {
            current.enabled = false;
        }
        var target = list.Find(item => item.preset == weatherType);
        current = target.param;
        if (current != null) {
            current.enabled = true;
        }
    }
}
