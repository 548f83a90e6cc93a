/*
 * Where a mod exists: locally, remotely, or in both places.
 */
namespace Fenratro.Mod
{
    public enum ModState
    {
        Local,
        Remote,
        Both
    }
}
