using Newtonsoft.Json.Serialization;

namespace Fenratro.Data.Converter
{
	/// <summary>
	/// 動畫事件軌的型別名稱對應 (依預設規則)
	/// </summary>
	public class CustomSerializationBinder : DefaultSerializationBinder
	{
	}
}
