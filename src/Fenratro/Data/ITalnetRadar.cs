/*
 * Talent points: new, maximum, and an int per TalentProperty.
 */
using Fenratro.Utility;

namespace Fenratro.Data
{
    public interface ITalnetRadar
    {
        int NewPoint { get; }

        int Max { get; }

        EnumDictionary<TalentProperty, int> Values { get; }
    }
}
