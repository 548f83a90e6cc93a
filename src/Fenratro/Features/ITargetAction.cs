/*
 * An action offered on a target: a name, a default key, an icon, and a delegate that returns
 * object.
 */
using UnityEngine;

using Fenratro.Controller;

namespace Fenratro.Features
{
    public interface ITargetAction
    {
        string Name { get;}

        Key DefaultKey { get; }

        Sprite Icon { get; }

        System.Func<object> Action { get; }
    }
}
