namespace Fenratro.Data.Graph
{
	public class TalentNode
	{
	}
}
