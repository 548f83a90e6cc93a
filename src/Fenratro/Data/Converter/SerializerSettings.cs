/*
 * Preset Json.NET settings, one class for each kind of stored data. Game saves use UTC times and
 * replace existing objects instead of merging into them. Flow graphs embed full type names with
 * simple assembly names and preserve object references. Talent and skill trees preserve references
 * and read graph, vector and item data through dedicated converters. Battle and forge configs add
 * only the OutputNode and vector converters.
 */
using System;
using Fenratro.Data.Converter.NodeParser;
using Fenratro.Data.Graph;
using Fenratro.Flow;
using Fenratro.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Ninject;
using UnityEngine;

namespace Fenratro.Data.Converter
{
	public class GameSaveLoadSerializerSettings : JsonSerializerSettings
	{
		public GameSaveLoadSerializerSettings(IKernel kernel)
		{
			DateTimeZoneHandling = DateTimeZoneHandling.Utc;
			// Replace makes deserialization build new objects and collections instead of adding to
			// ones a constructor already filled.
			ObjectCreationHandling = ObjectCreationHandling.Replace;

			Converters = new JsonConverter[] {
				new IsoDateTimeConverter() ,
				new OutputNodeJsonConverter(),
				new ShortVector3Converter(),
				new ShortVector2Converter()
			};
		}
	}

	public class BaseFlowGraphSerializerSettings : JsonSerializerSettings
	{
		public BaseFlowGraphSerializerSettings()
		{
			TypeNameHandling = TypeNameHandling.All;
			// Objects are written once with $id and then referenced with $ref, so a node shared
			// within a graph is restored as a single instance.
			PreserveReferencesHandling = PreserveReferencesHandling.Objects;
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
			TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;

			ContractResolver = new Flow.IgnoreContractResolver();
		}
	}

	public class TalentTreeSerializerSettings : JsonSerializerSettings
	{
		public TalentTreeSerializerSettings(IDataProvider data)
		{
			// No $type metadata is written. PreserveReferencesHandling.All tracks arrays and
			// collections as well as objects.
			TypeNameHandling = TypeNameHandling.None;
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
			PreserveReferencesHandling = PreserveReferencesHandling.All;

			Converters = new JsonConverter[] {
				new GraphConverter<GameBidirectionalTree<TalentNode>, TalentNode, TreeEdge<TalentNode>>(),
				new ShortVector3Converter(),
				new BaseFlowGraphJsonConverter(),
				new GameItemConverter<TalentItem>(data)
			};
		}
	}

	public class SkillTreeSerializerSettings : JsonSerializerSettings
	{
		public SkillTreeSerializerSettings(IDataProvider data)
		{
			TypeNameHandling = TypeNameHandling.None;
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
			PreserveReferencesHandling = PreserveReferencesHandling.All;
			Converters = new JsonConverter[] {
				new GraphConverter<GameBidirectionalTree<SkillNode>, SkillNode, TreeEdge<SkillNode>>(),
				new ShortVector3Converter(),
				new BaseFlowGraphJsonConverter(),
				new GameItemConverter<SkillNodeItem>(data)
			};
		}
	}

	public class BattleConfigSerializerSettings : JsonSerializerSettings
	{
		public BattleConfigSerializerSettings()
		{
			Converters = new JsonConverter[] {
				new OutputNodeJsonConverter(),
				new ShortVector3Converter(),
			};
		}
	}

	public class ForgeSerializerSettings : JsonSerializerSettings
	{
		public ForgeSerializerSettings()
		{
			Converters = new JsonConverter[] {
				new OutputNodeJsonConverter(),
				new ShortVector3Converter(),
			};
		}
	}
}
