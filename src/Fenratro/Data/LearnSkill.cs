using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Fenratro.Data
{
	/// <summary>
	/// 學會的一本秘笈: 累積的經驗、點過的武功
	/// </summary>
	public class LearnSkill : ILearningSkillNode, IDefaultSkill, INotifyPropertyChanged
	{
		private int m_CurrentExp;
		private bool m_IsExpert;

		public string BookId { get; set; }

		public int CurrentExp
		{
			get => m_CurrentExp;
			set
			{
				if (m_CurrentExp == value)
					return;
				m_CurrentExp = value;
				OnPropertyChanged(nameof(CurrentExp));
			}
		}

		public int MaxExp { get; set; }

		/// <summary>
		/// 已精通 (所有武功都學會)
		/// </summary>
		public bool IsExpert
		{
			get => m_IsExpert;
			set
			{
				if (m_IsExpert == value)
					return;
				m_IsExpert = value;
				OnPropertyChanged(nameof(IsExpert));
			}
		}

		public List<string> ClickedNodes { get; set; } = new List<string>();

		[JsonIgnore]
		public string Name => Game.Data.Get<SkillTreeItem>(BookId)?.Name;

		public event PropertyChangedEventHandler PropertyChanged;

		public LearnSkill()
		{
		}

		public LearnSkill(DefaultSkillItem skill, int maxExp, bool isExpert)
		{
			BookId = skill.BookId;
			m_CurrentExp = skill.CurrentExp;
			MaxExp = maxExp;
			m_IsExpert = isExpert;
			if (skill.ClickedNodes != null)
				ClickedNodes.AddRange(skill.ClickedNodes);
		}

		private void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
