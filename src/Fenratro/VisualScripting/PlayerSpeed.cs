/*
 * Declares one private float field and no behavior of its own.
 */
using Fenratro.Features;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    [NodeAttribute("玩家速度")]
    public class PlayerSpeed : MonoBehaviour
    {
        private float orignalSpeed;
    }
}
