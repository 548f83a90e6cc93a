/*
 * Map contents, made up of the player plus quest, teleporter and area lists, with property-change
 * notification.
 */
using EnumsNET;
using MessagePack;
using System.Collections.Generic;

namespace Fenratro.Data
{
    public interface IMapInfo : System.ComponentModel.INotifyPropertyChanged
    {
        IPlayerInfo Player { get; }

        List<IQuestInfo> Quests { get; }

        List<ITeleporterInfo> Teleporters { get; }

        List<IAreaInfo> Areas { get; }
    }
}
