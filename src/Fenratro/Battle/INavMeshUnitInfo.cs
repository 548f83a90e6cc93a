/*
 * Exposes only a position and a radius, both read-only.
 */
using UnityEngine;

namespace Fenratro.Battle
{
    public interface INavMeshUnitInfo
    {
        Vector3 Position { get; }

        float Radius { get; }
    }
}
