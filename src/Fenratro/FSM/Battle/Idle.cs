/*
 * Runs the battle state in which the current unit picks its next action. A human player sees a
 * path preview that follows the cursor, while an AI unit gets a decision evaluated asynchronously.
 * On enable the state centres the camera, sends FINISHED for a unit with no AP or HP, rebuilds the
 * navmesh around all units, and then hands control to the AI routine or the UI. Each raycast
 * change samples the navmesh, clamps the path to the unit's move range, focuses units near the
 * path end and previews the AP cost. Confirming a point fills the Move state's path, deducts AP
 * and sends MOVE.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Fenratro.Components;
using Fenratro.Controller;
using Fenratro.Data;
using UnityEngine;
using UnityEngine.AI;
using Fenratro.Battle;
using Fenratro.UI;
using Fenratro.Utility;

namespace Fenratro.FSM.Battle
{
    /// <summary>
    /// 選擇角色
    /// </summary>
    public class Idle : MouseInteractiveState
    {
        /// <summary>
        /// AP cost currently shown in the preview. A new estimate is pushed to the UI only when it
        /// differs from this value, and losing the raycast resets it to 0 so the next preview is
        /// always sent.
        /// </summary>
        private int movingCost;
        /// <summary>
        /// Reused by every NavMesh.CalculatePath call in this state. It is created in Awake, which
        /// runs before OnEnable and any raycast callback.
        /// </summary>
        private NavMeshPath path;
        /// <summary>
        /// Snapshot of the clamped preview path handed to fsm.line, so the drawn line does not
        /// change when clampedPath is reused.
        /// </summary>
        private Vector3[] line;
        /// <summary>
        /// Working buffer shared by the preview and the action code: it is cleared, filled with the
        /// path corners, then clamped to the unit's MaxMoveRange.
        /// </summary>
        private List<Vector3> clampedPath = new List<Vector3>(20);

        [SerializeField]
        private GameObject projector = default;

        [SerializeField]
        private LineRenderer lineRenderer = default;

        [SerializeField]
        private float highlightDistanceFactor = 1.5f;

        [SerializeField]
        private float sleepTime = 0.5f;

        /// <summary>
        /// Rebuilt on each enable with radius Radius × highlightDistanceFactor; for example, unit
        /// radius 0.5 with the default factor 1.5 gives 0.75.
        /// </summary>
        private CircleSelector selector;
        /// <summary>
        /// First unit collected near the preview path end, shown by OnKeyUp; null when nothing is
        /// near or no path was found.
        /// </summary>
        private BattleUnit selectUnit;

        private void Awake()
        {
            path = new NavMeshPath();
        }

        private void SetLineActive(bool active)
        {
            // The line is toggled only when its state differs, and for AI turns it is always
            // forced off. If fsm.line is null, the comparison is true but both calls are skipped
            // by the null-conditional.
            if (fsm.line?.gameObject.activeSelf != active)
            {
                active = fsm.IsAI ? false : active;
                fsm.line?.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Re-sends the cached movingCost whenever the indicator is switched on, so the preview
        /// matches the last computed path.
        /// </summary>
        protected override void IndicatortActive(bool active)
        {
            base.IndicatortActive(active);
            if (active)
            {
                fsm.ui.OnPreviewUsePoint(movingCost);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            var unit = fsm.Controller.Current;
            fsm.CameraPos(unit.Position);

            // A lost battle stops setup here, before skill events, the line and the UI are
            // touched.
            if (fsm.Controller.CheckLose())
            {
                return;
            }

            fsm.ui.AddSkillDeslectEvent();

            SetLineActive(true);
            fsm.line.SetDestinationSize(fsm.CurrentUnit.Radius * 2f);

            // This runs after the line is activated; the unit skips selection entirely and
            // FINISHED is sent.
            if (unit.AP == 0 || unit.HP <= 0)
            {
                SendEvent("FINISHED");
                return;
            }

            // The navmesh must be rebuilt before any path query below or in the raycast callbacks.
            GetComponent<BattleNavMeshUpdater>().Build(fsm.Controller.Unit, unit);

            selector = new CircleSelector() { MaxRadius = fsm.Controller.Current.Radius * highlightDistanceFactor };

            if (fsm.IsAI)
            {
                RunAI2(unit);
            }
            else
            {
                fsm.ui.OptionInteractable(true);
                fsm.ui.Enter(this);
            }
        }

        /// <summary>
        /// Waits 0.1 real-time seconds, returns to the main thread, then rechecks AP because it may
        /// have changed during the wait. Any Decision value not handled in the switch sends no
        /// event.
        /// </summary>
        async void RunAI2(BattleUnit current)
        {
            await new WaitForSecondsRealtime(0.1f);
            await AsyncTools.ToMainThread();
            
            if (current.AP == 0)
            {
                SendEvent("FINISHED");
                return;
            }
            // The controller flag picks the shared FSM AI over the unit's own AI.
            var ai = fsm.Controller.isUseOldAI ? fsm.AI : current.AI;
            Decision decision = ai.Evaluate();
            Logger.Log($"{Time.frameCount} : {current} AI 決策為 {decision}");
            switch (decision)
            {
                case Decision.Attack:
                    fsm.PrepareUseSkill(ai.DecisionSkill);
                    break;
                case Decision.Move:
                    // Move decisions reuse the same pathfinding and AP logic as a player click.
                    OnAction(ai.DecisionPosition);
                    break;
                case Decision.UseItem:
                    SendEvent("AI_USE_ITEM");
                    break;
                case Decision.Rest:
                    SendEvent("FINISHED");
                    break;
            }
        }

        /// <summary>
        /// Undoes OnEnable: hides the line, removes the skill deselect event, disables the options
        /// and clears focus on every unit.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            SetLineActive(false);
            fsm.ui.RemoveSkillDeslectEvent();
            fsm.ui.OptionInteractable(false);
            fsm.Controller.Unit.ForEach(unit => unit.OnSelecterLeave());
        }

        /// <summary>
        /// During AI turns the base per-frame handling is skipped, so cursor raycasts never reach
        /// this state.
        /// </summary>
        protected override void Update()
        {
            if (fsm.IsAI)
            {
                return;
            }
            base.Update();
        }

        protected override void OnRaycastChange(Vector3 point)
        {
            base.OnRaycastChange(point);
            var unit = fsm.Controller.Current;
            // With no AP left the preview is hidden, and neither a path nor a cost is computed.
            if (unit.AP <= 0)
            {
                SetLineActive(false);
                return;
            }

            SetLineActive(true);
            // The sample radius is twice the highlight radius; radius 0.5 with factor 1.5 searches
            // 1.5 units around the cursor.
            if (NavMesh.SamplePosition(point, out var hit, fsm.Controller.Current.Radius * highlightDistanceFactor * 2, BattleController.AreaMask)
                && NavMesh.CalculatePath(unit.Position, hit.position, BattleController.AreaMask, path))
            {
                clampedPath.Clear();
                clampedPath.AddRange(path.corners);
                // Calculate the total length of the path（計算消費AP）
                if (clampedPath.Magnitude() > unit.MaxMoveRange)
                {
                    // Only paths longer than the unit's MaxMoveRange are passed to ClampMagnitude.
                    clampedPath.ClampMagnitude(unit.MaxMoveRange);
                }
                // Because the path.corners values have been clamped, before its value canges.
                // Cache the point.
                line = clampedPath.ToArray();
                fsm.line.line = line;
            }
            else
            {
                // Same cleanup as losing the raycast, plus clearing the selected unit so OnKeyUp
                // shows nothing stale.
                OnRaycastLost();
                selectUnit = null;
                return;
            }

            // Clears the previous focus before refocusing, so only units near the current path end
            // stay highlighted.
            fsm.Controller.Unit.ForEach(unit => unit.OnSelecterLeave());
            // The path end is passed as both arguments. Collect writes into the 10-slot result
            // buffer and returns the count; the first entry becomes selectUnit.
            int num = selector.Collect(clampedPath.Last(), clampedPath.Last(), fsm.Controller.Unit, result);
            if (num > 0)
            {
                for (int i = 0; i < num; i++)
                {
                    result[i].OnFocus();
                }
                selectUnit = result[0];
            }
            else
            {
                selectUnit = null;
            }

            // The cost rounds up: a path of 3.2 with MoveRangePerAP 1.5 gives 3.2 / 1.5 ≈ 2.13,
            // which becomes 3 AP.
            int indicatorUsePoint = Mathf.CeilToInt(clampedPath.Magnitude() / unit.MoveRangePerAP);
            if (indicatorUsePoint != movingCost)
            {
                movingCost = indicatorUsePoint;
                fsm.ui.OnPreviewUsePoint(indicatorUsePoint);
            }
            UpdateUnitDistance(point, indicatorUsePoint);
        }

        protected override void OnRaycastHit()
        {
            SetLineActive(true);
        }

        protected override void OnRaycastLost()
        {
            SetLineActive(false);
            movingCost = 0;
            fsm.ui.OnCancelPreview();
            fsm.Controller.Unit.ForEach(unit => unit.OnSelecterLeave());
        }

        /// <summary>
        /// Only player clicks are handled here; AI moves call OnAction(Vector3) directly from
        /// RunAI2.
        /// </summary>
        protected override void OnAction(RaycastHit hit)
        {
            if (fsm.IsAI)
            {
                return;
            }

            OnAction(hit.point);
        }

        /// <summary>
        /// First samples within the unit's diameter plus 0.1 (radius 0.5 gives 1.1) and requires a
        /// complete path longer than 0.1. Otherwise it samples within the battle config radius and
        /// accepts any path CalculatePath returns.
        /// </summary>
        protected void OnAction(Vector3 position)
        {
            var unit = fsm.Controller.Current;
            if (unit.AP <= 0)
            {
                return;
            }
            Debug.DrawLine(position, position + Vector3.up * 2, Color.red, 5);
            if (NavMesh.SamplePosition(position, out NavMeshHit hit, unit.Radius * 2 + 0.1f, BattleController.AreaMask))
            {
                // The length check rejects targets essentially on top of the unit.
                if (NavMesh.CalculatePath(unit.Position, hit.position, BattleController.AreaMask, path) 
                    && path.status == NavMeshPathStatus.PathComplete 
                    && path.corners.Magnitude() > 0.1f)
                {
                    ActionImpl(path.corners, unit);
                }
                else
                {
                    ActionFailImpl(unit);
                }
            }
            else if (NavMesh.SamplePosition(position, out NavMeshHit hit3, fsm.Controller.Config.Radius, BattleController.AreaMask))
            {
                // This fallback does not check the path status, so a partial path is also acted
                // on.
                if (NavMesh.CalculatePath(unit.Position, hit3.position, BattleController.AreaMask, path))
                {
                    ActionImpl(path.corners, unit);
                }
                else
                {
                    ActionFailImpl(unit);
                }
            }
            else
            {
                ActionFailImpl(unit);
            }
        }

        /// <summary>
        /// Player-party units stay in Idle to pick again; any other unit sends FINISHED. The party
        /// check reads fsm.CurrentUnit, not the argument.
        /// </summary>
        private void ActionFailImpl(BattleUnit unit)
        {
            Logger.Log(unit + "找不到路徑"); 
            if (fsm.CurrentUnit.UnitParty != Party.Player)
            {
                SendEvent("FINISHED");
            }
        }

        /// <summary>
        /// A path longer than MaxMoveRange costs all remaining AP; otherwise the cost is
        /// ceil(length / MoveRangePerAP). For example, length 2 with 1.5 per AP costs 2.
        /// </summary>
        private void ActionImpl(Vector3[] corners, BattleUnit unit)
        {
            clampedPath.Clear();
            clampedPath.AddRange(corners);
            int ap = 0;
            if (clampedPath.Magnitude() > unit.MaxMoveRange)
            {
                // Clamping is applied only when the path has at least two points.
                if (clampedPath.Count >= 2)
                {
                    clampedPath.ClampMagnitude(unit.MaxMoveRange);
                }
                ap = unit.AP;
            }
            else
            {
                ap = Mathf.CeilToInt(clampedPath.Magnitude() / unit.MoveRangePerAP);
            }

            // This only prints a message; the steps below run either way.
            if (unit.AP < ap)
            {
                fsm.Controller.Print(unit, "MsgAPNotEnough", Array.Empty<object>());
            }

            // A path of one point or fewer sends FINISHED without spending AP.
            if (clampedPath.Count <= 1)
            {
                SendEvent("FINISHED");
                return;
            }

            fsm.line.line = clampedPath.ToArray();

            // When the controller's isLockAP is set, AP stays unchanged.
            if (!fsm.Controller.isLockAP)
            {
                unit.AP -= ap;
            }

            // Move reads this list in its OnEnable and clears it in OnDisable, so it has to be
            // filled before MOVE is sent.
            GetComponent<Move>().path.AddRange(clampedPath);

            SendEvent("MOVE");
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            base.OnKeyDown(e);

            switch (e.Key)
            {
                case Key.OpenInventory:
                case Key.DpadUp:
                    fsm.ui.OnItemUse();
                    break;
                case Key.OpenLearnedSkill:
                case Key.DpadDown:
                    fsm.ui.OnSkillClick();
                    break;
                case Key.Main:
                case Key.BattleRest:
                    fsm.Rest();
                    break;
                case Key.BattleWaiting:
                    fsm.Waiting();
                    break;
                case Key.DpadLeft:
                    fsm.ui.EnterTalent();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Releasing right mouse or Cancel shows info for the unit near the preview end, if there
        /// is one.
        /// </summary>
        public override void OnKeyUp(InputEventArgs e)
        {
            base.OnKeyUp(e);

            switch (e.Key)
            {
                case Key.MouseRight:
                case Key.Cancel:
                    if (selectUnit != null)
                    {
                        fsm.ui.SetUnitInfo(selectUnit);
                    }
                    break;
                default:
                    break;
            }
        }

        [SerializeField] private int areaMask = 1;
        /// <summary>
        /// Output buffer for selector.Collect, holding at most 10 units per query.
        /// </summary>
        private BattleUnit[] result = new BattleUnit[10];
    }
}
