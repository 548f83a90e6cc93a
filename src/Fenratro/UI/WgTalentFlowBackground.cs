/*
 * Drifts the background right by flowSpeed each physics step and jumps it back to resetPositionX
 * once its local x passes endPositionX, so it loops.
 */
using UnityEngine;

namespace Fenratro.UI
{
    public class WgTalentFlowBackground : MonoBehaviour
    {
        [DisplayName("流動效果速度")]
        [SerializeField]
        private float flowSpeed = 0.6f;

        [SerializeField]
        private float endPositionX = 1825;
        [SerializeField]
        private float resetPositionX = -2015;

        private void FixedUpdate()
        {
            // Speed is per FixedUpdate call and not scaled by time, so it depends on the fixed
            // timestep.
            transform.Translate(flowSpeed, 0, 0);
            if (transform.localPosition.x > endPositionX)
                transform.localPosition = new Vector3(resetPositionX, 0, 0);
        }
    }
}
