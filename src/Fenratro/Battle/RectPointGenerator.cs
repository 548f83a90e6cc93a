/*
 * Produces an evenly spaced grid of points on the horizontal XZ plane, Width by Height with
 * TexelSize spacing, centred on a given point or on the origin.
 */
using Fenratro;
using Fenratro.Utility;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Battle
{
    public class RectPointGenerator : IPointGenerator
    {
        public float Width { get; set; } = 5f;
        public float Height { get; set; } = 5f;
        public float TexelSize { get; set; } = 0.25f;

        public IEnumerable<Vector3> GetPoints()
        {
            return GetPoints(Vector3.zero);
        }

        public virtual IEnumerable<Vector3> GetPoints(Vector3 center)
        {
            float halfWidth = Width * 0.5f;
            float halfHeight = Height * 0.5f;

            // Both bounds are inclusive, so the defaults of 5 and 0.25 give 21 steps per axis, or
            // 441 points. Spacings that are not exact in binary can drop the far edge through
            // accumulated error.
            for (float i = -halfWidth; i <= halfWidth; i += TexelSize)
            {               
                for (float j = -halfHeight; j <= halfHeight; j += TexelSize)
                {
                    yield return center + new Vector3(i, 0f, j);
                }
            }
        }
    }
}
