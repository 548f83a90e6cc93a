/*
 * Base for components that own an entity's GameObject and react to culling distance changes.
 * OnEnabled records the owner and routes PlayerEnter and PlayerLeave to the player state machine.
 * OnDisabled destroys the object and clears every callback. ObjectReset keeps the object's
 * existence in line with CheckCondition by calling CreateObject or ObjectDestroy as needed.
 */
using System;
using Artemis;
using Artemis.Interface;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Features
{
    /// <summary>
    /// 處理物件的剔除訊息
    /// 及綁定 GameObject 的控制器
    /// </summary>
    public abstract class ObjectComponent : IGameComponent, IComponent, ICullingEventComponent
    {
        /// <summary>
        /// Both are set to null in OnDisabled, so handlers added earlier do not survive a disable.
        /// </summary>
        internal Action<string, Entity> OnCreated;
        internal Action<string, Entity> OnDestroy;

        /// <summary>
        /// 物件生成判斷
        /// </summary>
        protected bool objLoading = false;

        internal Action<Entity> PlayerEnter;
        internal Action<Entity> PlayerLeave;
        
        public Entity Owner { get; private set; }
        public GameObject Object { get; protected set; }
        public bool InCulling { get; protected set; }
        
        protected Preloader loader;

        protected float CullValue(CullingLevel level)
        {
            return CullingManager.GetValueByLevel(level);
        }

        public abstract void OnCullingLevelIncrease(float prevDistance, float currDistance);

        public abstract void OnCullingLevelDecrease(float prevDistance, float currDistance);

        public virtual void OnEnabled(Entity e)
        {
            Owner = e;
            // Game.PlayerFSM is checked each time the event is invoked, not when subscribing, and
            // a null PlayerFSM makes the call do nothing.
            PlayerEnter += entity => Game.PlayerFSM?.OnPlayerEnter(entity);
            PlayerLeave += entity => Game.PlayerFSM?.OnPlayerLeave(entity);
        }

        public virtual void OnDisabled(Entity e)
        {
            // Destroying runs before the callbacks are cleared, so OnDestroy is still attached
            // while ObjectDestroy runs.
            ObjectDestroy();
            PlayerEnter = null;
            PlayerLeave = null;
            OnCreated = null;
            OnDestroy = null;
        }

        /// <summary>
        /// If the object exists and the condition is false, it is destroyed. If it is missing and
        /// the condition is true, it is created. Otherwise nothing changes.
        /// </summary>
        public virtual void ObjectReset()
        {
            Logger.Log("重整Oobject");
            if (Object != null)
            {
                if (!CheckCondition())
                {
                    ObjectDestroy();
                }
            }
            else
            {
                if (CheckCondition())
                {
                    CreateObject();
                }
            }
        }

        /// <summary>
        /// 物件清除條件判斷
        /// </summary>
        /// <returns></returns>
        protected abstract bool CheckCondition();

        /// <summary>
        /// 物件創造資料提供
        /// </summary>
        public abstract void CreateObject();

        internal virtual void ObjectDestroy()
        {
        }
    }
}
