/*
 * Contract for a unit's battle AI: it rates a status from enemy and ally sets, picks targets,
 * lists candidate points around a target within a (min, max) range, and returns a Decision from
 * Evaluate.
 */
using Fenratro.Data;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Battle
{
    public interface IBattleAI
    {
        Vector3 DecisionPosition { get; }

        ISkillNode DecisionSkill { get; }

        AIStatus GetStatus(IEnumerable<IBattleComponent> enemys,IEnumerable<IBattleComponent> allys);

        (float min, float max) GetAttackRange();

        IList<PointInfo> GetPositionInfo((float min, float max) range, IBattleComponent target,
           PointInfoModifyFunc infoModifyFunc = null);

        IBattleComponent GetTarget();

        IBattleComponent GetTarget(IEnumerable<IBattleComponent> enemys);

        Decision Evaluate();

        void OnEvent(BattleEventType type, params object[] args);
    }
}
