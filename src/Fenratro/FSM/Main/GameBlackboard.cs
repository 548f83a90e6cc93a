namespace Fenratro.FSM.Main
{
	/// <summary>
	/// 主選單送出的事件
	/// </summary>
	public static class GameBlackboard
	{
		public const string NewGame = "NewGame";
		public const string LoadGame = "LoadGame";
	}
}
