/*
 * Writes Vector2 and Vector3 as compact JSON arrays, [x, y] and [x, y, z], and reads them back
 * element by element.
 */
using Fenratro.Utility;
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace Fenratro.Data.Converter
{
    public class ShortVector2Converter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(Vector2) == objectType;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var v = Vector2.zero;
            // The reader starts on the array's start token, and each ReadAsDecimal moves to the
            // next element. The final Read leaves the reader on the closing bracket. An array with
            // fewer elements makes the cast of a null decimal throw.
            v.x = (float)reader.ReadAsDecimal();
            v.y = (float)reader.ReadAsDecimal();
            reader.Read();
            return v;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var v = (Vector2)value;

            writer.WriteStartArray();

            // Vector2 components are written as JSON numbers.
            writer.WriteValue(v.x);
            writer.WriteValue(v.y);

            writer.WriteEndArray();

            writer.Flush();
        }
    }

    public class ShortVector3Converter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(Vector3) == objectType;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var v = Vector3.zero;
            v.x = (float)reader.ReadAsDecimal();
            v.y = (float)reader.ReadAsDecimal();
            v.z = (float)reader.ReadAsDecimal();
            reader.Read();
            return v;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var v = (Vector3)value;

            writer.WriteStartArray();

            // Vector3 components are written as strings with five decimals in the invariant
            // culture, so 1.5 becomes "1.50000". ReadAsDecimal also parses such strings when
            // reading them back.
            string x = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00000}", v.x);
            string y = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00000}", v.y);
            string z = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00000}", v.z);
            writer.WriteValue(x);
            writer.WriteValue(y);
            writer.WriteValue(z);

            writer.WriteEndArray();

            writer.Flush();
        }
    }
}
