/*
 * Common map entry data: id, name and world position.
 */
using UnityEngine;

namespace Fenratro.Data
{
    public interface IMapInfoBase 
    {
        string Id { get; }

        string Name { get; }

        Vector3 Position { get; }
    }
}
