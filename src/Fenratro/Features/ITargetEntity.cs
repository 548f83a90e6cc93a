/*
 * Something the player can target. It exposes its entity, position data and a map from click type
 * to action, and Description is its only settable member.
 */
using System.Collections.Generic;

using Artemis;

using UnityEngine;

using Fenratro.Data;
using Fenratro.Utility;

namespace Fenratro.Features
{
    public interface ITargetEntity
    {
        string Name { get; }
        Dictionary<MouseClickType, ITargetAction> ActionList { get; }

        Entity GetEntity();

        Vector3 Position { get; }
        float Height { get; }
        Vector3 TopPoint { get; }

        string Description { get; set; }
    }
}
