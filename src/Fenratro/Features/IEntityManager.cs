/*
 * Entity lifecycle and lookup contract over the Artemis framework. Entities are created by
 * EntityType, with an optional string id and template arguments. They are found or deleted by
 * string id, by long unique id or by type. Their components and systems are fetched through
 * generic lookups, and the player entity has its own create and get pair.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

using Artemis;
using Artemis.Interface;

namespace Fenratro.Features
{
    /// <summary>
    /// Numbered implicitly from PLAYER 0, so DTHING is 7.
    /// </summary>
    public enum EntityType
    {
        PLAYER = 0,
        NPC,
        EVENT_CUBE,
        TERRAIN,
        NAVMESH,
        OTHERS,
        BATTLEUNIT,
        DTHING,
    }

    public interface IEntityManager
    {
        Entity CreatePlayerEntity();
        Entity GetPlayerEntity();

        Entity CreateEntity(EntityType type);

        Entity CreateEntity(EntityType type, string id, params object[] templateArgs);

        Entity CreateEntity(EntityType type, params object[] templateArgs);

        Entity GetEntity(string id);

        Entity GetEntity(long uniqueId);

        IEnumerable<Entity> GetEntities(EntityType type);

        IEnumerable<Entity> GetAllEntities();

        /// <summary>
        /// The type parameter is an Artemis entity system type, not a component type.
        /// </summary>
        IEnumerable<Entity> GetActiveEntities<T>()
            where T : Artemis.System.EntitySystem;

        void DeleteEntity(string id);

        void DeleteEntity(long uniqueId);

        void DeleteEntity(Entity entity);

        void DeleteEntities(EntityType type);

        void DeleteAllEntities();

        T GetComponent<T>(string id)
            where T : class, IComponent;

        T GetComponent<T>(long uniqueId)
            where T : class, IComponent;

        IEnumerable<T> GetComponents<T>(EntityType type)
            where T : class, IComponent;

        IEnumerable<T> GetComponents<T>()
            where T : class, IComponent;

        T GetSystem<T>()
            where T : Artemis.System.EntitySystem;
    }
}
