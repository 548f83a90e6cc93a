/*
 * Mixes ambient audio every frame from the other environment sensors. It reads day, wind and rain
 * from EnviroSkySensor, the indoor weight from RoomSensor, water nearness from WaterSensor and
 * vegetation density from VegetationSensor. It writes the results to exposed AudioMixer parameters
 * and to two AudioSource volumes. Start hands the mixer to Game.Audio once.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Fenratro.Components.Environment
{
    public class EnvironmentSensor : MonoBehaviour
    {
        /// <summary>
        /// These names must match parameters exposed on the mixer; AudioMixer.SetFloat returns
        /// false and changes nothing for a name that is not exposed.
        /// </summary>
        private const string DayVolume = "DayVolume";
        private const string NightVolume = "NightVolume";
        private const string WaterVolume = "WaterVolume";
        private const string WindVolume = "WindVolume";
        private const string RainVolume = "RainVolume";

        [Header("Audio Groups")]
        [SerializeField] AudioMixer mixer;
        [SerializeField] AudioSource grassSound;
        [SerializeField] AudioSource treeSound;

        [Header("Sensors")]
        [SerializeField] AreaSensor areaSensor;
        [SerializeField] EnviroSkySensor enviroSkySensor;
        [SerializeField] AnimationCurve windSoundCurve;
        [SerializeField] RoomSensor roomSensor;
        [SerializeField] VegetationSensor vegetationSensor;
        [SerializeField] AnimationCurve vegetationSoundCurve;
        [SerializeField] WaterSensor waterSensor;
        [SerializeField] AnimationCurve waterSoundCurve;

        private void Start()
        {
            Game.Audio.SetESMixer(mixer);
        }

        private void Update()
        {
            // Being indoors damps the outdoor sounds, but never below 75%: Indoor 0 gives a rate
            // of 1, and Indoor 1 gives 0, which the clamp raises to 0.75.
            float rate = Mathf.Clamp(1f - roomSensor.Indoor, 0.75f, 1f);
            float rainRate = 1f - enviroSkySensor.Rain;
            
            // Dynamic Sounds
            mixer.SetFloat(DayVolume, Mathf.Lerp(-40f, 0f, enviroSkySensor.Day * Mathf.Min(rainRate, rate)));
            // Day and night fade against each other, and both drop with rain or with being
            // indoors, whichever is stronger; e.g. Day 1, Rain 0.5 and rate 1 give a factor of
            // 0.5, so DayVolume is -20 dB.
            mixer.SetFloat(NightVolume, Mathf.Lerp(-40f, 0f, (1f - enviroSkySensor.Day) * Mathf.Min(rainRate, rate)));
            float waterLerp = waterSoundCurve.Evaluate(waterSensor.Water);
            // Water, wind and rain fade between -80 dB and 0 dB, and the curves reshape the raw
            // sensor values first.
            mixer.SetFloat(WaterVolume, Mathf.Lerp(-80f, 0f, waterLerp * rate));
            float windLerp = windSoundCurve.Evaluate(enviroSkySensor.Wind);
            mixer.SetFloat(WindVolume, Mathf.Lerp(-80f, 0f, windLerp * rate));
            mixer.SetFloat(RainVolume, Mathf.Lerp(-80f, 0f, enviroSkySensor.Rain * rate));

            // Static Sounds
            float vegeLerp = vegetationSoundCurve.Evaluate(vegetationSensor.Vegetative);
            // Grass and trees share one curve-shaped vegetation level, scaled by the indoor rate,
            // and it is applied as a linear 0..1 volume rather than in decibels.
            grassSound.volume = vegeLerp * rate;
            treeSound.volume = vegeLerp * rate;
        }
    }
}
