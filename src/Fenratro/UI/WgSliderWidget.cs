/*
 * A labeled slider widget that forwards the slider's changes to onValueChanged; every serialized
 * reference is optional, and a setter does nothing when its reference is unassigned.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
namespace Fenratro.UI
{
    public class WgSliderWidget : UIWidget
    {
        [SerializeField] private Text sliderText = null;
        [SerializeField] private Text subText = null;
        [SerializeField] private Slider slider = null;
        public Action<float> onValueChanged;

        protected override void Awake()
        {
            base.Awake();
            if (slider != null)
            {
                // The listener is added once in Awake, so changes before Awake are not forwarded.
                slider.onValueChanged.AddListener(ValueChanged);
            }
        }

        public void SetTitle(string str)
        {
            if (sliderText != null)
            {
                sliderText.text = str;
            }
        }

        public void SetSubTitle(string str)
        {
            if (subText != null)
            {
                subText.text = str;
            }
        }

        /// <summary>
        /// A Unity Slider raises onValueChanged when its value changes, so SetValue also reaches
        /// onValueChanged unless the value is already equal.
        /// </summary>
        public void SetValue(float value)
        {
            if (slider == null)
                return;
            slider.value = value;
        }

        private void ValueChanged(float v)
        {
            onValueChanged?.Invoke(v);
        }

    }
}
