using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenratro.Data.Converter
{
	/// <summary>
	/// 角色屬性: {"屬性名稱": {"Base": 值, "Extra": 值}, ...}; 讀回時填入原有的 Property
	/// </summary>
	public class CharacterPropertyArrayJsonConverter : EnumArrayJsonConverter<CharacterPropertyArray, CharacterProperty, Property>
	{
		protected override Property ReadValue(Property existing, JToken token, JsonSerializer serializer)
		{
			existing.Base = (int?)token["Base"] ?? 0;
			existing.Extra = (int?)token["Extra"] ?? 0;
			return existing;
		}
	}
}
