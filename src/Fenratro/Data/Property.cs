using System;
using Newtonsoft.Json;

namespace Fenratro.Data
{
	/// <summary>
	/// 角色的一項數值: 基礎值 + 額外加成
	/// </summary>
	public class Property
	{
		private int m_Base;
		private int m_Extra;

		public int Base
		{
			get => m_Base;
			set
			{
				if (m_Base == value)
					return;
				int last = Value;
				m_Base = value;
				OnPropertyChanged(last);
			}
		}

		public int Extra
		{
			get => m_Extra;
			set
			{
				if (m_Extra == value)
					return;
				int last = Value;
				m_Extra = value;
				OnPropertyChanged(last);
			}
		}

		[JsonIgnore]
		public int Value => m_Base + m_Extra;

		/// <summary>
		/// 最近一次變動的差值
		/// </summary>
		[JsonIgnore]
		public int Diff { get; private set; }

		/// <summary>
		/// (變動前的值, 此數值)
		/// </summary>
		public event Action<int, Property> PropertyChanged;

		private void OnPropertyChanged(int last)
		{
			Diff = Value - last;
			PropertyChanged?.Invoke(last, this);
		}
	}
}
