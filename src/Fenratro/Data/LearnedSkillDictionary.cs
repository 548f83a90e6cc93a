using System;
using System.Collections.Generic;

namespace Fenratro.Data
{
	/// <summary>
	/// 秘笈 Id -&gt; 學習狀態; 加入或移除秘笈時發出事件
	/// </summary>
	public class LearnedSkillDictionary : Dictionary<string, LearnSkill>
	{
		public event Action<string, LearnSkill> ItemAdded;

		public event Action<string> ItemRemove;

		public new void Add(string bookId, LearnSkill skill)
		{
			base.Add(bookId, skill);
			ItemAdded?.Invoke(bookId, skill);
		}
	}
}
