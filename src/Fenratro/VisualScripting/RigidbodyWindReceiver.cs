/*
 * Applies a wind force from the scene's WindZone to each target Rigidbody on every physics step,
 * and reports the force sampled at this object's position. The WindZone is looked up once in Start
 * and kept in a static field shared by all instances. The force direction is the zone's forward
 * axis. Its size is Perlin noise over world x and z, scrolled by time times pulse frequency,
 * lerped between windMain and windTurbulence.
 */
using UnityEngine;
using Fenratro.Events;

namespace Fenratro.VisualScripting
{
    [NodeAttribute("風力影響 (Rigidbody)")]
    public class RigidbodyWindReceiver : MonoBehaviour
    {
        [Output("風速")] public FloatEvent onWindValueChange;
        [Output("風向")] public VectorEvent onWindVectorChange;

        [Argument("受影響的物件")] public Rigidbody[] target;
        public ForceMode mode;

        private static WindZone wind;

        private void Start()
        {
            if (wind == null)
            {
                wind = FindObjectOfType<WindZone>();
            }
        }

        private void FixedUpdate()
        {
            if (wind == null)
                return;

            for (int i = 0; i < target.Length; i++)
            {
                // Every element of target must be non-null, because its position is read directly.
                var windForce = GetWindForce(target[i].position);
                target[i].AddForce(windForce, mode);
            }

            var force = GetWindForce(transform.position);
            onWindValueChange?.Invoke(force.magnitude);
            onWindVectorChange?.Invoke(force);
        }

        private Vector3 GetWindForce(Vector3 point)
        {
            return GetWindForce(point.x, point.z);
        }

        private Vector3 GetWindForce(float x, float z)
        {
            float pulseOffset = Time.time * wind.windPulseFrequency;
            float xSample = x + pulseOffset;
            float zSample = z + pulseOffset;
            float noise = Mathf.PerlinNoise(xSample, zSample);

            // For example, windMain 1, windTurbulence 3 and noise 0.25 give a speed of 1.5.
            float speed = Mathf.Lerp(wind.windMain, wind.windTurbulence, noise);

            return speed * wind.transform.forward;
        }
    }
}
