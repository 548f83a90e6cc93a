/*
 * Object categories numbered from zero, with Npc as the default.
 */
namespace Fenratro.Flow
{
    public enum ObjectMode
    {
        Npc,
        EventBox,
        Player,
        Camera,
    }
}
