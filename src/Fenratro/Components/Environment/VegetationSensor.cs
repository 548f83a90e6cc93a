/*
 * Estimates how much vegetation surrounds the reference transform, sampling at most once every
 * peroid seconds. It queries the vegetation system's cell quad tree with rect centred on the
 * transform's XZ position. It then walks every indirect instance list for every vegetation type in
 * those cells and adds an inverse-distance score for each instance within maxDistance. The sum is
 * divided by maxVegetationCount and clamped, which gives Vegetative in 0..1.
 */
using AwesomeTechnologies;
using AwesomeTechnologies.Utility;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Components.Environment
{
    public class VegetationSensor : MonoBehaviour
    {
        [SerializeField] VegetationSystem vegetationSystem;
        [SerializeField] Transform referenceTransform;
        [SerializeField] float peroid = 2.5f;
        [SerializeField] Rect rect;
        [SerializeField] float maxDistance = 30f;
        [SerializeField] int maxBand;
        [SerializeField] int maxVegetationCount;
        [SerializeField] Color[] color;

        [Header("Info")]
        [SerializeField] int treeCount;
        [SerializeField] int grassCount;
        [SerializeField] float vegetative;

        float time;
        float sqrMaxDistance;

        List<VegetationCell> cells = new List<VegetationCell>();
        List<VegetationCell> inRangeCells = new List<VegetationCell>();

        public float Vegetative { get { return vegetative; } }

        private void Awake()
        {
            // Comparing squared distances avoids a square root for out-of-range instances;
            // maxDistance is read only here, so a later change needs a fresh Awake to take effect.
            sqrMaxDistance = maxDistance * maxDistance;
        }

        private void Update()
        {
            time += Time.deltaTime;
            // Between samples, Vegetative keeps its last value.
            if (time < peroid) return;
            time = 0f;

            // rect keeps its inspector size and only its centre moves, with world X and Z mapped
            // onto the rect's x and y.
            rect.center = new Vector2(referenceTransform.position.x, referenceTransform.position.z);
            cells = vegetationSystem.VegetationCellQuadTree.Query(rect);

            var orgin = referenceTransform.position;
            vegetative = 0f;

            for (int i = 0; i < cells.Count; ++i)
            {
                for (int j = 0; j < vegetationSystem.CurrentVegetationPackage.VegetationInfoList.Count; ++j)
                {
                    // A type with no indirect list in this cell returns null and is skipped.
                    var indirect = cells[i].GetCurrentIndirectVegetationList(j);

                    if (indirect == null) continue;

                    for (int k = 0; k < indirect.Count; ++k)
                    {
                        var matrix4x4 = indirect.Data[k];
                        // Each entry is a transform matrix, and only its position is used.
                        var target = MatrixTools.ExtractTranslationFromMatrix(matrix4x4);
                        var distance = Vector3.SqrMagnitude(orgin - target);

                        if (distance > sqrMaxDistance) continue;

                        // Each instance adds 1/distance clamped to 1, so anything within 1 unit
                        // adds a full 1; e.g. an instance 4 units away adds 0.25, and one at 30
                        // units adds about 0.033.
                        vegetative += Mathf.Clamp01(1f / Mathf.Sqrt(distance));
                    }
                }
            }

            treeCount = grassCount = 0;
            foreach (var cell in inRangeCells)
            {
                treeCount += cell.TreeCount;
                grassCount += cell.GrassCount;
            }

            // E.g. a sum of 50 with maxVegetationCount 100 gives 0.5, and any sum of 100 or more
            // gives 1.
            vegetative = Mathf.Clamp01(vegetative / maxVegetationCount);
        }
    }
}
