/*
 * Describes one teammate dialogue trigger as a tab-delimited record. It holds the character, when
 * and how the trigger fires, an affinity area, a link to NPC talk entries, and a flow graph parsed
 * as the trigger condition.
 */
using System;
using System.Collections.Generic;
using FileHelpers;
using Fenratro.Data.Converter;
using Fenratro.Flow;

namespace Fenratro.Data
{
	[DelimitedRecord("\t")]
	public class TeammateInteractItem : Item
	{
		private string m_CharacterID;
		[FieldOrder(5), DisplayName("CharacterID")]
		public string CharacterID
		{
			get => m_CharacterID;
			set
			{
				if (string.Equals(m_CharacterID, value, StringComparison.Ordinal))
				{
					return;
				}
				m_CharacterID = value;
				OnPropertyChanged(nameof(CharacterID));
			}
		}


		private InteractTriggerTime m_TriggerTime;
		[FieldOrder(10), DisplayName("出現對話時機"), FieldConverter(typeof(EnumConverter<InteractTriggerTime>))]
		public InteractTriggerTime TriggerTime
		{
			get => m_TriggerTime;
			set
			{
				if (m_TriggerTime == value)
				{
					return;
				}
				m_TriggerTime = value;
				OnPropertyChanged(nameof(TriggerTime));
			}
		}

		/// <summary>
		/// Column order follows FieldOrder rather than declaration order, so TriggerType (12) is
		/// read before Area (15).
		/// </summary>
		[FieldOrder(15), DisplayName("友好度變化區域 (出現對話時機為友好度時才有用)"), FieldConverter(typeof(EnumConverter<Area>))]
		public Area Area;

		private InteractTriggerType m_TriggerType;
		[FieldOrder(12), DisplayName("變化狀態 (數值變化時用)"), FieldConverter(typeof(EnumConverter<InteractTriggerType>))]
		public InteractTriggerType TriggerType
		{
			get => m_TriggerType;
			set
			{
				if (m_TriggerType == value)
				{
					return;
				}
				m_TriggerType = value;
				OnPropertyChanged(nameof(TriggerType));
			}
		}

		[FieldOrder(20), DisplayName("對話編號")]
		[LinkTo(nameof(NpcTalkItem))]
		public string NpcTalkItemId;

		[FieldHidden]
		public List<NpcTalkItem> NpcTalkItem;

		/// <summary>
		/// BaseFlowGraphConverter turns this column's text into a BaseFlowGraph during parsing.
		/// </summary>
		[FieldOrder(100), DisplayName("發生條件"), FieldConverter(typeof(BaseFlowGraphConverter))]
		public BaseFlowGraph TriggerCondition;


	}
}
