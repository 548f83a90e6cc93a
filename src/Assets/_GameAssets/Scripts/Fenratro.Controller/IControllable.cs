using UnityEngine;

namespace Fenratro.Controller
{
    public interface IControllable
    {
        void OnKeyUp(InputEventArgs e);

        void OnKeyDown(InputEventArgs e);

        void OnKeyHeld(InputEventArgs e);

        void OnMove(Vector2 diretion);

        void OnRightStickMove(Vector2 direction);

        void OnMouseControl(bool isControl);
    }
}
