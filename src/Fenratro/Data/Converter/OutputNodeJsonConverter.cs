/*
 * Lets any OutputNode value appear in JSON as one string. Writing serializes the node with
 * OutputNodeConvert, and reading parses that string with FastOutputNodeConvert without pooling.
 */
using Fenratro.Data.Converter.NodeParser;
using Fenratro.Flow;
using Newtonsoft.Json;
using System;

namespace Fenratro.Data.Converter
{
    public class OutputNodeJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(OutputNode).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null gives null. An empty string reaches Deserialize and also yields null.
            if (reader.TokenType == JsonToken.Null) return null;
            var obj = reader.Value.ToString();
            return FastOutputNodeConvert.Deserialize(obj);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            string str = OutputNodeConvert.Serialize(value);
            writer.WriteValue(str);
        }
    }
}
