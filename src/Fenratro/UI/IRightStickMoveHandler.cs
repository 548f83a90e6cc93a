using UnityEngine.EventSystems;

namespace Fenratro.UI
{
	public interface IRightStickMoveHandler : IEventSystemHandler
	{
		void OnRightStickMove(MoveEventData eventData);
	}
}
