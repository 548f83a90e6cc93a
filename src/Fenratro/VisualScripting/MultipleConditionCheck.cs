/*
 * Counts the objects passed in through Collider, firing onEnter when the first one enters and
 * onExit when the last one leaves. Each call consumes Collider and resets it to null. Duplicates
 * are added again, and a null Collider is stored or removed like any other entry.
 */
using System.Collections.Generic;
using Fenratro.Events;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    [NodeAttribute("多個碰撞體判斷同條件")]
    public class MultipleConditionCheck : MonoBehaviour
    {
        [Output("進入")] public VoidEvent onEnter;
        [Output("離開")] public VoidEvent onExit;

        [Input("碰撞體")]
        public GameObject Collider { get; set; }

        List<GameObject> colliders = new List<GameObject>();

        [Input("進入")]
        public void EnterObject()
        {
            if (colliders.Count == 0)
            {
                onEnter?.Invoke();
            }

            colliders.Add(Collider);
            Collider = null;
        }

        [Input("離開")]
        public void ExitObject()
        {
            // An exit while the list is empty still fires onExit.
            colliders.Remove(Collider);

            if (colliders.Count == 0)
            {
                onExit?.Invoke();
            }

            Collider = null;
        }
    }
}
