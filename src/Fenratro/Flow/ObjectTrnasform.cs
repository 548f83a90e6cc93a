/*
 * Holds runnable steps that act on a scene object. ObjectTrnasform is an abstract base: on Start
 * it resolves a GameObject and entity for the chosen mode and creates a DOTween sequence whose
 * completion calls OnComplete. Derived classes supply SetPos, which runs on Pause and on
 * completion. FaceToPlayerAction turns an NPC toward or away from the player by handing a computed
 * rotation to an NpcNavRotateAction, and completes when that action does.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Artemis;
using Fenratro.UI;
using Fenratro.Data;
using Fenratro.Utility;
using Fenratro.Features;

namespace Fenratro.Flow
{
    public abstract class ObjectTrnasform : RunnableAction
    {
        [InputField("物件種類")]
        public ObjectMode mode;     //player、npc、camera

        [InputField("物件ID")]
        public string objectId;

        [InputField("持續時間")]
        public float duration;

        [JsonIgnore]
        protected GameObject gameObject;
        [JsonIgnore]
        protected Sequence sequence;
        [JsonIgnore]
        protected Entity entity;


        void SearchObject()
        {
            // Npc and EventBox look up the entity only once and keep it across Starts. Player
            // always re-reads the player-tag entity, and Camera sets no entity. Any other mode
            // leaves gameObject as it was.
            switch (mode)
            {
                case ObjectMode.Npc:
                case ObjectMode.EventBox:
                    if (entity == null)
                    {
                        entity = GetEntity(objectId);
                    }
                    gameObject = entity?.GetBaseComponent<ObjectComponent>()?.Object;
                    break;
                case ObjectMode.Camera:
                    gameObject = Game.CameraController.gameObject;
                    break;
                case ObjectMode.Player:
                    entity = GetEntity(GameConfig.PlayerTag);
                    gameObject = Game.PlayerFSM.Player;
                    break;
                default:
                    break;
            }

            // A new sequence is built on every Start; it auto-kills when done and routes its
            // completion to OnComplete.
            sequence = DOTween.Sequence()
                .SetAutoKill()
                .OnComplete(OnComplete);

        }

        protected abstract void SetPos();

        public override bool GetValue()
        {
            Start();
            return base.GetValue();
        }

        public override void Start()
        {
            SearchObject();
        }

        public override void Stop()
        {
            // Kill(true) completes the sequence first, so OnComplete, including SetPos, still
            // runs.
            sequence.Kill(true);
        }

        public override void Pause()
        {
            // SetPos is applied before the sequence is paused.
            SetPos();
            sequence.Pause();
        }

        public override void Resume()
        {
            sequence.Play();
        }

        public override void OnComplete()
        {
            SetPos();

            base.OnComplete();
        }

        /// <summary>
        /// Returns the graph variable named Transform, or null when the action has no graph.
        /// </summary>
        protected Transform GetMoviePoint()
        {
            Transform point = null;
            if (Graph != null)
            {
                point = (Transform)Graph.GetVariable("Transform");
            }
            
            return point;
        }

    }

    [Description("排程/面向or背對玩家")]
    public class FaceToPlayerAction : RunnableAction
    {
        [InputField("物件種類")]
        public ObjectMode mode;     //player、npc、camera

        [InputField("物件ID")]
        public string objectId;

        [InputField("持續時間")]
        public float duration;

        [JsonIgnore]
        protected Sequence sequence;
        [JsonIgnore]
        protected Entity entity;

        [InputField(" Face = 面向玩家, Back = 背對玩家", true)]
        public FaceType type;

        [JsonIgnore]
        private Vector3 _rotation;

        NpcNavRotateAction turnAction;

        public override void Start()
        {
            entity = GetEntity(objectId);
            // Only Npc mode is handled. A missing entity or any other mode raises Completed
            // immediately and skips the turn.
            if (entity == null || mode != ObjectMode.Npc)
            {
                Completed?.Invoke();
                return;
            }

            switch (mode)
            {
                case ObjectMode.Npc:
                    {
                        var posComponent = entity.GetComponent<PositionComponent>();
                        int num = 1;
                        if (type == FaceType.Back)
                        {
                            num = -1;
                        }

                        // Example: an NPC at (0,0,0) and the player at (0,0,5) give dirVec
                        // (0,0,5), so Face yields angles (0,0,0). Back negates the vector to
                        // (0,0,-5), which gives a yaw of 180.
                        var dirVec = Game.PlayerFSM.Player.transform.position - posComponent.Position;
                        _rotation = Quaternion.LookRotation(dirVec * num).eulerAngles;

                        // The turn runs over duration seconds, and its Completed is this action's
                        // OnComplete, so both finish together.
                        turnAction = new NpcNavRotateAction() { 
                            vector = _rotation ,  
                            npcId = objectId,
                            time = duration,
                            Completed = OnComplete
                        };
                        turnAction.Start();
                    }
                    break;
            }

        }

        public override bool GetValue()
        {
            Start();
            // GetValue always reports true, whether or not a turn was started.
            return true;
        }

        public override void Stop()
        {
            turnAction?.Stop();
        }

        public override void Pause()
        {
            turnAction?.Pause();
        }

        public override void Resume()
        {
            turnAction?.Resume();
        }
    }

}
