/*
 * Map icon contract with a position, a viewport flag, and enter and exit callbacks.
 */
using UnityEngine;

namespace Fenratro.UI
{
    public interface IMapIcon
    {
        Transform transform { get; }
        Vector3 Position { get; set; }
        bool inBrowserViewport { get; set; }
        void OnExit();
        void OnEnter();
    }
}
