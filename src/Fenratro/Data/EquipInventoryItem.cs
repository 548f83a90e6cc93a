using System.Collections.Generic;
using FileHelpers;
using Fenratro.Utility;

namespace Fenratro.Data
{
	/// <summary>
	/// 裝備
	/// </summary>
	public class EquipInventoryItem : InventoryItem
	{
		public string ModelName { get; set; }

		[FieldConverter(typeof(EnumIntArrayConverter<CharacterProperty>))]
		public EnumArray<CharacterProperty, int> Property { get; set; }

		[FieldConverter(typeof(EnumIntArrayConverter<HurtType>))]
		public EnumArray<HurtType, int> Hurt { get; set; }

		[FieldConverter(typeof(StringListConverter))]
		public List<string> EffectId { get; set; } = new List<string>();

		/// <summary>
		/// 拆解後的材料 (道具 Id, 數量)
		/// </summary>
		[FieldConverter(typeof(StringDictionaryConverter))]
		public Dictionary<string, int> BaseMaterials { get; set; }
	}
}
