/*
 * Stores a battle behaviour graph as a single JSON string. The graph's root node is written
 * through OutputNodeConvert and read back through FastOutputNodeConvert into a new
 * BattleBehaviourGraph.
 */
using Fenratro.Data.Converter.NodeParser;
using Fenratro.Flow;
using Fenratro.Flow.Battle;
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace Fenratro.Data.Converter
{
    public class BattleBehaviourJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            string str = string.Empty;
            if (value != null)
            {
                var graph = value as INodeGraph;
                // A BattleRootNode with a null or empty child list is written as an empty string.
                // Any other output type is serialized as it is.
                if (graph.Output is BattleRootNode node)
                {
                    if (node.child != null && node.child.Count > 0)
                    {
                        str = OutputNodeConvert.Serialize(graph.Output);
                    }
                }
                else
                {
                    str = OutputNodeConvert.Serialize(graph.Output);
                }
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
            var str = reader.Value.ToString();
            // Every string read is logged in full before it is parsed.
            Logger.Log($"{str}");
            // The `as` cast yields null when the parsed root is not a BattleRootNode, so the graph
            // gets a null root instead of an exception.
            return new BattleBehaviourGraph(FastOutputNodeConvert.Deserialize(str) as BattleRootNode);
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(BattleBehaviourGraph) == objectType;
        }
    }
}
