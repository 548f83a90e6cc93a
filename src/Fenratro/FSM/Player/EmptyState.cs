using UnityEngine;

namespace Fenratro.FSM.Player
{
	/// <summary>
	/// 不受玩家操作的狀態 (例如劇情中)
	/// </summary>
	public class EmptyState : PlayerState
	{
		internal override void OnMove(Vector2 diretion)
		{
		}
	}
}
