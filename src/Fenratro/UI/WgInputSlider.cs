using System;
using Fenratro.Controller;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 可用左右鍵調整的滑桿
	/// </summary>
	public class WgInputSlider : UIWidget, ISelectHandler, IDeselectHandler
	{
		[SerializeField]
		private Slider slider;

		[SerializeField]
		private Text title;

		[SerializeField]
		private Text subTitle;

		[SerializeField]
		private float step = 1f;

		private float value;

		public Action<float> onValueChanged;

		public Action<RectTransform> onSelect;

		public Action onDeselect;

		public Text SubTitle => subTitle;

		public float Value
		{
			get { return value; }
			set
			{
				this.value = slider != null ? Mathf.Clamp(value, slider.minValue, slider.maxValue) : value;
				if (slider != null)
				{
					slider.value = this.value;
				}
			}
		}

		protected override void Awake()
		{
			base.Awake();
			if (slider != null)
			{
				value = slider.value;
				slider.onValueChanged.AddListener(v =>
				{
					value = v;
					onValueChanged?.Invoke(v);
				});
			}
		}

		public void SetTitle(string text)
		{
			if (title != null)
			{
				title.text = text;
			}
		}

		public void SetSubTitle(string text)
		{
			if (subTitle != null)
			{
				subTitle.text = text;
			}
		}

		/// <summary>
		/// 左右鍵調整數值
		/// </summary>
		public void ChangeValue(Key key)
		{
			float delta = key == Key.Left || key == Key.DpadLeft ? -step : key == Key.Right || key == Key.DpadRight ? step : 0f;
			if (delta == 0f)
			{
				return;
			}
			Value += delta;
			if (slider == null)
			{
				onValueChanged?.Invoke(Value);
			}
		}

		public void OnSelect(BaseEventData eventData)
		{
			onSelect?.Invoke(transform as RectTransform);
		}

		public void OnDeselect(BaseEventData eventData)
		{
			onDeselect?.Invoke();
		}
	}
}
