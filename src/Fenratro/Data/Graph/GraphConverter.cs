using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuikGraph;

namespace Fenratro.Data.Graph
{
	/// <summary>
	/// 圖 &lt;=&gt; {"Vertices": [節點...], "Edges": [[起點 Id,終點 Id]...]}
	/// </summary>
	public class GraphConverter<TGraph, TVertex, TEdge> : JsonConverter
		where TGraph : IMutableVertexAndEdgeSet<TVertex, TEdge>, new()
		where TVertex : BaseNode
		where TEdge : IEdge<TVertex>
	{
		public override bool CanConvert(Type objectType)
		{
			return typeof(TGraph).IsAssignableFrom(objectType);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;

			var obj = JObject.Load(reader);
			var graph = new TGraph();
			var vertices = obj["Vertices"]?.ToObject<List<TVertex>>(serializer) ?? new List<TVertex>();
			graph.AddVertexRange(vertices);

			var byId = vertices.ToDictionary(v => v.Id);
			foreach (var edge in obj["Edges"] ?? new JArray())
			{
				var source = byId[(string)edge[0]];
				var target = byId[(string)edge[1]];
				graph.AddEdge((TEdge)Activator.CreateInstance(typeof(TEdge), source, target));
			}
			return graph;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var graph = (TGraph)value;
			writer.WriteStartObject();
			writer.WritePropertyName("Vertices");
			serializer.Serialize(writer, graph.Vertices.ToList());
			writer.WritePropertyName("Edges");
			writer.WriteStartArray();
			foreach (var edge in graph.Edges)
			{
				writer.WriteStartArray();
				writer.WriteValue(edge.Source.Id);
				writer.WriteValue(edge.Target.Id);
				writer.WriteEndArray();
			}
			writer.WriteEndArray();
			writer.WriteEndObject();
		}
	}
}
