/*
 * Turns physics trigger contacts into enter and exit events, for colliders whose tag is listed in
 * tags. onEnter fires only on the first arrival and onExit only on the last departure. The hash
 * code of each accepted collider is kept in list, and repeat entries are ignored. Before onEnter
 * or onExit fires, setCollider receives this GameObject and setTrigger receives the collider
 * involved.
 */
using UnityEngine;
using Fenratro.Events;
using System.Collections.Generic;
using Fenratro.Features;

namespace Fenratro.VisualScripting
{
    [NodeAttribute("碰撞觸發")]
    public class GameObjectTrigger : MonoBehaviour
    {
        [Output("進入")] public VoidEvent onEnter;

        [Output("離開")] public VoidEvent onExit;

        [Output("偵測到的目標")]
        public TriggerEvent setTrigger;

        [Output("碰撞體")]
        public GameObjectEvent setCollider;

        [Argument("會偵測的 Tag 名稱")] public List<string> tags = new List<string> {"Player", "NPC"};

        private List<int> list = new List<int>();
        private Collider collider;

        private void Awake()
        {
            collider = GetComponent<Collider>();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!CheckTag(other.tag) || !enabled)
                return;

            // Contacts are identified by the Collider's hash code, not its tag or GameObject.
            int hash = other.GetHashCode();

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] == hash)
                    return;
            }

            if (list.Count == 0)
            {
                setCollider?.Invoke(gameObject);
                setTrigger?.Invoke(other);
                onEnter?.Invoke();
            }

            list.Add(hash);
        }

        private void OnTriggerExit(Collider other)
        {
            if (!CheckTag(other.tag) || !enabled)
                return;

            // Removing a hash that is not in the list changes nothing, but the count check still
            // runs. So an exit while the list is empty fires onExit again.
            list.Remove(other.GetHashCode());
            if (list.Count == 0)
            {
                setCollider?.Invoke(gameObject);
                setTrigger?.Invoke(other);
                onExit?.Invoke();
            }
        }

        private bool CheckTag(string tag)
        {
            for (int i = 0; i < tags.Count; i++)
            {
                if (tag == tags[i])
                    return true;
            }

            return false;
        }

        [Input("重置ColliderTrigger事件")]
        public void ResetColliderTriggerEvent()
        {
            // Clears the tracked contacts without firing onExit, then toggles the collider's
            // enabled flag off and on. Nothing happens when no contact is tracked.
            if (list.Count > 0)
            {
                list.Clear();
                collider.enabled = false;
                collider.enabled = true;
            }
        }
    }
}
