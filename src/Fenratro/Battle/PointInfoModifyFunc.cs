/*
 * Callback taking a PointInfo by ref so it can change it in place.
 */
namespace Fenratro.Battle
{
    public delegate void PointInfoModifyFunc(ref PointInfo info);
}
