using System;

namespace Fenratro.Utility
{
	/// <summary>值改變時先發出 ValueChanged（此時索引子仍是舊值）再存入</summary>
	public class EventBasedEnumArray<TKey, TValue> : EnumArray<TKey, TValue> where TKey : struct
	{
		public event Action<TKey, TValue> ValueChanged;

		public override TValue this[int index]
		{
			get => base[index];
			set => this[EnumCacheFor<TKey>.Members[index].value] = value;
		}

		public override TValue this[TKey key]
		{
			get => base[key];
			set
			{
				OnValueChanged(key, value);
				base[key] = value;
			}
		}

		protected void OnValueChanged(TKey key, TValue value)
		{
			ValueChanged?.Invoke(key, value);
		}
	}
}
