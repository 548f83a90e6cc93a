using Enums.NET;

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
