using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 循環列表的格子
	/// </summary>
	public class UIScrollCellBase : WgButton
	{
		[SerializeField]
		public Text text;

		public virtual void SetCellView(object param)
		{
		}

		public void SetCellView(params object[] param)
		{
			SetCellView((object)param);
		}

		/// <summary>
		/// 格子回收
		/// </summary>
		public virtual void ScrollCellReturn()
		{
		}
	}
}
