using System;
using System.Collections;
using System.Collections.Generic;

namespace Fenratro.Utility
{
	/// <summary>加入或移除元素時發出事件的清單</summary>
	public class EventBasedList<T> : IList<T>
	{
		public class ItemChangeEventArgs : EventArgs
		{
			public IEnumerable<T> Items { get; }

			public ItemChangeEventArgs(IEnumerable<T> items)
			{
				Items = items;
			}
		}

		private readonly List<T> list = new List<T>();

		public event EventHandler<ItemChangeEventArgs> ItemAdded;

		public event EventHandler<ItemChangeEventArgs> ItemRemoved;

		public int Count => list.Count;

		public bool IsReadOnly => false;

		public T this[int index]
		{
			get => list[index];
			set
			{
				var last = list[index];
				list[index] = value;
				OnItemRemoved(last);
				OnItemAdded(value);
			}
		}

		public virtual void Add(T item)
		{
			list.Add(item);
			OnItemAdded(item);
		}

		public void AddRange(IEnumerable<T> items)
		{
			var added = new List<T>(items);
			list.AddRange(added);
			if (added.Count > 0)
			{
				ItemAdded?.Invoke(this, new ItemChangeEventArgs(added));
			}
		}

		public virtual void Insert(int index, T item)
		{
			list.Insert(index, item);
			OnItemAdded(item);
		}

		public virtual bool Remove(T item)
		{
			if (!list.Remove(item))
			{
				return false;
			}
			OnItemRemoved(item);
			return true;
		}

		public virtual void RemoveAt(int index)
		{
			var item = list[index];
			list.RemoveAt(index);
			OnItemRemoved(item);
		}

		public virtual void Clear()
		{
			var items = list.ToArray();
			list.Clear();
			if (items.Length > 0)
			{
				ItemRemoved?.Invoke(this, new ItemChangeEventArgs(items));
			}
		}

		public bool Contains(T item) => list.Contains(item);

		public int IndexOf(T item) => list.IndexOf(item);

		public int BinarySearch(T item, IComparer<T> comparer) => list.BinarySearch(item, comparer);

		public T Find(Predicate<T> match) => list.Find(match);

		public void CopyTo(T[] array, int arrayIndex) => list.CopyTo(array, arrayIndex);

		public IEnumerator<T> GetEnumerator() => list.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();

		protected void OnItemAdded(T item)
		{
			ItemAdded?.Invoke(this, new ItemChangeEventArgs(new[] { item }));
		}

		protected void OnItemRemoved(T item)
		{
			ItemRemoved?.Invoke(this, new ItemChangeEventArgs(new[] { item }));
		}
	}
}
