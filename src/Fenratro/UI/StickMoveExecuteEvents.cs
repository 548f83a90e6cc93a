using UnityEngine.EventSystems;

namespace Fenratro.UI
{
	/// <summary>
	/// 搖桿事件送到ILeftStickMoveHandler/IRightStickMoveHandler
	/// </summary>
	public static class StickMoveExecuteEvents
	{
		public static readonly ExecuteEvents.EventFunction<ILeftStickMoveHandler> LeftStickMoveHandler = (handler, data) => handler.OnLeftStickMove((MoveEventData)data);

		public static readonly ExecuteEvents.EventFunction<IRightStickMoveHandler> RightStickMoveHandler = (handler, data) => handler.OnRightStickMove((MoveEventData)data);
	}
}
