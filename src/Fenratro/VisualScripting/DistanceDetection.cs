/*
 * While detection is on and both Trigger and Collider are set, each Update sends the world-space
 * distance between their transforms through onDistanceChange. StartDetection and EndDetection only
 * toggle that flag, and Update skips silently while either target is unset.
 */
using UnityEngine;
using Fenratro.Events;

namespace Fenratro.VisualScripting
{
    [NodeAttribute("距離偵測")]
    public class DistanceDetection : MonoBehaviour
    {
        [Output("距離改變")] public FloatEvent onDistanceChange;

        [Input("偵測到的目標")]
        public Collider Trigger { get; set; }

        [Input("碰撞體")]
        public GameObject Collider { get; set; }

        private bool start;

        [Input("開始偵測距離")]
        public void StartDetection()
        {
            start = true;
        }

        [Input("結束偵測距離")]
        public void EndDetection()
        {
            start = false;
        }

        private void Update()
        {
            if (!start || Trigger == null || Collider == null) return;

            float dis = Vector3.Distance(Trigger.transform.position, Collider.transform.position);
            onDistanceChange?.Invoke(dis);
        }
    }
}
