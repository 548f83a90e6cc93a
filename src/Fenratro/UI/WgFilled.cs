/*
 * Draws a value-over-max bar by resizing an image along one axis, and can also write the text
 * "value / max". Awake records the image's full size along that axis. SetValue stores the value,
 * and optionally the max, then redraws.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	public class WgFilled : UIWidget
	{
		[SerializeField]
		[DisplayName("Image塗滿區域超過最大值是否超出範圍")]
		private bool isImageOverFlow = true;

		[SerializeField]
		private Image FilledImage;

		[SerializeField]
		private Text FilledText;

		[SerializeField]
		private RectTransform.Axis FilledAxis;

		/// <summary>
		/// ratio holds 1 / Max; the defaults give max 100 and value 1.
		/// </summary>
		private float Max = 100f, Value = 1f, ratio = 0.01f, originalSize;

		protected override void Awake()
		{
			if (FilledImage != null)
			{
				if (FilledAxis == RectTransform.Axis.Horizontal)
				{
					originalSize = FilledImage.rectTransform.rect.size.x;
				}
				else
				{
					originalSize = FilledImage.rectTransform.rect.size.y;
				}
			}
		}

		public void SetValue(float value)
		{
			this.Value = value;

			UpdateDisplay();
		}

		public void SetValue(float value, float max)
		{
			this.Max = max;
			this.ratio = 1f / max;

			SetValue(value);
		}

		[ContextMenu("Display")]
		private void UpdateDisplay()
		{
			if (FilledImage != null)
			{
				// The drawn size is the full size times Value / Max. With originalSize 200, Max 50
				// and Value 20, the size is 80.
				float value = originalSize * ratio * Value;
				// With overflow turned off, values above Max are drawn at the full recorded size.
				if (!isImageOverFlow)
				{
					if (Value > Max)
					{
						value = originalSize * ratio * Max;
					}
				}
				FilledImage.rectTransform.SetSizeWithCurrentAnchors(FilledAxis, value);
			}

			if (FilledText != null)
			{
				FilledText.text = $"{Value} / {Max}";
			}
		}
	}
}
