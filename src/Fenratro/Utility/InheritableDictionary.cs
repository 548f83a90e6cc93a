using System.Collections.Generic;

namespace Fenratro.Utility
{
	public class InheritableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
	{
		public InheritableDictionary(IEqualityComparer<TKey> comparer) : base(comparer)
		{
		}
	}
}
