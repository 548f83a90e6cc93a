using System;
using System.Collections.Generic;

namespace Fenratro.Utility
{
	/// <summary>列舉成員的快取，依數值排序</summary>
	public static class EnumCacheFor<T> where T : struct
	{
		public struct Member
		{
			public string name;
			public T value;
		}

		public static readonly IReadOnlyList<Member> Members;

		public static readonly T MinValue;

		static EnumCacheFor()
		{
			var names = Enum.GetNames(typeof(T));
			var members = new Member[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				members[i] = new Member { name = names[i], value = (T)Enum.Parse(typeof(T), names[i]) };
			}
			Members = members;
			if (members.Length > 0)
			{
				MinValue = members[0].value;
			}
		}
	}
}
