using System.Collections.Generic;

namespace Fenratro.Data
{
	/// <summary>
	/// 進行中的一則傳言 (存檔)
	/// </summary>
	public class HearsayEventDetail
	{
		public string EventId { get; set; }

		public List<string> NpcId { get; set; } = new List<string>();

		public List<string> LocationId { get; set; } = new List<string>();

		public List<string> inventoryId { get; set; } = new List<string>();

		public int HappendDay { get; set; }

		public float HappendTime { get; set; }

		public int FinishedDay { get; set; }

		public float FinishedTime { get; set; }
	}
}
