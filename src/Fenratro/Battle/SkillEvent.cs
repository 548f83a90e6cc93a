/*
 * Serializable UnityEvent types that carry a skill node, or a unit and the skill it uses.
 */
using UnityEngine.Events;

using Fenratro.Data;
using System;

namespace Fenratro.Battle
{
    [Serializable]
    public class SkillEvent : UnityEvent<SkillNodeItem> { }

    [Serializable]
    public class UseSkillEvent : UnityEvent<BattleUnit, SkillNodeItem> { }
}
