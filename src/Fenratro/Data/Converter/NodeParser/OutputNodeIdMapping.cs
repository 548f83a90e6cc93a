/*
 * Builds the table from integer IDs to OutputNode types. The fixed IDs go in first. The static
 * constructor then adds every concrete OutputNode subclass in OutputNode's assembly, keyed by a
 * hash of its class name, and logs and skips any type whose key is already taken. Mapping is a
 * read-only view over the same dictionary, so it shows these additions.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Fenratro.Flow;
using Fenratro.Flow.Battle;

namespace Fenratro.Data.Converter.NodeParser
{
    public static class OutputNodeIdMapping
    {
        static readonly Dictionary<int, Type> builtin = new Dictionary<int, Type>
        {
            {   0,  typeof(DebugAction)} ,
            { 100,	typeof(NpcPropertyCondition)},
            { 201,	typeof(BillboardAction)},
            { 202,	typeof(ShowBillboardAction)},
            { 210,	typeof(NpcNavMoveAction)},
            { 211,	typeof(ResetEventBoxAction)},
            { 212,	typeof(ResetNPCAction)},
            { 213,	typeof(ResetCullingAction)},
            { 300,	typeof(SetNpcTalkIdAction)},
            { 301,	typeof(SetNpcAppearanceAction)},
            { 302,	typeof(SetNpcDefaultAnimationAction)},
            { 303,	typeof(SetNpcScheduleAction)},
            { 400,	typeof(DataTimeNode)},
            { 401,	typeof(QuestEventNode)},
            { 500,	typeof(BattleRootNode)},
            { 501,	typeof(EventCollectionNode)},
        };

        public static readonly ReadOnlyDictionary<int, Type> Mapping = new ReadOnlyDictionary<int, Type>(builtin);

        static OutputNodeIdMapping()
        {
            var baseType = typeof(OutputNode);
            var types = baseType.Assembly.GetTypes()
                .Where(t => baseType.IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                .Select(t => new { name = t.Name, type = t });
            foreach (var item in types)
            {
                var id = GetCharArrayHashCode(item.name);
                // A clash with a fixed ID or an earlier hashed name keeps the existing entry and
                // leaves the later type out of the table.
                if (builtin.ContainsKey(id))
                {
                    Logger.LogError($"{item.name} ({id}) already exist in mapping table !!");
                    continue;
                }
                builtin.Add(id, item.type);
            }
        }

        /// <summary>
        /// FNV-style hash that starts from the 32-bit offset basis. For each character it
        /// multiplies by the FNV prime and then XORs in the character's hash, and unchecked lets
        /// overflow wrap. An empty name yields the basis itself.
        /// </summary>
        static int GetCharArrayHashCode(string s)
        {
            int hash = unchecked((int)2166136261);
            for (int i = 0; i < s.Length; i++)
            {
                hash = unchecked((hash * 16777619) ^ s[i].GetHashCode());
            }
            return hash;
        }
    }
}
