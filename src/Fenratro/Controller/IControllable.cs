/*
 * Defines the callbacks an input source drives on whatever it controls (movement, right stick, key
 * down, held and up, and mouse-control toggling), plus an implementation whose every method
 * ignores its argument, so swapping it in absorbs all input.
 */
using UnityEngine;

namespace Fenratro.Controller
{
    /// <summary>
    /// 控制接口
    /// </summary>
    public interface IControllable
    {
        void OnMove(Vector2 diretion);

        void OnRightStickMove(Vector2 direction);

        void OnKeyDown(InputEventArgs e);

        void OnKeyHeld(InputEventArgs e);

        void OnMouseControl(bool isControl);

        void OnKeyUp(InputEventArgs e);
    }

    /// <summary>
    /// 當需要阻擋輸入時, 輸入轉成用空的Controller
    /// </summary>
    class EmptyController : IControllable
    {
        public void OnKeyDown(InputEventArgs e)
        {
        }

        public void OnKeyHeld(InputEventArgs e)
        {
        }

        public void OnKeyUp(InputEventArgs e)
        {
        }

        public void OnMouseControl(bool isControl)
        {
        }

        public void OnMove(Vector2 diretion)
        {
        }

        public void OnRightStickMove(Vector2 direction)
        {
        }
    }
}
