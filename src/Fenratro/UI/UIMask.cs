using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 遮住畫面的圖(讀取畫面背景), 關閉前擋住輸入
	/// </summary>
	public class UIMask : UIForm
	{
		[SerializeField]
		private Image image;

		public override void Show()
		{
			base.Show();
			Game.Input.Push(this);
		}

		public void SetImage(Sprite sprite)
		{
			if (image == null)
			{
				return;
			}
			image.sprite = sprite;
			image.color = sprite == null ? Color.black : Color.white;
		}

		public override void Close()
		{
			Game.Input.Pop(this);
			base.Close();
		}
	}
}
