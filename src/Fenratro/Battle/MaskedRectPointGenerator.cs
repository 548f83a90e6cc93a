/*
 * Produces a thinned grid of ground points around a center: it walks the base rectangle grid, and
 * a repeating 4x4 table of thresholds keeps or drops each point by its distance from the center.
 */
using Fenratro;
using Fenratro.Utility;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Battle
{
    public class MaskedRectPointGenerator : RectPointGenerator
    {
        private const int TemplateSize = 2048;

        public override IEnumerable<Vector3> GetPoints(Vector3 center)
        {
            float halfWidth = Width * 0.5f;
            float halfHeight = Height * 0.5f;

            // Unlike the base generator, the upper bounds are exclusive, so the +halfWidth column
            // and the +halfHeight row are never produced.
            for (float i = -halfWidth; i < halfWidth; i += TexelSize)
            {
                // This is the column into the 4x4 table. C# % keeps the sign, so step -3 gives -3
                // % 4 = -3, and the next line shifts that to 1.
                int x = Mathf.FloorToInt(i / TexelSize) % 4;
                x = x < 0 ? x + 4 : x;

                for (float j = -halfHeight; j < halfHeight; j += TexelSize)
                {
                    //Mask template
                    int y = Mathf.FloorToInt(j / TexelSize) % 4;
                    y = y < 0 ? y + 4 : y;

                    Vector3 position = new Vector3(i, 0f, j);
                    float distance = Mathf.Min(Extensions.HorizontalDistance(Vector3.zero, position), 8f);
                    // A point survives only if its horizontal distance, capped at 8, is at most
                    // its cell's value. Because of the cap, cells holding 8 keep every point.
                    if (mask[x, y] - distance >= 0)
                    {
                        yield return position + center;
                    }
                }
            }
        }

        private static float[,] mask = new float[,]
        {
            {2, 6, 2, 8},
            {4, 2, 4, 2},
            {2, 8, 2, 6},
            {4, 2, 4, 2},
        };
    }
}
