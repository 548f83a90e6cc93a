/*
 * Trigger widget that calls TriggerCallBack when a collider tagged "Player" enters and Node is a
 * LayoutBox; every other mode is ignored. Node must be set before any trigger fires.
 */
using UnityEngine;
using Fenratro.Data;

namespace Fenratro.Features
{
    [RequireComponent(typeof(BoxCollider))]
    public class EventCubeWidget : MonoBehaviour
    {
        public EventCubeItem Node { get; set; }
        public System.Action TriggerCallBack;

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player"))
            {
                return;
            }

            if (Node.EventMode != EventCubeMode.LayoutBox)
            {
                return;
            }
            TriggerCallBack?.Invoke();
        }
    }
}
