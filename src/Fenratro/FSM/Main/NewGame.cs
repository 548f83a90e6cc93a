/*
 * Sends FINISHED as soon as it is enabled, so the machine passes straight through.
 */
using Fenratro.UI;

namespace Fenratro.FSM.Main
{
	public class NewGame : MainState
	{
		protected override void OnEnable()
		{
			SendEvent("FINISHED");
		}

		protected override void OnDisable()
		{

		}

		void OnDestroy()
		{

		}
	}
}
