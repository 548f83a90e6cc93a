using FileHelpers;

namespace Fenratro.Data
{
	/// <summary>
	/// 傳言可用的道具 (分組)
	/// </summary>
	public class HearsayInventoryItem : Item
	{
		public int GroupNumber { get; set; }

		public bool Repeat { get; set; }

		[LinkTo(nameof(InventoryItem))]
		public string InventoryItemId { get; set; }

		[FieldHidden]
		public InventoryItem InventoryItem;
	}
}
