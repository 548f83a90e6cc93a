/*
 * Serializable snapshot of a single entity, filled by Extensions.Save and read back by
 * Extensions.Load. Vectors go through ShortVector3Converter when written as JSON.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Fenratro.Data.Converter;

namespace Fenratro.Features
{
    [System.Serializable]
    public class EntitySaveData
    {
        /// <summary>
        /// 是否移除 Object on Entity
        /// </summary>
        public bool IsRemove = false;

        /// <summary>
        /// Full type names of the components captured; Load restores a section only when its type
        /// name appears here.
        /// </summary>
        public List<string> components = new List<string>();

        [JsonConverter(typeof(ShortVector3Converter))]
        public Vector3 position = Vector3.zero;

        [JsonConverter(typeof(ShortVector3Converter))]
        public Vector3 forward = Vector3.zero;

        /// <summary>
        /// Npc 的資料 key
        /// </summary>
        public Dictionary<string, string> npcdata = new Dictionary<string, string>();

        public Dictionary<string, string> scheduler = new Dictionary<string, string>();

        public Dictionary<string, int> flag = new Dictionary<string, int>();
    }
}
