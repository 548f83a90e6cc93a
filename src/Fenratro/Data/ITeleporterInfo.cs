/*
 * Teleport point with a settable availability flag and two MoveHere overloads.
 */
using UnityEngine;

namespace Fenratro.Data
{
    public interface ITeleporterInfo : IMapInfoBase
    {
        bool isAvailable { get; set; }

        void MoveHere(GameObject gameObject);

        void MoveHere();
    }
}
