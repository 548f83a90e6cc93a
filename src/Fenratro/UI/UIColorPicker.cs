using System;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 以紅綠藍滑桿選顏色
	/// </summary>
	public class UIColorPicker : MonoBehaviour
	{
		[SerializeField]
		private Slider red;

		[SerializeField]
		private Slider green;

		[SerializeField]
		private Slider blue;

		private Color color = Color.white;
		private Action<Color> onValueChange;
		private bool setting;

		public Color Color
		{
			get { return color; }
			set
			{
				color = value;
				setting = true;
				SetSlider(red, value.r);
				SetSlider(green, value.g);
				SetSlider(blue, value.b);
				setting = false;
			}
		}

		private void Awake()
		{
			red?.onValueChanged.AddListener(v => OnSliderChanged());
			green?.onValueChanged.AddListener(v => OnSliderChanged());
			blue?.onValueChanged.AddListener(v => OnSliderChanged());
		}

		public void SetOnValueChangeCallback(Action<Color> callback)
		{
			onValueChange = callback;
		}

		private void OnSliderChanged()
		{
			if (setting)
			{
				return;
			}
			color = new Color(red != null ? red.value : color.r, green != null ? green.value : color.g, blue != null ? blue.value : color.b, color.a);
			onValueChange?.Invoke(color);
		}

		private static void SetSlider(Slider slider, float value)
		{
			if (slider != null)
			{
				slider.value = value;
			}
		}
	}
}
