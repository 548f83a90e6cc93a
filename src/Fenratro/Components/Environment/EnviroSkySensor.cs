/*
 * Turns EnviroSky state into three smoothed values: day (1 for day, 0 for night), wind (the
 * preset's wind strength) and rain (1 when the preset has a rain effect, else 0). Each value has
 * its own tweener, which is stopped and replaced whenever a day, night or weather callback
 * arrives, so every transition eases over transitionTime from wherever the previous one stopped.
 * OnEnable seeds the values before it subscribes, and OnDisable unsubscribes the same handlers.
 */
using DG.Tweening;
using System;
using UnityEngine;

namespace Fenratro.Components.Environment
{
    public class EnviroSkySensor : MonoBehaviour
    {
        [SerializeField] EnviroSky enviroSky;
        [SerializeField] float transitionTime = 15f;

        [Header("Info")]
        [SerializeField] float day;
        [SerializeField] float wind;
        [SerializeField] float rain;

        public float Day { get { return day; } }

        public float Rain { get { return rain; } }

        public float Wind { get { return wind; } }

        Tweener dayTweener;
        Tweener windTweener;
        Tweener rainTweener;

        private void OnEnable()
        {
            // Running the weather handler on the start preset gives wind and rain a target before
            // any weather change fires; they still ease in over transitionTime rather than being
            // set at once.
            EnviroSky_OnWeatherChanged(enviroSky.Weather.startWeatherPreset);
            // Day is set directly, without a tween, so the sensor starts at the sky's current
            // phase.
            day = enviroSky.isNight ? 0 : 1;
            enviroSky.OnDayTime += new EnviroSky.isDay(EnviroSky_OnDayTime);
            enviroSky.OnNightTime += new EnviroSky.isNightE(EnviroSky_OnNightTime);

            enviroSky.OnWeatherChanged += new EnviroSky.WeatherChanged(EnviroSky_OnWeatherChanged);
        }

        void OnDisable()
        {
            // Removing a newly built delegate still detaches the handler, because delegate removal
            // matches on target and method rather than on the delegate instance.
            enviroSky.OnDayTime -= new EnviroSky.isDay(EnviroSky_OnDayTime);
            enviroSky.OnNightTime -= new EnviroSky.isNightE(EnviroSky_OnNightTime);

            enviroSky.OnWeatherChanged -= new EnviroSky.WeatherChanged(EnviroSky_OnWeatherChanged);
        }

        private void EnviroSky_OnDayTime()
        {
            dayTweener?.Kill(false);
            dayTweener = DOTween.To(() =>
            {
                return day;
            }, (n) =>
            {
                day = n;
            }, 1f, transitionTime);
        }
        private void EnviroSky_OnNightTime()
        {
            dayTweener?.Kill(false);
            dayTweener = DOTween.To(() =>
            {
                return day;
            }, (n) =>
            {
                day = n;
            }, 0f, transitionTime);
        }
        private void EnviroSky_OnWeatherChanged(EnviroWeatherPreset weatherType)
        {
            windTweener?.Kill(false);
            windTweener = DOTween.To(() =>
            {
                return wind;
            }, (n) =>
            {
                wind = n;
            }, weatherType.WindStrenght, transitionTime);

            // A preset counts as rainy when any effect system's prefab name contains "rain" in any
            // letter case; e.g. a prefab named "HeavyRain" makes containsRain true and the rain
            // target 1.
            bool containsRain = weatherType.effectSystems.Exists(item =>
            {
                return item.prefab.name.IndexOf("rain",
                    StringComparison.OrdinalIgnoreCase) > -1;
            });

            rainTweener?.Kill(false);
            rainTweener = DOTween.To(() =>
            {
                return rain;
            }, (n) =>
            {
                rain = n;
            }, containsRain ? 1 : 0, transitionTime);
        }
    }
}
