/*
 * Keeps enum-keyed dictionaries sparse in JSON. On write, entries whose value the subclass's
 * Condition accepts are dropped. On read, every enum name missing from the object is filled back
 * with GetDefault before ToObject builds the result. EunmDictConverter applies this to
 * Dictionary<T, int>, omitting zero values and restoring them as zero.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Fenratro.Data.Converter
{
    public abstract class IDictionaryConverter<TKey, TValue> : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(IDictionary) == objectType;
        }

        // remove entries that meet the condition
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JObject jObject = JObject.FromObject(value);
            // TKey must be an enum type for Enum.GetValues. Each enum member's ToString name is
            // looked up as a property key of the serialized object.
            foreach (TKey type in Enum.GetValues(typeof(TKey)))
            {
                string name = type.ToString();
                JToken jToken = jObject.GetValue(name);
                if (jToken != null)
                {
                    TValue value2 = jToken.ToObject<TValue>();
                    if (Condition(value2))
                    {
                        jObject.Remove(name);
                    }
                }
            }
            jObject.WriteTo(writer);
        }

        // add not exists key to jObject
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jObject = JObject.Load(reader);
            foreach (TKey type in Enum.GetValues(typeof(TKey)))
            {
                string name = type.ToString();
                JToken value = jObject.GetValue(name);
                if (value == null)
                {
                    // After this loop the object holds a key for every enum member. For an enum
                    // with A and B, EunmDictConverter reads {"A":3} as A=3, B=0.
                    jObject.Add(name, JToken.FromObject(GetDefault()));
                }
            }
            return ToObject(jObject);
        }

        /// <summary>
        /// Condition picks the values to omit on write. GetDefault supplies the value for missing
        /// keys on read. ToObject turns the completed JObject into the target dictionary.
        /// </summary>
        protected abstract bool Condition(TValue value);
        protected abstract TValue GetDefault();
        protected abstract object ToObject(JObject jObject);
    }

    public class EunmDictConverter<T> : IDictionaryConverter<T, int>
    {
        protected override bool Condition(int value)
        {
            return value == 0;
        }

        protected override int GetDefault()
        {
            return 0;
        }

        protected override object ToObject(JObject jObject)
        {
            return jObject.ToObject<Dictionary<T, int>>();
        }
    }
}
