using System.Collections.Generic;
using FileHelpers;
using Fenratro.Flow;

namespace Fenratro.Data
{
	/// <summary>
	/// 一般道具 (藥品、食物、材料)
	/// </summary>
	public class NormalInventoryItem : InventoryItem
	{
		public InventoryUseTime UseTIme { get; set; }

		public int Hardness { get; set; }

		public string BuffAddition { get; set; }

		[FieldConverter(typeof(CharacterPropertyDictionaryConverter))]
		public Dictionary<CharacterProperty, int> Property { get; set; }

		[FieldConverter(typeof(BaseFlowGraphConverter))]
		public BaseFlowGraph Action { get; set; }

		[LinkTo(nameof(normalBuffer))]
		public string NormalBufferId { get; set; }

		[FieldHidden]
		public NormalBufferItem normalBuffer;
	}
}
