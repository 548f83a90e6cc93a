using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 進度條: value 0~1 填入圖片
	/// </summary>
	public class WgProgressBar : UIWidget
	{
		[SerializeField]
		private Image imageFill;

		private float fill;

		public Image ImageFill => imageFill;

		public float value
		{
			get { return fill; }
			set
			{
				fill = Mathf.Clamp01(value);
				if (imageFill != null)
				{
					imageFill.fillAmount = fill;
				}
			}
		}

		public Color color
		{
			get { return imageFill != null ? imageFill.color : Color.white; }
			set
			{
				if (imageFill != null)
				{
					imageFill.color = value;
				}
			}
		}
	}
}
