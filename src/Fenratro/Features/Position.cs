/*
 * Transform facets split into position, rotation and scale interfaces; position and rotation have
 * world and local forms. ITransform combines all three and also exposes the Unity Transform.
 */
using UnityEngine;

namespace Fenratro.Features
{
    public interface IPosition
    {
        Vector3 Position { get; set; }
        Vector3 LocalPosition { get; set; }
    }

    public interface IRotation
    {
        Quaternion Rotation { get; set; }
        Quaternion LocalRotation { get; set; }
    }

    public interface IScale
    {
        Vector3 Scale { get; set; }
    }

    public interface ITransform : IPosition, IRotation, IScale
    {
        Transform Transform { get; }
    }
}
