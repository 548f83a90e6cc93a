/*
 * Enums for quest progress, quest kind and importance. QuestState lists None last, so its default
 * zero value is InProgress.
 */
using Newtonsoft.Json;

using Fenratro.Utility;

namespace Fenratro.Data
{
    public enum QuestState
    {
        InProgress,
        Completed,
        Failed,
        None
    }

    public enum QuestType
    {
        Main,
        Side
    }
    public enum QuestImportance
    {
        Main,
        Secondary
    }
}
