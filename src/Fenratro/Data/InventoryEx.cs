using System;
using System.Collections.Generic;
using System.ComponentModel;
using Fenratro.Data.Converter;
using Fenratro.Utility;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Data
{
	/// <summary>
	/// 背包中的一格: 道具 Id、數量, 以及裝備個體的耐久、傷害、淬煉、重鑄資料
	/// </summary>
	public class InventoryEx : INotifyPropertyChanged
	{
		private int m_Count = 1;
		private int m_Durability = -1;
		private InventoryItem m_Item;
		private string m_ItemId;
		private InventoryLevel? m_Level;
		private int? m_MaxDurability;
		private int? m_Weight;

		/// <summary>
		/// 個體編號 (裝備)
		/// </summary>
		public string Id { get; set; }

		public string ItemId
		{
			get => m_ItemId;
			set
			{
				m_ItemId = value;
				m_Item = null;
			}
		}

		public int Count
		{
			get => m_Count;
			set
			{
				if (m_Count == value)
					return;
				m_Count = value;
				OnPropertyChanged(nameof(Count));
			}
		}

		public bool IsNew { get; set; } = true;

		/// <summary>
		/// 偷來的
		/// </summary>
		public bool Stolen { get; set; }

		/// <summary>
		/// 耐久 (未設定時為道具的最大耐久)
		/// </summary>
		public int Durability
		{
			get => m_Durability < 0 ? MaxDurability : m_Durability;
			set
			{
				if (m_Durability == value)
					return;
				m_Durability = value;
				OnPropertyChanged(nameof(Durability));
			}
		}

		/// <summary>
		/// 最大耐久 (重鑄的個體可與道具不同)
		/// </summary>
		public int MaxDurability
		{
			get => m_MaxDurability ?? Item?.Durability ?? 0;
			set => m_MaxDurability = value;
		}

		/// <summary>
		/// 品級 (鍛造的個體可與道具不同)
		/// </summary>
		public InventoryLevel Level
		{
			get => m_Level ?? Item?.Level ?? InventoryLevel.White;
			set => m_Level = value;
		}

		public string QualityTitle { get; set; } = string.Empty;

		[JsonConverter(typeof(EnumArrayJsonConverter<EnumArray<HurtType, int>, HurtType, int>))]
		public EnumArray<HurtType, int> Hurt { get; set; }

		public List<string> EffectId { get; set; }

		/// <summary>
		/// 淬煉加上的效果
		/// </summary>
		public List<string> QuenchEffect { get; set; } = new List<string>();

		public int QuenchHoleCount { get; set; }

		/// <summary>
		/// 鍛造用掉的材料 (道具 Id, 數量)
		/// </summary>
		public Dictionary<string, int> ForgeMaterials { get; set; } = new Dictionary<string, int>();

		/// <summary>
		/// 重鑄類型, -1 為未重鑄
		/// </summary>
		public int ReforgeType { get; set; } = -1;

		[JsonIgnore]
		public InventoryItem Item
		{
			get
			{
				if (m_Item == null && !string.IsNullOrEmpty(m_ItemId))
				{
					m_Item = Game.Data.Get<InventoryItem>(m_ItemId);
					if (m_Item is EquipInventoryItem equip)
					{
						if (Hurt == null && equip.Hurt != null)
							Hurt = CopyHurt(equip.Hurt);
						if (EffectId == null && equip.EffectId != null)
							EffectId = new List<string>(equip.EffectId);
					}
				}
				return m_Item;
			}
		}

		/// <summary>
		/// 單件重量 (重鑄的個體可與道具不同)
		/// </summary>
		public int Weight
		{
			get => m_Weight ?? Item?.Weight ?? 0;
			set => m_Weight = value;
		}

		[JsonIgnore]
		public Color LevelColor
		{
			get
			{
				switch (Level)
				{
					case InventoryLevel.Green:
						return new Color(0.07f, 1f, 0.44f, 1f);
					case InventoryLevel.Blue:
						return new Color(0.16f, 0.65f, 1f, 1f);
					case InventoryLevel.Purple:
						return new Color(0.76f, 0.18f, 1f, 1f);
					case InventoryLevel.Special:
						return new Color(1f, 0.91f, 0.16f, 1f);
					default:
						return Color.white;
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public (int Min, int Max) GetHurt(HurtType type)
		{
			if (Item == null || Hurt == null || !Hurt.ContainsKey(type))
				return (0, 0);
			return (Hurt[type], Hurt[type]);
		}

		/// <summary>
		/// 補貨間隔: 道具沒有自己的間隔, 用角色的
		/// </summary>
		public int GetReplenish(int interval)
		{
			return interval;
		}

		/// <summary>
		/// 同一種道具且 (若為裝備) 同一個體
		/// </summary>
		public bool IsTheSame(InventoryEx other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;
			return ItemId == other.ItemId && Id == other.Id;
		}

		public InventoryEx Clone(bool newId = false)
		{
			var clone = (InventoryEx)MemberwiseClone();
			clone.PropertyChanged = null;
			if (Hurt != null)
				clone.Hurt = CopyHurt(Hurt);
			if (EffectId != null)
				clone.EffectId = new List<string>(EffectId);
			clone.QuenchEffect = new List<string>(QuenchEffect);
			clone.ForgeMaterials = new Dictionary<string, int>(ForgeMaterials);
			if (newId)
				clone.Id = null;
			return clone;
		}

		private static EnumArray<HurtType, int> CopyHurt(EnumArray<HurtType, int> hurt)
		{
			var copy = new EnumArray<HurtType, int>();
			foreach (var pair in hurt)
				copy[pair.Key] = pair.Value;
			return copy;
		}

		private void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
