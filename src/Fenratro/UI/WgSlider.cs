/*
 * Wraps a Slider and a value label. SetAction replaces any listeners with SliderOnValueChange,
 * which passes the raw value to the given callback and shows value * ratio + differ with two
 * decimals. With ratio 100 and differ 0, a value of 0.25 reads 25.00.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;

namespace Fenratro.UI {
    public class WgSlider : WgBase {

        [SerializeField]
        private Slider slider = null;

        [SerializeField]
        private Text textValue = null;

        UnityAction<float> OnValueChange = null;
        float ratio = 1F;
        float differ = 0;

        public void SetAction(UnityAction<float> onValueChange, float currentRatio = 1F, float currentDiffer = 0) {
            OnValueChange = onValueChange;
            slider.onValueChanged.RemoveAllListeners();
            slider.onValueChanged.AddListener(SliderOnValueChange);
            ratio = currentRatio;
            differ = currentDiffer;
        }
        public void SetSliderValue(float value) {
            // Setting Slider.value raises onValueChanged only when the value actually changes, and
            // that updates the label and calls the callback.
            slider.value = value;
        }
        public void SliderOnValueChange(float value) {
            OnValueChange?.Invoke(value);
            textValue.text = string.Format("{0:0.00}", value * ratio + differ);
        }
    }
}
