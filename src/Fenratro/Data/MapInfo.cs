using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Fenratro.Data
{
	// 目前的地圖資訊: 玩家, 進行中的任務, 可用的傳送點, 到過的區域
	public class MapInfo : IMapInfo
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public IPlayerInfo Player { get; }

		public List<IQuestInfo> Quests { get; }

		public List<ITeleporterInfo> Teleporters { get; }

		public List<IAreaInfo> Areas { get; }

		public MapInfo()
		{
			var map = new MapController();
			Player = Game.PlayerFSM;
			Quests = Game.PlayData.Quest.InProgressQuest.Select(id => Game.Data.Get<QuestItem>(id)).Cast<IQuestInfo>().ToList();
			Teleporters = map.GetTeleporters.ToList<ITeleporterInfo>();
			Areas = map.GetAreas.ToList<IAreaInfo>();
		}
	}
}
