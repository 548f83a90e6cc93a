using System;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 分頁按鈕與它的面板
	/// </summary>
	[Serializable]
	public class TabControlEntry
	{
		public Button Tab;
		public GameObject Panel;
	}
}
