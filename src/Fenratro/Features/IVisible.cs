/*
 * A single read-write Visible flag for objects that can be shown or hidden.
 */
using Artemis.Interface;

using UnityEngine;

namespace Fenratro.Features
{
    public interface IVisible
    {
        bool Visible { get; set; }
    }
}
