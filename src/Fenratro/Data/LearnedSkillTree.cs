using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenratro.Data
{
	/// <summary>
	/// 角色學會的秘笈與武功, 及各武功的等級
	/// </summary>
	public class LearnedSkillTree
	{
		/// <summary>
		/// 秘笈 Id -&gt; 學習狀態
		/// </summary>
		public LearnedSkillDictionary LearnedSkill { get; set; } = new LearnedSkillDictionary();

		/// <summary>
		/// 武功 Id -&gt; 等級
		/// </summary>
		public Dictionary<string, int> SkillLevel { get; set; } = new Dictionary<string, int>();

		/// <summary>
		/// 正在修練的秘笈
		/// </summary>
		public string CurrentSkillTreeId { get; set; }

		/// <summary>
		/// 學會武功 (武功 Id)
		/// </summary>
		public event Action<string> SkillLearned;

		public LearnSkill this[string bookId] => LearnedSkill.TryGetValue(bookId, out var skill) ? skill : null;

		/// <summary>
		/// 學會這本秘笈或這個武功
		/// </summary>
		public bool HasSkill(string id)
		{
			return LearnedSkill.ContainsKey(id) || LearnedSkill.Values.Any(s => s.ClickedNodes.Contains(id));
		}

		/// <summary>
		/// 武功等級, 沒有記錄時為 -1
		/// </summary>
		public int GetSkillLevel(string skillId)
		{
			return SkillLevel.TryGetValue(skillId, out int level) ? level : -1;
		}

		public int GetExpertSkillCount()
		{
			return LearnedSkill.Values.Count(s => s.IsExpert);
		}

		public void LearnSkill(string bookId, string skillId)
		{
			if (!LearnedSkill.TryGetValue(bookId, out var book))
			{
				book = new LearnSkill {BookId = bookId};
				LearnedSkill.Add(bookId, book);
			}
			if (book.ClickedNodes.Contains(skillId))
				return;
			book.ClickedNodes.Add(skillId);
			SkillLearned?.Invoke(skillId);
		}

		/// <summary>
		/// 武功升一級 (第一次學時為預設等級), 不超過上限
		/// </summary>
		public void LearnSkillLevel(SkillNodeItem node, Character character)
		{
			int level = GetSkillLevel(node.Id);
			level = level == -1 ? node.GetSkillLevel(character) : level + 1;
			SkillLevel[node.Id] = Math.Min(level, node.GetSkillLevelMax(character));
		}

		/// <summary>
		/// 這本秘笈中現在的經驗足以學會的武功數
		/// </summary>
		public int CheckActiveNode(string bookId)
		{
			return CountLearnable(bookId, -1);
		}

		/// <summary>
		/// 所有秘笈中 (有 exp 經驗時, -1 為現有經驗) 足以學會的武功數
		/// </summary>
		public int CurrentActiveCount(int exp = -1)
		{
			return LearnedSkill.Keys.Sum(bookId => CountLearnable(bookId, exp));
		}

		private int CountLearnable(string bookId, int exp)
		{
			var book = this[bookId];
			var item = Game.Data.Get<SkillTreeItem>(bookId);
			if (book == null || item == null)
				return 0;
			return item.GetNodes().Count(n => n != null && !book.ClickedNodes.Contains(n.Id) && n.NeedExp <= (exp < 0 ? book.CurrentExp : exp));
		}
	}
}
