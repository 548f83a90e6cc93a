/*
 * Scheduled runnable actions that turn or move an NPC, or the player. The turn action tweens the
 * NPC object's rotation, then copies its final forward into the entity's movement and position
 * components. MoveAction finds the entity and its state machine, converts position relative to the
 * graph's "Transform" variable, and lets each subclass send its own move event carrying
 * OnComplete. Start runs GetValue and completes at once when it fails, so a schedule does not wait
 * on a missing target. Resume restarts through Start.
 */
using Artemis;
using DG.Tweening;
using Fenratro;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.FSM;
using Fenratro.FSM.NPC;
using Fenratro.FSM.Player;
using Fenratro.Utility;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using UnityEngine;

namespace Fenratro.Flow
{
    [Description("排程/NPC 轉向")]
    public class NpcNavRotateAction : RunnableAction
    {
        [InputField("NPCID")]
        public string npcId;

        [InputField("方向")]
        public Vector3 vector;

        /// <summary>
        /// A value of -1 or below selects a duration derived from the turn angle.
        /// </summary>
        [JsonIgnore]
        public float time = -1f;

        public Entity entity;

        private DG.Tweening.Tween tween;

        protected GameObject obj;

        /// <summary>
        /// Returns the graph's "Transform" variable, or null when there is no graph.
        /// </summary>
        protected Transform GetMoviePoint()
        {
            Transform trans = null;
            if (Graph != null)
            {
                trans = (Transform)Graph.GetVariable("Transform");
            }
            return trans;
        }

        public override bool GetValue()
        {
            // An empty npcId takes the entity from the graph's Entity variable instead of looking
            // one up.
            entity = npcId.IsNullOrEmpty() ? Graph?.GetVariable<Entity>() : GetEntity(npcId);
            obj = entity?.GetComponent<NpcObjectComponent>()?.Object;
            if (obj == null)
            {
                return false;
            }
            var trans = GetMoviePoint();
            // With a movie point, vector is an Euler offset from its rotation; without one, it is
            // a world rotation.
            var rotation = trans != null ? trans.rotation * Quaternion.Euler(vector) : Quaternion.Euler(vector);
            // DeltaAngle gives the shortest signed yaw difference, in -180..180.
            float turn = Mathf.DeltaAngle(obj.transform.eulerAngles.y, rotation.eulerAngles.y);
            // With no explicit time, the duration is |turn|/180 seconds, a rate of 180 degrees per
            // second. For example, turning from 30 to 120 degrees gives 90/180 = 0.5 seconds.
            tween = obj.transform.DORotate(rotation.eulerAngles, time > 0 ? time : Mathf.Abs(turn) / 180f).OnComplete(OnComplete);
            return base.GetValue();
        }

        public override void Pause()
        {
            // Pausing freezes the tween where it is and syncs the components to that partial
            // facing.
            tween.Pause();
            SetPos();
        }

        private void SetPos()
        {
            if (entity != null)
            {
                if (obj == null)
                {
                    Logger.Log(entity.GetComponent<NpcObjectComponent>()?.Npc?.Id + "的物件不見了");
                    return;
                }
                var c = entity.GetBaseComponent<NpcAnimationComponent>();
                if (c != null)
                {
                    // LeaveTrun is set on the animation component whenever the facing is synced.
                    c.LeaveTrun = true;
                }

                var npcMove = entity.GetComponent<NpcMoveComponent>();
                if (npcMove != null)
                {
                    // The object's current forward is written into the movement and position
                    // components so they match its actual facing.
                    npcMove.Forward = obj.transform.forward;
                }

                var position = entity.GetComponent<PositionComponent>();
                if (position != null)
                {
                    position.Forward = obj.transform.forward;
                }
            }
        }

        public override void Resume()
        {
            this.Start();
        }

        public override void Start()
        {
            // When no object can be found, the action completes at once so the schedule can
            // continue.
            if (!GetValue())
            {
                OnComplete();
            }
        }

        public override void OnComplete()
        {
            // Components are synced before the base completion runs.
            SetPos();
            base.OnComplete();
        }

        public override void Stop()
        {
            // Jumps the tween to its final rotation.
            tween.Complete(false);
        }

        private void PlayTurnAnimation(Entity e, float turn)
        {
            e.GetBaseComponent<NpcAnimationComponent>().TurnLeft = turn;
        }

        public override string ToString()
        {
            return "將 NPC 轉向至 " + vector;
        }
    }

    public abstract class MoveAction : RunnableAction
    {
        /// <summary>
        /// Empty unless a subclass sets it before base.GetValue, as NpcMoveAction does from NpcID.
        /// </summary>
        [JsonIgnore]
        protected string id = string.Empty;

        [InputField("位置")]
        public Vector3 position;

        [JsonIgnore]
        protected FSM.GameStateMachine fsm;

        protected Entity e;

        protected abstract void SendEvent();

        public override bool GetValue()
        {
            if (!Application.isPlaying) return false;

            e = this.GetEntity(id);
            if (e == null) return false;

            // The entity's NPC state machine is tried first. If there is none and id is "Player"
            // in any case, the player state machine is used instead.
            fsm = e.GetComponent<NPCStateMachine>();

            if (id == null) return false;

            if (!fsm && id.Equals("Player", StringComparison.OrdinalIgnoreCase))
            {
                fsm = Game.PlayerFSM;
            }

            if (!fsm)
            {
                return false;
            }

            // Converts position to world space before the event carries it.
            RelativePosition();

            try
            {
                SendEvent();
            }
            catch (Exception ex)
            {
                // An exception from SendEvent is logged with the id, action type, NPC id and state
                // machine, then treated as failure, so Start completes the action.
                Logger.LogError(id + "    " + this.GetType().Name + " " + e?.GetComponent<NpcObjectComponent>()?.Npc?.Id + "   " + fsm + "   " + ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Caches the authored position on first use, so later runs transform the original offset
        /// and not the already converted point. For example, an offset of (0,0,2) under an
        /// unrotated transform at (10,0,0) gives (10,0,2) on every run.
        /// </summary>
        private Vector3? localPosition;

        /// <summary>
        /// 相對座標轉換
        /// </summary>
        private void RelativePosition()
        {
            var trans = (Transform) Graph?.GetVariable("Transform");
            if (trans != null)
            {
                if (localPosition == null) localPosition = position;
                var vector = trans.rotation * localPosition.Value;
                position = trans.position + vector;
            }
        }

        public override void Pause()
        {
            if (fsm)
            {
                // Pause ends the current move with FINISHED. Resume then starts over through
                // Start, which recomputes the target.
                fsm.SendEvent(BehaviourMachine.GlobalBlackboard.FINISHED);
            }
        }

        public override void Resume()
        {
            this.Start();
        }

        public override void Start()
        {
            if (!GetValue())
            {
                OnComplete();
            }
        }

        public override void Stop()
        {
            if (fsm)
            {
                fsm.SendEvent(BehaviourMachine.GlobalBlackboard.FINISHED);
            }
        }

        public override string ToString()
        {
            return "將 NPC id : " + id + "移動至 " + position;
        }
    }

    [Description("排程/NPC 巡路移動")]
    public class NpcNavMoveAction : MoveAction
    {
        [InputField("速度")]
        public float speed = 1f;

        protected override void SendEvent()
        {
            // The state machine gets the target, the speed and this action's OnComplete, so it can
            // report when the move is finished.
            fsm.SendEvent("GOINGTARGET", new MoveEventArgs { Target = position, Speed = speed, OnComplete = this.OnComplete });
        }
    }

    [Description("排程/NPC 移動")]
    public class NpcMoveAction : MoveAction
    {
        [InputField("NpcID")]
        public string NpcID;

        [InputField("速度")]
        public float speed = 1f;

        private NpcNavRotateAction rotateAction;

        public override bool GetValue()
        {
            // Copies the NPC ID into id before the base class resolves the entity and state
            // machine.
            id = NpcID;
            return base.GetValue();
        }

        private Vector3 GetVector()
        {
            var vector = Vector3.zero;
            if (fsm is NPCStateMachine npc)
            {
                vector = Quaternion.LookRotation(position - npc.Object.transform.position).eulerAngles;
            }
            else if (fsm is PlayerStateMachine player)
            {
                vector = Quaternion.LookRotation(position - player.Player.transform.position).eulerAngles;
            }

            return vector;
        }

        protected override void SendEvent()
        {
            // Uses the SCHEDULERMOVE event; the navigation subclass sends GOINGTARGET with the
            // same arguments.
            fsm.SendEvent("SCHEDULERMOVE", new MoveEventArgs { Target = position, Speed = speed, OnComplete = OnComplete });
        }
    }


}
