/*
 * Writes an Item reference as its Id string. When reading, it resolves that Id back to an instance
 * through the IDataProvider given at construction, so the JSON holds only references.
 */
using Newtonsoft.Json;
using System;

namespace Fenratro.Data.Converter
{
    public class GameItemConverter<T> : JsonConverter where T : Item
    {
        private IDataProvider data;
        public GameItemConverter(IDataProvider data)
        {
            this.data = data;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            string str = string.Empty;
            if (value != null)
            {
                str = (value as T).Id;
            }

            writer.WriteValue(str);
            writer.Flush();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.Value == null)
            {
                return null;
            }
            var id = reader.Value.ToString();
            // The result is whatever the provider's Get<T> returns for this id. The empty string
            // written for a null item is passed through as an id.
            return data.Get<T>(id);
        }

        public override bool CanConvert(Type objectType)
        {
            // Only the exact type T matches; subclasses of T are not handled by this converter.
            return typeof(T) == objectType;
        }
    }
}
