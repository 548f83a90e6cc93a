/*
 * Area kinds; the non-zero values 1, 2 and 4 are distinct single bits.
 */
namespace Fenratro.Data.Graph
{
    public enum eAreaType
    {
        None = 0,
        Fair = 1,
        Martial = 2,
        House = 4
    }
}
