/*
 * Defines event arguments that carry a GameObject with its position and direction, and an abstract
 * base for handlers of those position changes. The base exposes enter and leave events typed by T,
 * which subclasses raise through the protected virtual OnItemEnter and OnItemLeave. OnDrawGizmos
 * is an empty hook for subclasses to override.
 */
using System;
using UnityEngine;

namespace Fenratro.Events
{
    public class ActorPositionChangeEventArgs : EventArgs
    {
        public GameObject Actor { get; set; }
        public Vector3 Position { get; set; }
        public Vector3 Direction { get; set; }
    }

    /// <summary>
    /// 單一地圖
    /// </summary>
    public abstract class MapEventHandler<T> : GlobalEventHandler<ActorPositionChangeEventArgs>
    {
        public MapEventHandler(EventRouter router) : base(router)
        {
        }

        /// <summary>
        /// 物件進入節點
        /// </summary>
        public event Action<T> ItemEnter;

        /// <summary>
        /// 物件離開節點
        /// </summary>
        public event Action<T> ItemLeave;

        /// <summary>
        /// 觸發物件進入節點
        /// </summary>
        protected virtual void OnItemEnter(T item)
        {
            // With no subscribers, this call does nothing.
            ItemEnter?.Invoke(item);
        }

        /// <summary>
        /// 觸發物件離開節點
        /// </summary>
        protected virtual void OnItemLeave(T item)
        {
            ItemLeave?.Invoke(item);
        }

        public virtual void OnDrawGizmos()
        {
        }
    }
}
