/*
 * Json.NET converter for polymorphic values assignable to a base type. WriteJson serializes the
 * object and adds a "Type" property, and ReadJson reads that property back to choose the concrete
 * type. The Type value is the integer id when the runtime type is in the optional typeMapping;
 * otherwise it is the class name, short or namespace-qualified depending on UseFullName.
 * Collections are wrapped in an object whose "Items" property holds the array, because a bare JSON
 * array cannot carry the Type property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenratro.Data.Converter
{
    /// <summary>
    /// 動態「型態」轉換
    /// </summary>
	public class ObjectJsonConverter : JsonConverter
	{
		/// <summary>
		/// 內部類別標示
		/// </summary>
		private const string TypeIdentifierKeyword = "Type";

		/// <summary>
		/// 子項目標示
		/// </summary>
		private const string ItemsPropertyKeyword = "Items";

		/// <summary>
		/// <typeparamref name="int"/> 與 <seealso cref="Type"/> 起動『型態』轉換（配對）
		/// </summary>
		private Dictionary<int, Type> typeMapping;

		/// <summary>
		/// 基底類別的類別
		/// </summary>
		private Type baseType;

		/// <summary>
		/// 程式集型態
		/// </summary>
		private Type assemblyType;

		/// <summary>
		/// 程式集
		/// </summary>
		private Assembly assembly;

		/// <summary>
		/// 是否顯示名稱使用完整路徑 (ex. Namespace.Class)
		/// ex.
		/// true  -> Fenratro.Data.NpcProperty
		/// false -> NpcProperty
		/// </summary>
		public bool UseFullName { get; set; }

		/// <summary>
		/// With this overload, name lookups use the base type's own assembly and namespace.
		/// </summary>
		public ObjectJsonConverter(Type baseType, Dictionary<int, Type> typeMapping = null)
			: this(baseType, baseType, typeMapping)
		{
		}

		public ObjectJsonConverter(Type baseType, Type assemblyType, Dictionary<int, Type> typeMapping = null)
		{
			this.baseType = baseType;
			this.assemblyType = assemblyType;
			this.typeMapping = typeMapping ?? new Dictionary<int, Type>();
			this.assembly = assemblyType.Assembly;
		}

		public override bool CanConvert(Type objectType)
		{
			return this.baseType.IsAssignableFrom(objectType);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			JObject jObject = JObject.Load(reader);
			JToken identifier;
			if (jObject.TryGetValue(TypeIdentifierKeyword, out identifier))
			{
				Type type = null;
				if (identifier.Type == JTokenType.String)
				{
					var name = identifier.Value<string>();
					// With UseFullName off, a short name such as NpcProperty is looked up as
					// assemblyType.Namespace + ".NpcProperty". Only types in that namespace of
					// that assembly resolve this way, so reader and writer must agree on
					// UseFullName.
					type = this.assembly.GetType(UseFullName ? name : assemblyType.Namespace + "." + name);
				}
				else if (identifier.Type == JTokenType.Integer)
				{
					var key = identifier.Value<int>();
					if (this.typeMapping.ContainsKey(key))
					{
						type = this.typeMapping[key];
					}
				}
				if (type != null)
				{
					// Collections were written as { Items: [...] }, so only the Items array is
					// converted to the target type.
					if (typeof(IEnumerable).IsAssignableFrom(type))
					{
						return jObject.GetValue(ItemsPropertyKeyword).ToObject(type);
					}
					return jObject.ToObject(type);
				}
			}
			// A missing Type, an unknown name or an unmapped id all yield null rather than an
			// exception.
			return null;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			JObject jObject;
			if (value is IEnumerable enumerable)
			{
				JArray jArray = JArray.FromObject(enumerable);
				jObject = new JObject();
				jObject.Add(ItemsPropertyKeyword, jArray);
			}
			else
			{
				jObject = JObject.FromObject(value);
			}

			Type type = value.GetType();

			if (this.typeMapping != null && this.typeMapping.ContainsValue(type))
			{
				// If several ids map to the same type, the first pair enumerated supplies the id
				// that is written.
				int id = this.typeMapping.FirstOrDefault(x => x.Value == type).Key;
				jObject.Add(TypeIdentifierKeyword, id);
			}
			else
			{
                if (UseFullName)
                {
					// Namespace.Class
					jObject.Add(TypeIdentifierKeyword, type.FullName);
				}
                else
                {
					// Class
					jObject.Add(TypeIdentifierKeyword, type.Name);
				}
			}

			jObject.WriteTo(writer);
		}
	}
}
