using UnityEngine;
using UnityEngine.EventSystems;

namespace Fenratro.UI
{
	/// <summary>
	/// 搖桿移動事件資料
	/// </summary>
	public class MoveEventData : BaseEventData
	{
		public Vector2 Diretion { get; set; }

		public MoveEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}
	}
}
