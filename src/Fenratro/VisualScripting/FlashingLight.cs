/*
 * Drives the intensity of a group of Lights with Perlin noise while flashing is on, and
 * SetIntensity can also set a fixed value. Awake takes the lights from parent's children when
 * parent is set. It gives each light its own random noise offsets, so the lights flicker out of
 * step. Null lights and lights whose own GameObject is inactive are skipped by both paths.
 */
using UnityEngine;

namespace Fenratro.VisualScripting
{
    [NodeAttribute("閃爍燈光")]
    public class FlashingLight : MonoBehaviour
    {
        [Argument("開始閃爍")] public bool start;
        [Argument("最小值")] public float minValue;
        [Argument("最大值")] public float maxValue;
        [Argument("速度")] public float speed;
        [Argument("父物件")] public GameObject parent;
        [Argument("要變化的燈")] public Light[] lights;

        private float[] x;
        private float[] y;

        private void Awake()
        {
            if (parent != null)
            {
                lights = parent.GetComponentsInChildren<Light>();
            }

            x = new float[lights.Length];
            y = new float[lights.Length];
            for (int i = 0; i < lights.Length; i++)
            {
                // The integer overload of Random.Range returns a whole number from -100 to 99,
                // which is stored as a float.
                x[i] = Random.Range(-100, 100);
                y[i] = Random.Range(-100, 100);
            }
        }

        [Input("燈光強度")]
        public void SetIntensity(float value)
        {
            for (int i = 0; i < lights.Length; i++)
            {
                if (lights[i] == null)
                    continue;

                if (lights[i].gameObject.activeSelf)
                {
                    lights[i].intensity = value;
                }
            }
        }

        [Input("開始閃")]
        public void StartFlashing()
        {
            start = true;
        }

        [Input("停止閃")]
        public void StopFlashing()
        {
            start = false;
        }

        private void Update()
        {
            if (!start || !enabled || lights.Length == 0)
                return;

            for (int i = 0; i < lights.Length; i++)
            {
                if (lights[i] == null)
                    continue;

                if (lights[i].gameObject.activeSelf)
                {
                    // PerlinNoise returns roughly 0..1 and is scrolled by time times speed. For
                    // example, min 0.5, max 2 and noise 0.4 give an intensity of 1.1.
                    lights[i].intensity = Mathf.Lerp(minValue, maxValue,
                        Mathf.PerlinNoise(Time.time * speed + x[i], y[i]));
                }
            }
        }
    }
}
