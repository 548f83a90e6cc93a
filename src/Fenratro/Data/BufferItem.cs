/*
 * Holds one buff record read from a data table and applies its battle stat changes to a
 * BattleUnit. After parsing, OnAfterItemParse loads the icon sprite and the buff's Lua script
 * text, and makes sure Property is not null. A Continued buff adds its changes once in
 * OnStartEvent and subtracts freshly computed amounts in OnEndEvent. Every other timing applies
 * its changes on each OnEvent call. OnEvent also lowers Duration. All paths go through
 * ApplyValueChange, which gets per-property deltas from UnitValueChange and adds them to the unit.
 */
using System;
using System.Collections.Generic;
using FileHelpers;
using Fenratro.Battle;
using Fenratro.Flow;
using Fenratro.Resource;
using Fenratro.Utility;
using MoonSharp.Interpreter;
using UnityEngine;

namespace Fenratro.Data
{
	[MoonSharpUserData]
	public class BufferItem : Item, IAfterItemParse, ILuaScript
	{
		/// <summary>
		/// FieldHidden keeps this delegate out of the parsed table columns; nothing in this class
		/// reads or sets it.
		/// </summary>
		[FieldHidden, Filter]
		public Delegate buffevent;

		private string m_Name;
		[FieldOrder(5), DisplayName("名稱")]
		public string Name
		{
			get => m_Name;
			set
			{
				// Every setter in these records returns early on an equal value, so
				// OnPropertyChanged fires only on a real change.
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

		private BufferOrder m_Order;
		[FieldOrder(12), DisplayName("優先度"), FieldConverter(typeof(EnumConverter<BufferOrder>))]
		public BufferOrder Order
		{
			get => m_Order;
			set
			{
				if (m_Order == value)
				{
					return;
				}
				m_Order = value;
				OnPropertyChanged(nameof(Order));
			}
		}

		private string m_IconName;
		[FieldOrder(15), DisplayName("圖片")]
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

		private BufferTimimg m_Timimg;
		[FieldOrder(20), DisplayName("狀態持續類別"), FieldConverter(typeof(EnumConverter<BufferTimimg>))]
		public BufferTimimg Timimg
		{
			get => m_Timimg;
			set
			{
				if (m_Timimg == value)
				{
					return;
				}
				m_Timimg = value;
				OnPropertyChanged(nameof(Timimg));
			}
		}

		private bool m_Visible;
		[FieldOrder(25), DisplayName("隱藏BUFF")]
		public bool Visible
		{
			get => m_Visible;
			set
			{
				if (m_Visible == value)
				{
					return;
				}
				m_Visible = value;
				OnPropertyChanged(nameof(Visible));
			}
		}

		private int m_Times;
		[FieldOrder(30), DisplayName("次數")]
		public int Times
		{
			get => m_Times;
			set
			{
				if (m_Times == value)
				{
					return;
				}
				m_Times = value;
				OnPropertyChanged(nameof(Times));
			}
		}

		private bool m_Stackable;
		[FieldOrder(35), DisplayName("可堆疊回合 沒有就覆蓋")]
		public bool Stackable
		{
			get => m_Stackable;
			set
			{
				if (m_Stackable == value)
				{
					return;
				}
				m_Stackable = value;
				OnPropertyChanged(nameof(Stackable));
			}
		}

		private int m_MaxTimes;
		[FieldOrder(40), DisplayName("堆疊最大最大次數")]
		public int MaxTimes
		{
			get => m_MaxTimes;
			set
			{
				if (m_MaxTimes == value)
				{
					return;
				}
				m_MaxTimes = value;
				OnPropertyChanged(nameof(MaxTimes));
			}
		}

		private ArithmeticType m_Arithmetic;
		[FieldOrder(45), DisplayName("計算方法"), FieldConverter(typeof(EnumConverter<ArithmeticType>))]
		public ArithmeticType Arithmetic
		{
			get => m_Arithmetic;
			set
			{
				if (m_Arithmetic == value)
				{
					return;
				}
				m_Arithmetic = value;
				OnPropertyChanged(nameof(Arithmetic));
			}
		}

		/// <summary>
		/// Starts as an empty array so a fresh item can be enumerated before parsing. The setter
		/// compares by reference, so changing entries in place raises no notification.
		/// </summary>
		private EnumArray<BattleProperty, int> m_Property = new EnumArray<BattleProperty, int>();
		[FieldOrder(50), DisplayName("戰鬥數值"), FieldConverter(typeof(EnumIntArrayConverter<BattleProperty>))]
		public EnumArray<BattleProperty, int> Property
		{
			get => m_Property;
			set
			{
				if (ReferenceEquals(m_Property, value))
				{
					return;
				}
				m_Property = value;
				OnPropertyChanged(nameof(Property));
			}
		}

		private string m_LuafileId;
		[FieldOrder(60), DisplayName("事件檔案")]
		public string LuafileId
		{
			get => m_LuafileId;
			set
			{
				if (string.Equals(m_LuafileId, value, StringComparison.Ordinal))
				{
					return;
				}
				m_LuafileId = value;
				OnPropertyChanged(nameof(LuafileId));
			}
		}


		/// <summary>
		/// Not a table column; OnEvent lowers it by one per call for any Timimg other than the
		/// enum's default value.
		/// </summary>
		private int m_Duration;
		[Filter, FieldHidden]
		public int Duration
		{
			get => m_Duration;
			set
			{
				if (m_Duration == value)
				{
					return;
				}
				m_Duration = value;
				OnPropertyChanged(nameof(Duration));
			}
		}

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

		private string m_LuaCode;
		[Filter, FieldHidden]
		public string LuaCode
		{
			get => m_LuaCode;
			set
			{
				if (string.Equals(m_LuaCode, value, StringComparison.Ordinal))
				{
					return;
				}
				m_LuaCode = value;
				OnPropertyChanged(nameof(LuaCode));
			}
		}

		private List<string> m_LuaArgs = new List<string>();
		[FieldHidden, FieldConverter(typeof(StringListConverter)), Filter]
		public List<string> LuaArgs
		{
			get => m_LuaArgs;
			private set
			{
				if (ReferenceEquals(m_LuaArgs, value))
				{
					return;
				}
				m_LuaArgs = value;
				OnPropertyChanged(nameof(LuaArgs));
			}
		}

		/// <summary>
		/// Picks the script file. An empty LuafileId falls back to the item's Id, "0" means no
		/// script, and any other value is used as the file name. For example, an empty LuafileId
		/// with Id "B01" loads BattleBuffScriptPath + "B01.txt".
		/// </summary>
		public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
		{
			if (!IconName.IsNullOrEmpty())
			{
				Icon = res.Load<Sprite>(string.Format(GameConfig.BufferIconPath, IconName));
			}

			string file = string.Empty;
			if (LuafileId.IsNullOrEmpty())
			{
				file = Id;
			}
			else if (!LuafileId.Equals("0"))
			{
				file = LuafileId;
			}

			if (!file.IsNullOrEmpty())
			{
				LuaCode = res.LoadString(GameConfig.BattleBuffScriptPath + file + ".txt");
			}
			// A converter may leave Property null; resetting it keeps the foreach in
			// UnitValueChange from failing on a null array.
			if (Property == null)
			{
				Property = new EnumArray<BattleProperty, int>();
			}
		}

		/// <summary>
		/// Only Continued buffs change values here; other timings act through OnEvent instead.
		/// </summary>
		public void OnStartEvent(BattleUnit unit)
		{
			if (Timimg != BufferTimimg.Continued)
			{
				return;
			}
			ApplyValueChange(unit);
		}

		//結束時減去
		public void OnEndEvent(BattleUnit unit)
		{
			if (Timimg != BufferTimimg.Continued)
			{
				return;
			}
			// reverse negates each delta. The amounts are recomputed from the unit's values at
			// this call, not stored from OnStartEvent.
			ApplyValueChange(unit, true);
		}

		//回合重複加減
		public Dictionary<BattleProperty, int> OnEvent(BattleUnit unit)
		{
			// For a Continued buff this stays empty, because its changes happen only at start and
			// end.
			Dictionary<BattleProperty, int> dic = new Dictionary<BattleProperty, int>();
			//其他種類所有數值有變化
			if (Timimg != BufferTimimg.Continued)
			{
				dic = ApplyValueChange(unit);
			}

			// Duration counts down for every timing except the enum's default member, Continued
			// included.
			if (Timimg != default(BufferTimimg))
			{
				Duration -= 1;
			}
			return dic;
		}

		//算出數值變化並加到單位上
		private Dictionary<BattleProperty, int> ApplyValueChange(BattleUnit unit, bool reverse = false)
		{
			// The deltas are computed in full before any is applied, so adding one property does
			// not change the base used for another in the same call.
			UnitValueChange(unit, out var dic, reverse);
			foreach (var item in dic)
			{
				unit[item.Key] += item.Value;
			}
			return dic;
		}

		/// <summary>
		/// Properties with value 0 are skipped, so the dictionary holds only properties that
		/// actually change, each with a signed delta.
		/// </summary>
		private void UnitValueChange(BattleUnit unit, out Dictionary<BattleProperty, int> dic, bool reverse = false)
		{
			dic = new Dictionary<BattleProperty, int>();
			foreach (var item in Property)
			{
				if (item.Value != 0)
				{
					int value = item.Value;

					// In Percent mode the delta is curValue percent of the base, rounded with
					// Mathf.RoundToInt. For example, 12 with MaxHP 350 gives 42. Any other
					// Arithmetic uses curValue as a flat amount.
					Func<int, int, int> Arithmetics = delegate(int curValue, int maxVaue)
					{
						return Arithmetic == ArithmeticType.Percent
							? Mathf.RoundToInt(maxVaue * curValue * 0.01f)
							: curValue;
					};

					if (item.Key == BattleProperty.HP)
					{
						value = Arithmetics(item.Value, unit.MaxHP);
					}
					else if (item.Key == BattleProperty.MP)
					{
						value = Arithmetics(item.Value, unit.MaxMP);
					}
					else if (item.Key == BattleProperty.AP)
					{
						value = Arithmetics(item.Value, unit.MaxAP);
					}
					else
					{
						// Properties other than HP, MP and AP have no maximum, so the unit's
						// current value is the percentage base.
						value = Arithmetics(item.Value, unit[item.Key]);
					}

					int result = reverse ? -value : value;
					dic.Add(item.Key, result);
				}
			}
		}
	}
}
