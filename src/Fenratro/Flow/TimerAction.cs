/*
 * Defines RunnableAction, the base for steps that can start, stop, pause and resume and that
 * report their end through a Completed callback, plus two such steps. TimerAction waits delay
 * seconds on a Timer. WaitPlayerEnterAction attaches a child sphere trigger to the graph's NPC. It
 * completes when an object tagged Player enters or leaves that radius; pausing destroys the
 * trigger and resuming builds a new one.
 */
using System;


using Newtonsoft.Json;
using UnityEngine;
using Fenratro.Utility;
using Fenratro.Features;

namespace Fenratro.Flow
{
    public abstract class RunnableAction : GameAction, IRunnable
    {
        [JsonIgnore]
        public Action Completed { get; set; }
        public abstract void Start();

        public abstract void Stop();

        public abstract void Pause();

        public abstract void Resume();

        /// <summary>
        /// Derived steps call this when they finish; it forwards to Completed only when a handler
        /// is set.
        /// </summary>
        public virtual void OnComplete()
        {
            Completed?.Invoke();
        }

    }

    [Description("排程/等待 N 秒")]
    public class TimerAction : RunnableAction
    {
        [InputField("等待秒數")]
        public float delay;
        

        [JsonIgnore]
        private Timer t;

        public override void Pause()
        {
            t.Pause();
        }

        public override void Resume()
        {
            t.Resume();
        }

        public override void Start()
        {
            // Each Start creates a new Timer, so starting again restarts the full delay, whereas
            // Resume continues the paused Timer.
            t = new Timer(delay, OnComplete);
            t.Start();
        }

        public override void Stop()
        {
            t.Stop();
        }

        public override void OnComplete()
        {
            base.OnComplete();
        }

        public override string ToString()
        {
            return "等待 " + delay + " 秒";
        }
    }

    [Description("排程/等待玩家進入 或 離開")]
    public class WaitPlayerEnterAction : RunnableAction
    {
        [InputField("半徑")]
        public float radius = 5f;
        [InputField("打勾 = 離開, 不打勾 = 進入")]
        public bool isLeave;

        [JsonIgnore]
        GameObject go;

        public override void Start()
        {
            var Object = Graph.GetVariable<Artemis.Entity>().GetComponent<NpcObjectComponent>();
            if (Object != null && Object.Object)
            {
                // The trigger object is placed on the NPC layer and parented to the NPC at local
                // zero, so it follows the NPC.
                go = new GameObject("WaitPlayerEnterAction");
                go.transform.SetParent(Object.Object.transform);
                go.transform.localPosition = Vector3.zero;
                go.layer = LayerMask.NameToLayer("NPC");
                var trigger = go.AddComponent<Trigger>();
                // radius is set right after AddComponent and is read later, when Unity calls
                // Trigger.Start, so the collider gets this value.
                trigger.radius = radius;
                trigger.detectTag = "Player";
                // Leaving and entering both route to the same handler, which destroys the trigger
                // object and completes the step.
                if (isLeave)
                {
                    trigger.TriggerExit.AddListener(OnTriggerEnter);
                }
                else
                {
                    trigger.TriggerEnter.AddListener(OnTriggerEnter);
                }
            }
        }

        private void OnTriggerEnter(GameObject gameObject)
        {
            go.Destroy();
            OnComplete();
        }

        public override void Stop()
        {
            go.Destroy();
        }

        public override void Pause()
        {
            // Pausing discards the trigger, and Resume builds a new one through Start.
            Stop();
        }

        public override void Resume()
        {
            Start();
        }

        /// <summary>
        /// A sphere trigger that passes on the enter and exit of colliders whose tag equals
        /// detectTag to its two events.
        /// </summary>
        public class Trigger : MonoBehaviour
        {
            public float radius;
            public string detectTag;
            SphereCollider collider;

            public Events.GameObjectEvent TriggerEnter = new Events.GameObjectEvent();
            public Events.GameObjectEvent TriggerExit = new Events.GameObjectEvent();

            void Start()
            {
                // The collider is created here rather than when the component is added, so it uses
                // the radius assigned just after AddComponent.
                collider = gameObject.AddComponent<SphereCollider>();

                collider.radius = radius;
                collider.isTrigger = true;
            }

            void OnDestroy()
            {
                Destroy(collider);
            }

            void OnTriggerEnter(Collider other)
            {
                if (other.tag != detectTag)
                {
                    return;
                }
                TriggerEnter.Invoke(other.gameObject);
            }

            void OnTriggerExit(Collider other)
            {
                if (other.tag != detectTag)
                {
                    return;
                }
                TriggerExit.Invoke(other.gameObject);
            }
        }

    }
}
