namespace Fenratro.Data.Graph
{
	/// <summary>
	/// 技能樹的節點
	/// </summary>
	public class SkillNode : BaseNode
	{
		public SkillNodeItem Item { get; set; }
	}
}
