namespace Fenratro.Data
{
	public static class GameDataHepler
	{
	}
}
