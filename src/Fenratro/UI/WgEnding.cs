using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 結局畫面: 文字欄位放的是字串表的鍵, 顯示前換成字串
	/// </summary>
	public class WgEnding : MonoBehaviour
	{
		public void Replace(IDataProvider data)
		{
			foreach (var text in GetComponentsInChildren<Text>(true))
			{
				var value = data.GetString(text.text);
				if (value != null)
				{
					text.text = value;
				}
			}
		}
	}
}
