namespace Fenratro.Data.Graph
{
	public class BaseNode
	{
	}
}
