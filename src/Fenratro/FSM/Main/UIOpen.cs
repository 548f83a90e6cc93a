namespace Fenratro.FSM.Main
{
	/// <summary>
	/// 畫面開啟中, 關閉時送FINISHED回到遊戲
	/// </summary>
	public class UIOpen : MainState
	{
	}
}
