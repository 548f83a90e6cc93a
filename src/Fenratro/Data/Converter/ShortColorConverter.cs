/*
 * Stores a Unity Color as a "#RRGGBBAA" hex string, one byte per channel, and reads it back.
 */
using Fenratro.Utility;
using Newtonsoft.Json;
using System;
using System.Globalization;
using UnityEngine;

namespace Fenratro.Data.Converter
{
    public class ShortColorConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(Color) == objectType;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            string c = reader.Value.ToString();
            // Anything other than '#' plus eight hex digits gives white. For "#FF800040" the low
            // byte is alpha 0x40, then blue 0x00, green 0x80 and red 0xFF. Each is scaled by about
            // 1/255, giving (1, 0.502, 0, 0.251).
            if (c.Length == 9 && c[0] == '#')
            {
                int num = Int32.Parse(c.Substring(1, 8), NumberStyles.HexNumber);

                Color color = Color.white;
                color.a = (byte)num * 0.003921569f;
                num >>= 8;
                color.b = (byte)num * 0.003921569f;
                num >>= 8;
                color.g = (byte)num * 0.003921569f;
                num >>= 8;
                color.r = (byte)num * 0.003921569f;
                return color;
            }
            else
            {
                return Color.white;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var color = (Color)value;

            // Channels are scaled by 255 and truncated to a byte, so r=1, g=0.5, b=0, a=0.25
            // writes "#FF7F003F". A red byte of 0x80 or more makes num negative, and X8 still
            // prints its eight hex digits.
            int num = ((byte)(color.r * 255) << 24)
                + ((byte)(color.g * 255) << 16)
                + ((byte)(color.b * 255) << 8)
                + ((byte)(color.a * 255));

            writer.WriteValue("#" + num.ToString("X8"));

            writer.Flush();
        }
    }
}
