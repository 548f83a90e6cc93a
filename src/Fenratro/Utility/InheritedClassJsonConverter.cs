using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenratro.Utility
{
	/// <summary>
	/// 讀寫 T 的子類別：以 "Type" 欄記類別名稱，讀取時從 GetClassTypes() 找回類別
	/// </summary>
	public abstract class InheritedClassJsonConverter<T> : JsonConverter
	{
		private const string TypeIdentifierKeyword = "Type";

		protected abstract Type[] GetClassTypes();

		public override bool CanConvert(Type objectType)
		{
			return typeof(T).IsAssignableFrom(objectType);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
			{
				return null;
			}
			var jObject = JObject.Load(reader);
			var name = jObject.Value<string>(TypeIdentifierKeyword);
			var type = GetClassTypes().FirstOrDefault(t => t.Name == name);
			return type == null ? null : jObject.ToObject(type);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var jObject = JObject.FromObject(value);
			jObject.Add(TypeIdentifierKeyword, value.GetType().Name);
			jObject.WriteTo(writer);
		}
	}
}
