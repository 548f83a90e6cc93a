/*
 * Gives a scene object a matching entity in Game.EntityManager for as long as the object is
 * enabled. OnEnable creates an OTHERS entity with entityId and attaches this GameObject through a
 * GameObjectComponent, and logs an error if creation returns null. OnDisable deletes that entity.
 */
using Artemis;
using Fenratro.Features;
using UnityEngine;

namespace Fenratro.Components
{
    class PrefabAsEntity : MonoBehaviour
    {
        [SerializeField] string entityId;

        private Entity entity;

        private void OnEnable()
        {
            entity = Game.EntityManager.CreateEntity(EntityType.OTHERS, entityId);
            if (entity != null){
                var gameObject = new GameObjectComponent(this.gameObject);
                entity.AddComponent<GameObjectComponent>(gameObject);
            }else {
                Logger.LogError("無法建立 Prefab Entity Id = " + entityId + " !!");
            }
        }
        private void OnDisable()
        {
            Game.EntityManager.DeleteEntity(entity);
        }
    }
}
