/*
 * Update sends a slow cosine wave on onFloatEvent every frame, FloatTest forwards its argument to
 * onLightEvent, and the button logs a fixed message. Test, Number, color and value have no
 * behavior here.
 */
using UnityEngine;
using Fenratro.Events;
using Fenratro.Utility;

namespace Fenratro.VisualScripting
{
    [NodeAttribute("測試用")]
    public class TestNode : MonoBehaviour
    {
        [Output("測試輸出")] public VoidEvent onTest;

        [Output("浮點數輸出")] public FloatEvent onFloatEvent;

        [Output("整數輸出")] public IntegerEvent onIntegerEvent;

        [Argument("參數")] public Color color;

        [Argument("參數 2")] public float value;

        public FloatEvent onLightEvent;

        [Input("Number")]
        public float Number { get; set; }

        [Input("測試")]
        public void Test()
        {
        }

        [Input("浮點數測試")]
        public void FloatTest(float value)
        {
            if (onLightEvent != null)
            {
                onLightEvent.Invoke(value);
            }
        }

        private void Update()
        {
            if (onFloatEvent != null)
            {
                // The period is 2π/0.1, about 63 seconds, and the output stays between -1 and 1.
                float t = Mathf.Cos(Time.time * 0.1f);
                onFloatEvent.Invoke(t);
            }
        }

        [Button("測試按鈕")]
        public void TestButton()
        {
            Logger.Log("123");
        }
    }
}
