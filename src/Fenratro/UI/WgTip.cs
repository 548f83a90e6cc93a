using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.UI
{
	/// <summary>
	/// 提示框: 由多個WgTipCell組成, 顯示在目標旁
	/// </summary>
	public class WgTip : UIWidget
	{
		[SerializeField]
		protected List<WgTipCell> cells = new List<WgTipCell>();

		protected RectTransform target;

		private StringTableController stringTable;

		public override void Show()
		{
			if (target != null)
			{
				transform.position = target.position;
			}
			base.Show();
		}

		protected string StringTable(string key)
		{
			if (stringTable == null)
			{
				stringTable = new StringTableController();
			}
			return stringTable.GetValue(key);
		}
	}
}
