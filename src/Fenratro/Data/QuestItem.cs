using System.Collections.Generic;
using FileHelpers;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.Resource;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Data
{
	/// <summary>
	/// 任務 (主任務與其子任務)
	/// </summary>
	public class QuestItem : Item, IAfterItemParse, IQuestInfo
	{
		public string Name { get; set; }

		public string Desc { get; set; }

		public QuestType Type { get; set; }

		public QuestImportance Importance { get; set; }

		[FieldConverter(typeof(Vector3Converter))]
		public Vector3 Position { get; set; }

		public int Exp { get; set; }

		/// <summary>
		/// 限時 (時辰), 0 為不限
		/// </summary>
		public int TimeLimit { get; set; }

		/// <summary>
		/// 子任務完成時是否更新主任務說明
		/// </summary>
		public bool IsUpdateDesc { get; set; }

		/// <summary>
		/// 需要的道具 (道具 Id, 數量)
		/// </summary>
		[FieldConverter(typeof(StringDictionaryConverter))]
		public Dictionary<string, int> NeedInventory { get; set; }

		/// <summary>
		/// 完成後給予的屬性
		/// </summary>
		[FieldConverter(typeof(CharacterPropertyDictionaryConverter))]
		public Dictionary<CharacterProperty, int> Property { get; set; }

		[FieldConverter(typeof(BaseFlowGraphConverter))]
		public BaseFlowGraph AcceptAction { get; set; }

		[FieldConverter(typeof(BaseFlowGraphConverter))]
		public BaseFlowGraph CompleteAction { get; set; }

		[LinkTo(nameof(SideQuests))]
		public string SideQuestId { get; set; }

		[FieldHidden]
		public List<QuestItem> SideQuests;

		[FieldHidden]
		public QuestItem Parent;

		[FieldHidden, JsonIgnore]
		public QuestState CurrentType { get; set; } = QuestState.None;

		[FieldHidden, JsonIgnore]
		public TimeToken Timer { get; set; }

		public List<QuestItem> GetSubQuests()
		{
			return SideQuests;
		}

		public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
		{
			if (SideQuests == null || Type != QuestType.Main)
				return;
			foreach (var side in SideQuests)
				side.Parent = this;
		}
	}
}
