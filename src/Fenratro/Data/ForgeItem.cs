using System.Collections.Generic;
using FileHelpers;

namespace Fenratro.Data
{
	/// <summary>
	/// 鍛造配方
	/// </summary>
	public class ForgeItem : Item
	{
		public string Name { get; set; }

		public BluePrintType Type { get; set; }

		/// <summary>
		/// 鍛造出的裝備
		/// </summary>
		public string BaseEquipId { get; set; }

		public bool AlreadyLearned { get; set; }

		[FieldConverter(typeof(JsonConverter<HurtType[]>))]
		public HurtType[] HurtType { get; set; } = new HurtType[0];

		public bool HasRoof { get; set; }

		public int RoofValue { get; set; }

		[FieldConverter(typeof(JsonConverter<List<EquipPart>>))]
		public List<EquipPart> EquipParts { get; set; } = new List<EquipPart>();

		[FieldConverter(typeof(JsonConverter<List<HurtRang>>))]
		public List<HurtRang> HurtRangs { get; set; } = new List<HurtRang>();
	}
}
