namespace Fenratro.Data.Graph
{
	/// <summary>
	/// 天賦樹的節點
	/// </summary>
	public class TalentNode : BaseNode
	{
		public TalentItem Item { get; set; }

		/// <summary>
		/// 起始節點
		/// </summary>
		public bool IsStart { get; set; }

		public int NeedPoints { get; set; }

		public SkillConditionType eConditonType { get; set; }
	}
}
