/*
 * Alchemy kinds numbered 1 to 4, so 0 names no member.
 */
using EnumsNET;

namespace Fenratro.Data
{
    public enum AlchemyType
    {
        Drug = 1,

        Poison = 2,

        Cook = 3,

        Forge = 4
    }
}
