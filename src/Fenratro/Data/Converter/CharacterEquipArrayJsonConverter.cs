namespace Fenratro.Data.Converter
{
	/// <summary>
	/// 角色裝備: {"裝備欄": 道具格, ...}
	/// </summary>
	public class CharacterEquipArrayJsonConverter : EnumArrayJsonConverter<CharacterEquipArray, EquipType, InventoryEx>
	{
	}
}
