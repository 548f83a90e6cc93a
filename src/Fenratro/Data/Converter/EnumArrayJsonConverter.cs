using System;
using Fenratro.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenratro.Data.Converter
{
	/// <summary>
	/// EnumArray &lt;=&gt; {"列舉名稱": 值, ...}
	/// </summary>
	public class EnumArrayJsonConverter<TArray, TKey, TValue> : JsonConverter
		where TArray : EnumArray<TKey, TValue>, new()
		where TKey : struct
	{
		public override bool CanConvert(Type objectType)
		{
			return typeof(TArray).IsAssignableFrom(objectType);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;
			var array = new TArray();
			foreach (var pair in JObject.Load(reader))
			{
				if (!Enum.TryParse(pair.Key, out TKey key))
					continue;
				var current = array[key];
				var value = ReadValue(current, pair.Value, serializer);
				if (!ReferenceEquals(value, current))
					array[key] = value;
			}
			return array;
		}

		protected virtual TValue ReadValue(TValue existing, JToken token, JsonSerializer serializer)
		{
			return token.ToObject<TValue>(serializer);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteStartObject();
			foreach (var pair in (TArray)value)
			{
				writer.WritePropertyName(pair.Key.ToString());
				serializer.Serialize(writer, pair.Value);
			}
			writer.WriteEndObject();
		}
	}
}
