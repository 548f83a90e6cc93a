namespace Fenratro.UI.Skill
{
	/// <summary>
	/// 技能樹節點之間的連線
	/// </summary>
	public class WgSkillEdge : WgTreeEdge
	{
	}
}
