/*
 * Plugs CharacterDictionary into MessagePack's generic dictionary formatter. The base class reads
 * the map header, calls Create with the entry count, then calls Add for each decoded key/value
 * pair, and finally calls Complete.
 */
using System;
using MessagePack;
using MessagePack.Formatters;
using Newtonsoft.Json.Linq;
using Fenratro.Utility;

namespace Fenratro.Data.Converter
{
	/// <summary>
	/// <see href="https://github.com/neuecc/MessagePack-CSharp#object-serialization"> SerializationBehavior </see> 
	/// </summary>
	public class CharacterDictionaryFormatter : DictionaryFormatterBase<string, Character, CharacterDictionary, CharacterDictionary>
	{
		protected override void Add(CharacterDictionary collection, int index, string key, Character value)
		{
			collection.Add(key, value);
		}

		protected override CharacterDictionary Complete(CharacterDictionary intermediateCollection)
		{
			// The dictionary is filled in place, so the intermediate collection is also the final
			// result.
			return intermediateCollection;
		}

		protected override CharacterDictionary Create(int count)
		{
			return new CharacterDictionary(count);
		}
	}
}
