namespace Fenratro.FSM.Main
{
	/// <summary>
	/// 演出(Movie)進行中
	/// </summary>
	public class Performance : MainState
	{
	}
}
