using System.Collections.Generic;
using System.ComponentModel;
using Fenratro.Utility;
using Newtonsoft.Json;

namespace Fenratro.Data
{
	/// <summary>
	/// 任務的存檔資料
	/// </summary>
	public class QuestData : INotifyPropertyChanged
	{
		private string m_TrackedQuestID = string.Empty;

		/// <summary>
		/// 追蹤中的任務
		/// </summary>
		public string TrackedQuestID
		{
			get => m_TrackedQuestID;
			set
			{
				if (string.Equals(m_TrackedQuestID, value))
					return;
				m_TrackedQuestID = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TrackedQuestID)));
			}
		}

		public EventBasedList<string> InProgressQuest { get; set; } = new EventBasedList<string>();

		public EventBasedList<string> CompletedQuest { get; set; } = new EventBasedList<string>();

		public EventBasedList<string> FailQuest { get; set; } = new EventBasedList<string>();

		/// <summary>
		/// 新接的任務 (介面提示用)
		/// </summary>
		public List<string> NewAcceptQuest { get; set; } = new List<string>();

		/// <summary>
		/// 主任務 Id -&gt; 目前顯示的子任務索引
		/// </summary>
		public Dictionary<string, int> QuestCurrentMessage { get; set; } = new Dictionary<string, int>();

		[JsonIgnore]
		public EventBasedList<string> this[QuestState state]
		{
			get
			{
				switch (state)
				{
					case QuestState.InProgress:
						return InProgressQuest;
					case QuestState.Completed:
						return CompletedQuest;
					case QuestState.Failed:
						return FailQuest;
					default:
						return null;
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// 任務是否在任一清單中
		/// </summary>
		public bool CheckAllList(string questId)
		{
			return InProgressQuest.Contains(questId) || CompletedQuest.Contains(questId) || FailQuest.Contains(questId);
		}
	}
}
