using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Skill
{
	/// <summary>
	/// 選技能的按鈕: 圖示, 名稱, 陰陽色
	/// </summary>
	public class WgSkillSelectButton : WgButton
	{
		[SerializeField]
		private Image icon;

		[SerializeField]
		private Text text;

		[SerializeField]
		private Image yinAndYang;

		public void SetImage(Sprite sprite, string name)
		{
			if (icon != null)
			{
				icon.sprite = sprite;
				icon.gameObject.SetActive(sprite != null);
			}
			if (text != null)
			{
				text.text = name;
			}
		}

		public void SetYinAndYang(Color color)
		{
			if (yinAndYang != null)
			{
				yinAndYang.color = color;
			}
		}
	}
}
