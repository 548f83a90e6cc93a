/*
 * Node contract with paired Register and Unregister calls for hooking up events.
 */
namespace Fenratro.Flow
{
    public interface IEventNode
    {
        void Register();
        void Unregister();
    }
}
