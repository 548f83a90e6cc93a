/*
 * Yields Vector3 points, either around a given center or without one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Battle
{
    public interface IPointGenerator
    {
        IEnumerable<Vector3> GetPoints(Vector3 center);

        IEnumerable<Vector3> GetPoints();
    }
}
