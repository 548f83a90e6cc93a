/*
 * Shared base for main-flow states, binding GameState to MainStateMachine.
 */
namespace Fenratro.FSM.Main
{
	public class MainState : GameState<MainStateMachine>
	{

	}
}
