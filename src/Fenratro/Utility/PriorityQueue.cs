using System.Collections.Generic;

namespace Fenratro.Utility
{
	/// <summary>優先值小者先出，同優先值先進先出</summary>
	public class PriorityQueue<T>
	{
		private readonly SortedDictionary<int, Queue<T>> queues = new SortedDictionary<int, Queue<T>>();

		public int Count { get; private set; }

		public void Enqueue(T item, int priority)
		{
			if (!queues.TryGetValue(priority, out var queue))
			{
				queue = new Queue<T>();
				queues.Add(priority, queue);
			}
			queue.Enqueue(item);
			Count++;
		}

		public T Dequeue()
		{
			foreach (var pair in queues)
			{
				var item = pair.Value.Dequeue();
				if (pair.Value.Count == 0)
				{
					queues.Remove(pair.Key);
				}
				Count--;
				return item;
			}
			throw new System.InvalidOperationException("Queue empty.");
		}
	}
}
