/*
 * Measures nearness to water each frame by sampling the NavMesh area with index waterLayerIndex
 * within maxDistance of the reference point.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Fenratro.Components.Environment
{
    public class WaterSensor : MonoBehaviour
    {
        [SerializeField] Transform referencePoint;

        [SerializeField] int waterLayerIndex;
        [SerializeField] float maxDistance;

        [Header("Info")]
        [SerializeField] float water;

        NavMeshHit hit;

        public float Water { get { return water; } }

        private void Update()
        {
            if (NavMesh.SamplePosition(referencePoint.position, out hit, maxDistance, 1 << waterLayerIndex))
            {
                // Closer water gives a higher value: a hit at distance 0 gives 1, a hit at half of
                // maxDistance gives 0.5, and no hit gives 0.
                water = 1f - (hit.distance / maxDistance);
            }
            else
            {
                water = 0f;
            }
        }
    }
}
