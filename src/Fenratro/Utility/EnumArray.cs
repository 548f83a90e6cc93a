using System;
using System.Collections;
using System.Collections.Generic;

namespace Fenratro.Utility
{
	/// <summary>以列舉為索引的固定長度陣列，索引順序同 EnumCacheFor.Members</summary>
	public class EnumArray<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>> where TKey : struct
	{
		private static readonly Dictionary<TKey, int> enumToIndexMapping = new Dictionary<TKey, int>();

		protected static readonly int[] indexToEnumMapping;

		private readonly TValue[] values;

		static EnumArray()
		{
			var members = EnumCacheFor<TKey>.Members;
			indexToEnumMapping = new int[members.Count];
			for (int i = 0; i < members.Count; i++)
			{
				indexToEnumMapping[i] = Convert.ToInt32(members[i].value);
				enumToIndexMapping.TryAdd(members[i].value, i);
			}
		}

		public EnumArray()
		{
			values = new TValue[indexToEnumMapping.Length];
		}

		public int Count => values.Length;

		public virtual TValue this[int index]
		{
			get => values[index];
			set => values[index] = value;
		}

		public virtual TValue this[TKey key]
		{
			get => values[enumToIndexMapping[key]];
			set => values[enumToIndexMapping[key]] = value;
		}

		public void Add(TKey key, TValue value)
		{
			this[key] = value;
		}

		public bool ContainsKey(TKey key)
		{
			return enumToIndexMapping.ContainsKey(key);
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			var members = EnumCacheFor<TKey>.Members;
			for (int i = 0; i < values.Length; i++)
			{
				yield return new KeyValuePair<TKey, TValue>(members[i].value, values[i]);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
