/*
 * None is last at 4, so the default value is Easy.
 */
using EnumsNET;

namespace Fenratro.Data
{
    public enum GameDifficulty
    {
        Easy,
        Normal,
        Hard,
        Master,
        None
    }
}
