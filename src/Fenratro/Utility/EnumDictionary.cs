using System.Collections.Generic;

namespace Fenratro.Utility
{
	/// <summary>以列舉為鍵的字典；未存的鍵讀出預設值</summary>
	public class EnumDictionary<TKey, TValue> : Dictionary<TKey, TValue> where TKey : struct
	{
		public EnumDictionary(bool fillAllKeys)
		{
			if (fillAllKeys)
			{
				foreach (var member in EnumCacheFor<TKey>.Members)
				{
					base[member.value] = default(TValue);
				}
			}
		}

		public new TValue this[TKey key]
		{
			get => TryGetValue(key, out var value) ? value : default(TValue);
			set => base[key] = value;
		}
	}
}
