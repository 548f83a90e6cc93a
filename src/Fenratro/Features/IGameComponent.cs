/*
 * Adds enable and disable callbacks, each given an Artemis Entity, to an Artemis component.
 */
using Artemis;
using Artemis.Interface;

namespace Fenratro.Features
{
    /// <summary>
    /// Entity專用Component，Enable表示有效，Disable表示失效
    /// </summary>
    public interface IGameComponent : IComponent
    {
        void OnEnabled(Entity e);

        void OnDisabled(Entity e);
    }
}
