/*
 * Outcome of adding a teammate; Success is 0, the default value.
 */
namespace Fenratro.Data
{
    public enum AddTeammateResult
    {
        Success,
        Full,
        AlreadyExists,
        OthersProblem
    }
}
