using UnityEngine.EventSystems;

namespace Fenratro.UI
{
	/// <summary>
	/// 按鍵事件送到IKeyDownHandler/IKeyUpHandler
	/// </summary>
	public static class KeyExecuteEvents
	{
		public static readonly ExecuteEvents.EventFunction<IKeyDownHandler> KeyDownHandler = (handler, data) => handler.OnKeyDown((KeyEventData)data);

		public static readonly ExecuteEvents.EventFunction<IKeyUpHandler> KeyUpHandler = (handler, data) => handler.OnKeyUp((KeyEventData)data);
	}
}
