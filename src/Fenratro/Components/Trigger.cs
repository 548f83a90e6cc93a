/*
 * Passes trigger enter and exit events on this object's collider to inspector-assigned
 * TriggerEvent callbacks, together with the other collider, but only when that collider's tag
 * equals detectTag. Unity sends these messages only when a collider is a trigger and a Rigidbody
 * is involved.
 */
using Fenratro.Events;
using UnityEngine;
using UnityEngine.Events;

namespace Fenratro.Components
{
    [RequireComponent(typeof(Collider))]
    public class Trigger : MonoBehaviour
    {
        [SerializeField]
        [DisplayName("會偵測的物件 Tag 名稱")]
        public string detectTag;
        [SerializeField]
        public TriggerEvent triggerEnter;
        [SerializeField]
        public TriggerEvent triggerExit;

        private void OnTriggerEnter(Collider other)
        {
            // The != comparison means the tag must match exactly, including letter case.
            if (other.tag != detectTag)
                return;

            triggerEnter?.Invoke(other);
        }
        private void OnTriggerExit(Collider other)
        {
            if (other.tag != detectTag)
                return;

            triggerExit?.Invoke(other);
        }
    }
}
