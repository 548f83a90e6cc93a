using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 背包上方的提示文字
	/// </summary>
	public class WgInventoryHint : MonoBehaviour
	{
		[SerializeField]
		private Text text;

		public void SetText(string value)
		{
			if (text != null)
			{
				text.text = value;
			}
		}
	}
}
