using System;
using System.Collections;
using System.Collections.Generic;

namespace Fenratro.Utility
{
	/// <summary>加入、移除或改值時發出事件的字典</summary>
	public class EventBasedDictionary<TKey, TValue> : IDictionary<TKey, TValue>
	{
		private readonly Dictionary<TKey, TValue> dict = new Dictionary<TKey, TValue>();

		public event Action<TKey, TValue> ItemAdded;

		public event Action<TKey> ItemRemove;

		/// <summary>key, last, current</summary>
		public event Action<TKey, TValue, TValue> ValueChanged;

		public TValue this[TKey key]
		{
			get => dict[key];
			set
			{
				if (dict.TryGetValue(key, out var last))
				{
					dict[key] = value;
					ValueChanged?.Invoke(key, last, value);
				}
				else
				{
					Add(key, value);
				}
			}
		}

		public ICollection<TKey> Keys => dict.Keys;

		public ICollection<TValue> Values => dict.Values;

		public int Count => dict.Count;

		public bool IsReadOnly => false;

		public virtual void Add(TKey key, TValue value)
		{
			dict.Add(key, value);
			ItemAdded?.Invoke(key, value);
		}

		public virtual bool Remove(TKey key)
		{
			if (!dict.Remove(key))
			{
				return false;
			}
			ItemRemove?.Invoke(key);
			return true;
		}

		public virtual void Clear()
		{
			var keys = new List<TKey>(dict.Keys);
			foreach (var key in keys)
			{
				Remove(key);
			}
		}

		public bool ContainsKey(TKey key) => dict.ContainsKey(key);

		public bool TryGetValue(TKey key, out TValue value) => dict.TryGetValue(key, out value);

		void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

		bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)dict).Contains(item);

		void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)dict).CopyTo(array, arrayIndex);

		bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)dict).Contains(item) && Remove(item.Key);

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => dict.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => dict.GetEnumerator();
	}
}
