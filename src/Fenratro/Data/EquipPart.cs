using System.Collections.Generic;

namespace Fenratro.Data
{
	/// <summary>
	/// 鍛造: 裝備的一個部位與可用的材料
	/// </summary>
	public class EquipPart
	{
		public EquipPartType PartType { get; set; }

		public int GridCount { get; set; }

		public List<InventoryType> Materials { get; set; } = new List<InventoryType>();
	}
}
