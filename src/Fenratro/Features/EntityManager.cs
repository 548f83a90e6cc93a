/*
 * Keeps a registry on top of an Artemis EntityWorld, so entities can be found by unique id, by
 * EntityType group, or by a string id. The public CreateEntity overloads reject duplicates and
 * enforce the player rules. They pick a template name from the types of the arguments and hand off
 * to AddEntity, which creates the world entity and fills all three indexes together. Deletion
 * clears the same indexes before removing the entity from the world. Lookups only read the
 * indexes, and the two generic system accessors pass straight through to the world's
 * SystemManager.
 */
using Artemis;
using Artemis.Manager;
using System;
using System.Collections.Generic;
using System.Linq;
using Artemis.System;
using Artemis.Interface;
using Fenratro.Data;
using Fenratro.Battle;

namespace Fenratro.Features
{
    public class EntityManager : IEntityManager
    {
        //EntityWorld
        private EntityWorld _world;

        /// <summary>
        /// 整個遊戲在探索的場景物件
        /// </summary>
        private Dictionary<long, EntityPack> allEntities = new Dictionary<long, EntityPack>();

        /// <summary>
        /// 不同Type的Entity所屬的Uniqid ( 用來做分群索引 )
        /// </summary>
        private Dictionary<EntityType, HashSet<long>> groups = new Dictionary<EntityType, HashSet<long>>();

        /// <summary>
        /// 場景內部的 Entity , 一定要有 Tag
        /// </summary>
        private Dictionary<string, long> entityUniqueIdById = new Dictionary<string, long>();

        /// <summary>
        /// 場景只會有一個 Player
        /// </summary>
        private string playerTag = GameConfig.PlayerTag;

        public EntityManager(EntityWorld world)
        {
            _world = world;
            // Pre-creating one set per enum value is what lets AddEntity, DeleteEntity and
            // GetEntities index groups[type] directly.
            foreach (EntityType type in Enum.GetValues(typeof(EntityType)))
            {
                groups.Add(type, new HashSet<long>());
            }
        }

        /// <summary>
        /// The only place entities enter the indexes. Dictionary.Add throws on a repeated key, so
        /// the public overloads check for a duplicate id before calling this.
        /// </summary>
        private Entity AddEntity(EntityType type, string id = null, string template = null, object[] templateArgs = null)
        {
            Entity entity;
            if (string.IsNullOrEmpty(template))
            {
                entity = _world.CreateEntity();
            }
            else
            {
                entity = _world.CreateEntityFromTemplate(template, templateArgs);
            }
            // The player's id is forced to playerTag whatever the caller passed, so
            // GetPlayerEntity can always look it up by that tag.
            if (type == EntityType.PLAYER)
            {
                id = playerTag;
            }
            EntityPack pack = new EntityPack(entity.UniqueId, entity, type, id);
            allEntities.Add(entity.UniqueId, pack);
            groups[type].Add(entity.UniqueId);

            if (!string.IsNullOrEmpty(id))
            {
                entityUniqueIdById.Add(id, entity.UniqueId);
            }
            else if (type == EntityType.PLAYER)
            {
                entityUniqueIdById.Add(playerTag, entity.UniqueId);
            }
            return entity;
        }

        /// <summary>
        /// An unknown uniqueId is logged and ignored. Otherwise the entity is removed from the id
        /// index, its group and allEntities, and only then from the world.
        /// </summary>
        public void DeleteEntity(long uniqueId)
        {
            EntityPack pack = null;
            if (allEntities.ContainsKey(uniqueId))
            {
                pack = allEntities[uniqueId];
            }
            if (pack == null)
            {
                Logger.LogError($"entity uniqueId: {uniqueId} , 不在控制之中");
                return;
            }

            Entity entity = pack.entity;
            allEntities.Remove(uniqueId);

            string id = pack.id;
            if (!string.IsNullOrEmpty(id) && entityUniqueIdById.ContainsKey(id))
            {
                entityUniqueIdById.Remove(id);
            }

            EntityType type = pack.type;
            if (groups[type].Contains(uniqueId))
            {
                groups[type].Remove(uniqueId);
            }

            _world.EntityManager.Remove(entity);
        }

        /// <summary>
        /// Creates a plain entity with no template and no string id. Only a second PLAYER is
        /// rejected; other types may be created any number of times.
        /// </summary>
        public Entity CreateEntity(EntityType type)
        {
            if (type == EntityType.PLAYER && entityUniqueIdById.ContainsKey(playerTag))
            {
                Logger.LogError("重複建立Player");
                return null;
            }
            return AddEntity(type);
        }

        /// <summary>
        /// A duplicate id returns the existing entity for TERRAIN and NAVMESH and null for other
        /// types. PLAYER requires id == playerTag, and an NPC whose id equals playerTag is created
        /// as the PLAYER instead.
        /// </summary>
        public Entity CreateEntity(EntityType type, string id, params object[] templateArgs)
        {
            if (!string.IsNullOrEmpty(id) && entityUniqueIdById.ContainsKey(id))
            {
                Logger.LogError($"重複建立Entity id = {id} UniqueId = {entityUniqueIdById[id]}");
                // Terrain and navmesh requests are answered with the entity that is already
                // registered, so asking for them again is harmless.
                if (type == EntityType.TERRAIN || type == EntityType.NAVMESH)
                {
                    return allEntities[entityUniqueIdById[id]].entity;
                }
                else
                {
                    return null;
                }
            }
            if (type == EntityType.PLAYER)
            {
                if (id != playerTag)
                {
                    Logger.LogError($"類型 {type.ToString("g")} 的 Entity 的 ID 必須是 : {playerTag} 。");
                    return null;
                }
            }
            else if (type == EntityType.NPC && id == playerTag)
            {
                type = EntityType.PLAYER;
            }
            // An empty template makes AddEntity call plain CreateEntity instead of
            // CreateEntityFromTemplate.
            var template = GetTemplate(templateArgs);
            return AddEntity(type, id, template, templateArgs);
        }

        /// <summary>
        /// The first argument, in order, whose type matches one of the six known types decides the
        /// template. For example, (Vector3, NpcItem) gives "NpcTemplate"; if nothing matches, the
        /// result is an empty string.
        /// </summary>
        private static string GetTemplate(object[] templateArgs)
        {
            var template = string.Empty;
            if (templateArgs.Length == 0)
            {
                return template;
            }
            foreach (var templateArg in templateArgs)
            {
                if (templateArg is NpcItem)
                {
                    template = "NpcTemplate";
                    break;
                }
                if (templateArg is EventCubeItem)
                {
                    template = "EventCubeTemplate";
                    break;
                }
                if (templateArg is SceneItem)
                {
                    template = "TerrainTemplate";
                    break;
                }
                if (templateArg is SceneDetailThing)
                {
                    template = "DetailThingTemplate";
                    break;
                }
                if (templateArg is BattleCreateInfo)
                {
                    template = "BattleTemplate";
                    break;
                }
                if (templateArg is NavMeshCreateEventArgs)
                {
                    template = "NavMeshTemplate";
                    break;
                }
            }
            return template;
        }

        /// <summary>
        /// The id is taken from the first IItem argument, or stays empty if there is none. A string
        /// as the second argument binds to the (type, id, params) overload instead of this one.
        /// </summary>
        public Entity CreateEntity(EntityType type, params object[] templateArgs)
        {
            var id = string.Empty;
            if (templateArgs.Length != 0)
            {
                foreach (var templateArg in templateArgs)
                {
                    if (templateArg is IItem)
                    {
                        id = (templateArg as IItem).Id;
                        break;
                    }
                }
            }
            return CreateEntity(type, id, templateArgs);
        }

        public Entity CreatePlayerEntity()
        {
            return CreateEntity(EntityType.PLAYER);
        }

        public IEnumerable<Entity> GetAllEntities()
        {
            // This is a lazy projection over the dictionary, so creating or deleting entities
            // while it is being enumerated makes the enumeration throw.
            return allEntities.Values.Select(pack => pack.entity);
        }

        public T GetComponent<T>(string id) where T : class, IComponent
        {
            Entity entity = GetEntity(id);
            if (entity != null)
            {
                T component = entity.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
            }
            return default(T);
        }

        public T GetComponent<T>(long uniqueId) where T : class, IComponent
        {
            Entity entity = GetEntity(uniqueId);
            if (entity != null)
            {
                T component = entity.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Collects T from each entity in the type group; entities without a T are skipped, so the
        /// list may be shorter than the group.
        /// </summary>
        public IEnumerable<T> GetComponents<T>(EntityType type) where T : class, IComponent
        {
            IEnumerable<Entity> entities = GetEntities(type);
            List<T> components = new List<T>();


            if (entities != null)
            {
                foreach (Entity entity in entities)
                {
                    T component = entity.GetComponent<T>();
                    if (component != null)
                    {
                        components.Add(component);
                    }
                }
            }
            return components;
        }

        public IEnumerable<T> GetComponents<T>() where T : class, IComponent
        {
            IEnumerable<Entity> entities = GetAllEntities();
            List<T> components = new List<T>();

            if (entities != null)
            {
                foreach (Entity entity in entities)
                {
                    T component = entity.GetComponent<T>();
                    if (component != null)
                    {
                        components.Add(component);
                    }
                }
            }
            return components;
        }

        public IEnumerable<Entity> GetEntities(EntityType type)
        {
            // This is lazy over the live set; DeleteEntities copies the set before deleting for
            // this reason.
            return groups[type].Select(uniqueId => allEntities[uniqueId].entity);
        }

        public Entity GetEntity(string id)
        {
            // A null or empty id, or an id that was never registered, returns null.
            if (!string.IsNullOrEmpty(id) && entityUniqueIdById.ContainsKey(id))
            {
                long uniqueId = entityUniqueIdById[id];
                return allEntities[uniqueId].entity;
            }
            return null;
        }

        public Entity GetEntity(long uniqueId)
        {
            if (allEntities.ContainsKey(uniqueId))
            {
                return allEntities[uniqueId].entity;
            }
            return null;
        }

        public Entity GetPlayerEntity()
        {
            return GetEntity(playerTag);
        }
        /// <summary>
        /// The indexes are cleared first, and then the whole world is cleared in a single call
        /// rather than entity by entity.
        /// </summary>
        public void DeleteAllEntities()
        {
            entityUniqueIdById.Clear();
            allEntities.Clear();
            foreach (HashSet<long> group in groups.Values)
            {
                group.Clear();
            }
            _world.Clear();
        }

        public void DeleteEntities(EntityType type)
        {
            // The set is copied because DeleteEntity removes ids from this same set while the loop
            // is running.
            foreach (long uniqueId in new List<long>(groups[type]))
            {
                DeleteEntity(uniqueId);
            }
        }

        public void DeleteEntity(string id)
        {
            if (string.IsNullOrEmpty(id))
                return;
            if (entityUniqueIdById.ContainsKey(id))
            {
                long uniqueId = entityUniqueIdById[id];
                DeleteEntity(uniqueId);
            }
        }

        public void DeleteEntity(Entity entity)
        {
            if (entity == null) return;

            long uniqueId = entity.UniqueId;
            DeleteEntity(uniqueId);
        }

        public IEnumerable<Entity> GetActiveEntities<T>() where T : EntitySystem
        {
            return _world.SystemManager.GetSystem<T>().ActiveEntities;
        }

        public T GetSystem<T>() where T : EntitySystem
        {
            return _world.SystemManager.GetSystem<T>();
        }
    }

}
