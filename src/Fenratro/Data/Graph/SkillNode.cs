namespace Fenratro.Data.Graph
{
	public class SkillNode
	{
	}
}
