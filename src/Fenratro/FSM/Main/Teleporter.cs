namespace Fenratro.FSM.Main
{
	/// <summary>
	/// 傳送中, 玩家移到傳送點後送TELEPORTER_END
	/// </summary>
	public class Teleporter : MainState
	{
		protected override void OnEnable()
		{
			var args = fsm.eventArgs as TelporterEventArgs;
			Game.Map.TransitionsPlayer(args.Position, false, OnTransitionsCompleted);
		}

		private void OnTransitionsCompleted()
		{
			if (GameConfig.PreLoadScene)
			{
				Game.WorldPreLoader.UnRegisteredCompleted(OnTransitionsCompleted);
			}
			SendEvent(MainStateMachine.TELEPORTER_END);
		}
	}
}
