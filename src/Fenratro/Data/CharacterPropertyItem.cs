using System.Collections.Generic;
using FileHelpers;
using Fenratro.Utility;

namespace Fenratro.Data
{
	/// <summary>
	/// 角色模板: 初始等級、屬性、裝備、道具、武功、天賦
	/// </summary>
	public class CharacterPropertyItem : Item
	{
		public string Desc { get; set; }

		public int Level { get; set; } = 1;

		public string DefaultNicknameID { get; set; }

		public TakeWeaponMode TakeWeaponMode { get; set; }

		public CreatureType CreatureType { get; set; }

		public string BattleCharacteristicId { get; set; }

		public int ReplenushInterval { get; set; }

		[FieldConverter(typeof(ValueTupleIntConverter))]
		public (int, int) ResetRange { get; set; }

		[FieldConverter(typeof(EnumIntArrayConverter<CharacterProperty>))]
		public EnumArray<CharacterProperty, int> Property { get; set; }

		[FieldConverter(typeof(EquipDictionaryConverter))]
		public Dictionary<EquipType, string> Equip { get; set; }

		/// <summary>
		/// 道具 Id, 數量
		/// </summary>
		[FieldConverter(typeof(StringDictionaryConverter))]
		public Dictionary<string, int> Inventory { get; set; } = new Dictionary<string, int>();

		[LinkTo(nameof(DefaultSkill))]
		public string DefaultSkillId { get; set; }

		[FieldHidden]
		public List<DefaultSkillItem> DefaultSkill;

		[LinkTo(nameof(DefaultTalent))]
		public string DefaultTalentId { get; set; }

		[FieldHidden]
		public DefaultTalentItem DefaultTalent;

		[LinkTo(nameof(AnimationMapping))]
		public string AnimationMappingId { get; set; }

		[FieldHidden]
		public AnimationMappingItem AnimationMapping;

		[LinkTo(nameof(LevelFormula))]
		public string LevelFormulaId { get; set; }

		[FieldHidden]
		public FormulaItem LevelFormula;
	}
}
