using System.Collections.Generic;

namespace Fenratro.Battle
{
	/// <summary>
	/// 戰鬥語音
	/// </summary>
	public class BattleVoice
	{
		public List<string> Portrait;

		public List<string> SkillLong;

		public List<string> SkillShort;

		public List<string> Dead;
	}
}
