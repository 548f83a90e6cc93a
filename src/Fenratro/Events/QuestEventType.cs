/*
 * Quest lifecycle events, numbered from zero in declaration order.
 */
namespace Fenratro.Events
{
    public enum QuestEventType
    {
        Accept,
        GiveUp,
        Finish,
        Failed,
        Update,
    }
}
