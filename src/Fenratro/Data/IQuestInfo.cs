/*
 * Map quest entry with a description and its sub-quest list.
 */
using System.Collections.Generic;

namespace Fenratro.Data
{
    public interface IQuestInfo : IMapInfoBase
    {
        string Desc { get; }

        List<QuestItem> GetSubQuests();
    }
}
