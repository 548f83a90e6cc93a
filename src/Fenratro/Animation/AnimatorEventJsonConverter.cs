/*
 * Gives the inherited JSON converter the three concrete node types it may create when reading
 * AnimatorEventNode values.
 */
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Animation
{
    [System.Obsolete("已經被 ObjectJsonConverter 取代")]
    public class AnimatorEventJsonConverter : InheritedClassJsonConverter<AnimatorEventNode>
    {
        private static readonly System.Type[] convertibleType = new System.Type[]
        {
            typeof (DebugEventNode),
            typeof (AudioEventNode),
            typeof (EffectEventNode),
        };

        protected override System.Type[] GetClassTypes()
        {
            return convertibleType;
        }
    }
}
