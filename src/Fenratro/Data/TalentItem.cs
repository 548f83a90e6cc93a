/*
 * Holds a talent record. After parsing, each learning condition of Talent type is linked to the
 * TalentItem whose ID is in its Value2, and then the icon sprite is loaded from IconName. Values
 * and PropertyValues are parsed from enum-keyed dictionaries. BufferId is the column that LinkTo
 * pairs with the hidden Buffer list.
 */
using System;
using System.Collections.Generic;
using FileHelpers;
using Fenratro.Flow;
using Fenratro.Resource;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Data
{
	public class TalentItem : Item, IAfterItemParse
	{
		private string m_Name;
		[FieldOrder(5), DisplayName("名稱")]
		public string Name
		{
			get => m_Name;
			set
			{
				if (string.Equals(m_Name, value, StringComparison.Ordinal))
				{
					return;
				}
				m_Name = value;
				OnPropertyChanged(nameof(Name));
			}
		}

		private string m_Desc;
		[DisplayName("描述"), FieldOrder(10)]
		public string Desc
		{
			get => m_Desc;
			set
			{
				if (string.Equals(m_Desc, value, StringComparison.Ordinal))
				{
					return;
				}
				m_Desc = value;
				OnPropertyChanged(nameof(Desc));
			}
		}

		private string m_IconName;
		[FieldOrder(15), DisplayName("圖片名稱")]
		public string IconName
		{
			get => m_IconName;
			set
			{
				if (string.Equals(m_IconName, value, StringComparison.Ordinal))
				{
					return;
				}
				m_IconName = value;
				OnPropertyChanged(nameof(IconName));
			}
		}

		/// <summary>
		/// The setter compares by reference, so editing the dictionary's entries raises no change
		/// notification.
		/// </summary>
		[DisplayName("感悟特效"), FieldOrder(20), FieldConverter(typeof(EnumIntDictionaryConverter<TalentProperty>))]
		public Dictionary<TalentProperty, int> Values
		{
			get => m_Values;
			set
			{
				if (ReferenceEquals(m_Values, value))
				{
					return;
				}
				m_Values = value;
				OnPropertyChanged(nameof(Values));
			}
		}

		private Dictionary<TalentProperty, int> m_Values = new Dictionary<TalentProperty, int>();

		/// <summary>
		/// Parsed from JSON into a list; a plain field that may stay null when the column is empty.
		/// </summary>
		[DisplayName("學習條件"), Comment("人物數值(武功 數值)擁有的天賦點(天賦,0,天賦點ID)")]
		[FieldOrder(25), FieldConverter(typeof(JsonConverter<List<Condition>>))]
		public List<Condition> LearningCondition;

		[FieldOrder(30), DisplayName("人物屬性"), FieldConverter(typeof(EnumIntDictionaryConverter<CharacterProperty>))]
		public Dictionary<CharacterProperty, int> PropertyValues
		{
			get => m_PropertyValues;
			set
			{
				if (ReferenceEquals(m_PropertyValues, value))
				{
					return;
				}
				m_PropertyValues = value;
				OnPropertyChanged(nameof(PropertyValues));
			}
		}

		private Dictionary<CharacterProperty, int> m_PropertyValues = new Dictionary<CharacterProperty, int>();

		[FieldOrder(80), DisplayName("Buff Id"), LinkTo(nameof(Buffer))]
		public string BufferId;
		/// <summary>
		/// FieldHidden list paired by LinkTo with BufferId; this class never fills it.
		/// </summary>
		[FieldHidden, Filter]
		public List<BufferItem> Buffer;

		[FieldOrder(100), DisplayName("學了這點會開啟哪一點")]
		public string OpenNextId;

		private Sprite m_Icon;
		[FieldHidden, Filter]
		public Sprite Icon
		{
			get => m_Icon;
			private set
			{
				if (ReferenceEquals(m_Icon, value))
				{
					return;
				}
				m_Icon = value;
				OnPropertyChanged(nameof(Icon));
			}
		}

		/// <summary>
		/// Conditions are linked before the icon check, so an item with no IconName still gets its
		/// talent conditions resolved.
		/// </summary>
		public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
		{
			if (LearningCondition != null && LearningCondition.Count > 0)
			{
				foreach (var item in LearningCondition)
				{
					if (item.Type == ConditionType.Talent)
					{
						TalentItem talent = data.Get<TalentItem>(item.Value2);
						item.SetItem(talent);
					}
				}
			}

			if (IconName.IsNullOrEmpty())
			{
				return;
			}
			Icon = res.Load<Sprite>(string.Format(GameConfig.TalentIconPath, IconName));
		}
	}
}
