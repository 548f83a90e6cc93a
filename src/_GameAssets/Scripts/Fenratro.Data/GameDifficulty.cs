using Enums.NET;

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
