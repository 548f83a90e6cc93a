using Fenratro.Controller;
using UnityEngine.EventSystems;

namespace Fenratro.UI
{
	/// <summary>
	/// 按鍵事件資料
	/// </summary>
	public class KeyEventData : BaseEventData
	{
		public Key Key { get; set; }

		public KeyEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}
	}
}
