/*
 * Moves the current unit along the path that Idle fills. On enable it faces the target and chains
 * one DOTween raycast move per path segment, then raises BeginMove with the AP cost and distance.
 * When the sequence ends it raises EndMove, snaps the unit to the last point, checks the area,
 * notifies the other units, and picks the next event. The path is cleared on disable.
 */
using System.Collections.Generic;
using DG.Tweening;
using Fenratro.Battle;
using Fenratro.Components;
using Fenratro.Features;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.FSM.Battle
{
    /// <summary>
    /// 行動
    /// </summary>
    public class Move : BattleStateMachine.BattleState, BattleStateMachine.INextEvent
    {
        /// <summary>
        /// Point the unit turns toward as the move begins, with height ignored.
        /// </summary>
        public Vector3 target;
        public List<Vector3> path = new List<Vector3>();

        protected override void OnEnable()
        {
            base.OnEnable();

            var unit = fsm.Controller.Current;
            var next = target - unit.Object.transform.position;
            next.y = 0;
            unit.Object.transform.forward = next;

            MoveAlongPath(unit.Object.transform, path);

            var distance = path.Magnitude();
            // Same cost formula as Idle: length 4 with MoveRangePerAP 1.5 reports ceil(2.67) = 3
            // AP.
            var ap = Mathf.CeilToInt(distance / unit.MoveRangePerAP);
            unit.OnEvent(BattleEventType.BeginMove, ap, distance);

            var inventory = unit.Owner.GetBaseComponent<BattleAnimationComponent>();
            inventory.Walk = true;
        }

        protected override void OnDisable()
        {
            path.Clear();
            base.OnDisable();
        }

        private void Update()
        {
            fsm.cameraTarget.position = fsm.Controller.Current.Position;
        }

        private void MoveAlongPath(Transform t, List<Vector3> path)
        {
            // With fewer than two points no sequence starts, so OnMoveFinish never runs and no
            // next event is sent from here.
            if (path.Count < 2)
            {
                Logger.LogError("Move length must > 2 !!");
                return;
            }
            var seq = DOTween.Sequence();

            for (int i = 0; i < path.Count - 1; i++)
            {
                var dir = path[i + 1] - path[i];
                dir.y = 0;
                // The duration argument is the horizontal segment length times BattleMoveSpeed, so
                // every segment moves at the same speed.
                var tween = t.DORaycastMove(path[i + 1], fsm.Controller.GroundMask, dir.magnitude * GameConfig.BattleMoveSpeed)
                    .SetEase(DG.Tweening.Ease.Linear)
                    .OnStart(() =>
                    {
                        // The unit turns at the start of each segment; near-zero segments are
                        // skipped so it never faces a zero vector.
                        if (dir.magnitude > 0.01f)
                        {
                            dir.y = 0;
                            t.forward = dir.normalized;
                        }
                    });
                seq.Append(tween);
            }

            seq.OnComplete(OnMoveFinish);
            seq.Play();
        }

        private void OnMoveFinish()
        {
            var unit = fsm.Controller.Current;
            var component = unit.Owner.GetComponent<BattleAnimationComponent>();
            component.Walk = false;

            var distance = path.Magnitude();
            var ap = Mathf.CeilToInt(distance / unit.MoveRangePerAP);
            unit.OnEvent(BattleEventType.EndMove, ap, distance);

            if (path.Count > 0)
            {
                // Snaps the unit to the exact last path point after the tweens end.
                unit.Object.transform.position = path.Last();
            }

            fsm.Controller.CheckInArea(unit);

            // Every other unit receives OtherEndMove, and those in counter-attack range also
            // receive EnterCounterAttackRange.
            foreach (var item in fsm.Controller.Unit)
            {
                if (item != unit)
                {
                    item.OnEvent(BattleEventType.OtherEndMove, unit);
                    if (item.IsInCounterAttackRange(unit))
                    {
                        item.OnEvent(BattleEventType.EnterCounterAttackRange, unit);
                    }
                }
            }
            SendEvent(GetNextState());
        }

        private void OnDrawGizmos()
        {
            Gizmos.DrawWireSphere(target, 0.1f);
            if (path.Count >= 2)
            {
                Gizmos.color = Color.yellow;
                for (int i = 1; i < path.Count; i++)
                {
                    Gizmos.DrawLine(path[i - 1], path[i]);
                }
            }
        }
        
        /// <summary>
        /// Priority is ATTACK, then TALK, then CREATE, then FINISHED.
        /// </summary>
        public string GetNextState()
        {
            // 如果還沒迫擊
            if (fsm.Controller.HasUnprocessAttack)
            {
                return "ATTACK";
            }

            // 有隊友在旁邊要說話
            if (fsm.HasTalk)
            {
                return "TALK";
            }

            // 有新增怪物
            if (fsm.HasCreateInfo)
            {
                return "CREATE";
            }

            // 沒東西了
            return "FINISHED";
        }
    }
}
