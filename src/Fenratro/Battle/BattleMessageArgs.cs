using System;

namespace Fenratro.Battle
{
	public class BattleMessageArgs : EventArgs
	{
		public string Message { get; set; }
	}
}
