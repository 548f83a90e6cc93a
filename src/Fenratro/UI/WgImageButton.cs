using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 有圖示的按鈕
	/// </summary>
	public class WgImageButton : WgButton
	{
		[SerializeField]
		private Image image;

		public Image GetImage()
		{
			return image;
		}

		public void SetImage(Sprite sprite)
		{
			if (image == null)
			{
				return;
			}
			image.sprite = sprite;
			image.gameObject.SetActive(sprite != null);
		}
	}
}
