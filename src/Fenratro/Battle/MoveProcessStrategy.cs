/*
 * Carries out a movement skill. It loads three clips named after the skill with "a", "b" and "c"
 * suffixes, then checks the target point. The point must snap to the navmesh within 1 unit, must
 * not lie more than 1 unit from a water surface the linecast hits, and must be within the skill
 * range. Any failed check returns before costs are spent. After that it installs the clips as the
 * begin, loop and end cast states, spends AP and MP, faces the target, tweens the attacker there
 * while casting, and finally processes injured and dead units.
 */
using System.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AI;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Resource;
using Fenratro.Utility;

namespace Fenratro.Battle
{
    // 移動技
    public class MoveProcessStrategy : BattleProcessStrategy
    {
        /// <summary>
        /// Used as seconds per unit of distance: 10 units of horizontal distance give a 2-second
        /// move.
        /// </summary>
        private const float moveUnitPerSecond = 0.2f;

        public MoveProcessStrategy(BattleController controller, IDataProvider data, IResourceProvider resource) :
            base(controller, data, resource)
        {
        }

        public override async Task Process(AttackEventArgs e)
        {
            AnimationClip clip = resource.Load<AnimationClip>(GameConfig.NpcAnimationPath + e.Skill.AnimationName + "a.anim");
            AnimationClip clip2 = resource.Load<AnimationClip>(GameConfig.NpcAnimationPath + e.Skill.AnimationName + "b.anim");
            AnimationClip clip3 = resource.Load<AnimationClip>(GameConfig.NpcAnimationPath + e.Skill.AnimationName + "c.anim");
            
            BattleAnimationComponent component = e.Attacker.Owner.GetComponent<BattleAnimationComponent>();

            Vector3 point = e.Point;

            // point linecast
            bool hitWater = Physics.Linecast(point + Vector3.up * 10, point + Vector3.down, out var hit, 1 << LayerMask.NameToLayer("Water"));

            // The point snaps to the nearest navmesh position within 1 unit; a point with no such
            // position cancels the skill.
            if (NavMesh.SamplePosition(point, out var navHit, 1.0f, BattleController.AreaMask))
            {
                point = navHit.position;
            }
            else
            {
                Logger.Log(e?.Skill?.Name + "不在Mash距離內");
                return;
            }

            // Rejects snapped points more than 1 unit from the water surface, which keeps the
            // mover from landing under water.
            if (hitWater && Mathf.Abs(point.y - hit.point.y) > 1)
            {
                Logger.Log(e.Skill + "點 到水面之下 " + point);
                return;
            }

            // 若不在距離內則取消
            if (!e.Skill.Selector.RangeCast(e.Attacker.Position, e.Attacker.SkillRangeAdd, point, 0))
            {
                Logger.Log(e?.Skill?.Name + "不在距離內");
                return;
            }

            // Clips are keyed by state name, so the component plays them when Cast is toggled.
            component[BattleAnimationComponent.State.BeginCast.ToString()] = clip;
            component[BattleAnimationComponent.State.Cast.ToString()] = clip2;
            component[BattleAnimationComponent.State.EndCast.ToString()] = clip3;

            // 計算Ap
            ProcessSkillAPCost(e, false);
            ProcessSkillMPCost(e, false);

            // 朝目標角度
            e.Attacker.FaceTo(e.Point);

            // 蓄力動畫
            component.Cast = true;

            await clip.length;

            // 移動
            var time = e.Attacker.Position.HorizontalDistance(point) * moveUnitPerSecond;
            // The tween is not awaited. If the move takes longer than the loop clip, the end
            // animation starts before the attacker arrives.
            e.Attacker.Object.transform.DOMove(point, time);

            // 等待至移動完成
            await clip2.length;

            // 結束蓄力動畫
            component.Cast = false;

            await clip3.length;

            // Injury and death run only after all three clip waits have finished.
            ProcessInjured(e);

            ProcessDead(e);
        }
    }
}
