/*
 * Fires onEnded once, after a delay counted in Update from Time.deltaTime. StartDelay picks that
 * delay between the minimum and maximum arguments. ResetTime stops the count without firing, and
 * every entry point does nothing while the component is disabled.
 */
using UnityEngine;
using Fenratro.Events;

namespace Fenratro.VisualScripting
{
    [NodeAttribute("延遲時間")]
    public class DelayTime : MonoBehaviour
    {
        [Argument("最小延遲")] public float minaTimeOut;
        [Argument("最大延遲")] public float maxTimeOut;
        [Output("結束後")] public VoidEvent onEnded;
        private float startTime;
        private float timeOut;

        private bool start;

        [Input("開始")]
        public void StartDelay()
        {
            if (!enabled) return;

            ResetTime();
            start = true;
            timeOut = maxTimeOut;
            if (maxTimeOut != minaTimeOut)
            {
                // Reseeds the shared UnityEngine.Random state from a fresh Guid hash, so each call
                // picks a different delay; when the bounds are equal the maximum is used as is.
                Random.InitState(System.Guid.NewGuid().GetHashCode());
                timeOut = Random.Range(minaTimeOut, maxTimeOut);              
            }
        }

        [Input("重置時間")]
        public void ResetTime()
        {
            if (!enabled) return;
            startTime = 0;
            start = false;
        }

        private void Update()
        {
            if (!start || !enabled) return;

            float deltaTime = Time.deltaTime;
            startTime += deltaTime;
            // Firing also clears start, so one StartDelay call gives exactly one onEnded.
            if (startTime >= timeOut)
            {
                onEnded?.Invoke();
                start = false;
            }
        }
    }
}
