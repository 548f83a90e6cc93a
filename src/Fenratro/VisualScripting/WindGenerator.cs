/*
 * Each frame, samples Perlin noise at this object's x and z, scrolled along the WindZone's
 * horizontal direction by time times pulse frequency. From that it reports a wind speed between
 * windMain and windTurbulence, plus a direction. The WindZone is found once and shared by all
 * instances through a static field.
 */
using UnityEngine;
using Fenratro.Events;

namespace Fenratro.VisualScripting
{
    [NodeAttribute("風")]
    public class WindGenerator : MonoBehaviour
    {
        [Output("風速")]
        public FloatEvent onWindValueChange;

        [Output("風向")]
        public VectorEvent onWindVectorChange;

        [Argument("向量影響參數")]
        public float vectorFactor;

        private static WindZone wind;

        private void Start()
        {
            if (wind == null)
            {
                wind = FindObjectOfType<WindZone>();
            }
        }

        private void Update()
        {
            if (wind == null)
                return;

            float pulseOffset = Time.time * wind.windPulseFrequency;
            Vector3 windDir = wind.transform.rotation * Vector3.forward;
            // The zone's direction is flattened onto the ground plane, so only its horizontal part
            // scrolls the noise sample.
            Vector3 worldDir = Vector3.ProjectOnPlane(windDir, Vector3.up).normalized;

            float sampleX = transform.position.x + worldDir.x * pulseOffset;
            float sampleZ = transform.position.z + worldDir.z * pulseOffset;

            float noise = Mathf.PerlinNoise(sampleX, sampleZ);

            float windMag = Mathf.Lerp(wind.windMain, wind.windTurbulence, noise);
            // The direction bends from straight up toward the zone's forward as noise*vectorFactor
            // grows, clamped to 1; a vectorFactor of 0 always reports straight up.
            windDir = Vector3.Lerp(Vector3.up, windDir, noise * vectorFactor).normalized;

            onWindValueChange?.Invoke(windMag);
            onWindVectorChange?.Invoke(windDir);
        }
    }
}
