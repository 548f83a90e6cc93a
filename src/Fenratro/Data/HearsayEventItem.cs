using System.Collections.Generic;
using FileHelpers;
using Fenratro.Flow;

namespace Fenratro.Data
{
	/// <summary>
	/// 傳言事件
	/// </summary>
	public class HearsayEventItem : Item
	{
		public HearsayTriggerType TriggerType { get; set; }

		/// <summary>
		/// 觸發機率 (1~100)
		/// </summary>
		public int TriggerRate { get; set; }

		public bool Repeat { get; set; }

		/// <summary>
		/// 可否與其他傳言同時觸發
		/// </summary>
		public bool WithOther { get; set; }

		/// <summary>
		/// 持續天數
		/// </summary>
		public float EventDuring { get; set; }

		public int NpcGroup { get; set; }

		public int NpcCountNeeded { get; set; }

		[FieldConverter(typeof(StringListConverter))]
		public List<string> NpcBlockList { get; set; }

		public int LocationGroup { get; set; }

		public int LocationCountNeeded { get; set; }

		public int InventoryGroup { get; set; }

		public int InventoryCountNeeded { get; set; }

		[FieldConverter(typeof(BaseFlowGraphConverter))]
		public BaseFlowGraph EventCondition { get; set; }

		[FieldConverter(typeof(BaseFlowGraphConverter))]
		public BaseFlowGraph EventActions { get; set; }

		/// <summary>
		/// 傳言結束時執行
		/// </summary>
		[FieldConverter(typeof(BaseFlowGraphConverter))]
		public BaseFlowGraph FinishedAction { get; set; }

		[LinkTo(nameof(TalkItem))]
		public string TalkId { get; set; }

		[FieldHidden]
		public NpcTalkItem TalkItem;
	}
}
