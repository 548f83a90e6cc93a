/*
 * Run outcomes; Success is explicitly 0, so it is the default.
 */
namespace Fenratro.Flow.Battle
{
    public enum Status
    {
        Success = 0,
        Failure,
        Running,
        Error
    }
}
