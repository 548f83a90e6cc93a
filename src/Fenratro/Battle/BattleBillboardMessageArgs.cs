using System;

namespace Fenratro.Battle
{
	public class BattleBillboardMessageArgs : EventArgs
	{
		public BattleUnit Unit { get; set; }

		public MessageType BillboardType { get; set; }

		public string Message { get; set; }
	}
}
