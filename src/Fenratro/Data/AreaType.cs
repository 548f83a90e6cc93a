/*
 * Area kinds, implicitly Town = 0 through Cave = 3.
 */
using EnumsNET;

namespace Fenratro.Data
{
    public enum AreaType
    {
        Town,
        Village,
        Bastille,
        Cave
    }
}
