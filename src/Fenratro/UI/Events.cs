/*
 * Custom handler interfaces for key up, key down and left-stick movement, each with its own event
 * data type. Extending IEventSystemHandler lets Unity's ExecuteEvents target them.
 */
using UnityEngine.EventSystems;

using Artemis.Interface;

using Fenratro.Controller;
using Fenratro.Events;

namespace Fenratro.UI
{
    public interface IKeyUpHandler : IEventSystemHandler
    {
        void OnKeyUp(KeyEventData eventData);
    }

    public interface IKeyDownHandler : IEventSystemHandler
    {
        void OnKeyDown(KeyEventData eventData);
    }

    public interface ILeftStickMoveHandler : IEventSystemHandler
    {
        void OnLeftStickMove(MoveEventData eventData);
    }
}
