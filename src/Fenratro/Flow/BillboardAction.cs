/*
 * Shows a dialogue bubble over an NPC or the player by attaching or refreshing a
 * DialogBillBoardComponent on its entity. BillboardAction.GetValue does the showing and returns
 * true only when the bubble was actually set. ShowBillboardAction wraps it as a runnable step: it
 * waits out the duration on a Timer before raising Completed, and goes straight to Completed when
 * nothing could be shown. Its Pause removes the bubble, and its Resume calls Start again.
 */
using System;

using UnityEngine;

using Artemis;

using Fenratro.Data;
using Fenratro.FSM.Main;
using Fenratro.Features;

namespace Fenratro.Flow
{
    [Description("動作/對話/顯示對話框 (不可排程)")]
    public class BillboardAction : GameAction
    {
        [InputField("對話 ID")]
        public string talkId;
        [InputField("持續時間 (0 = 不消失)")]
        public float duration;
        [InputField("NpcId")]
        public string npcId;

        public override bool GetValue()
        {
            if (!Application.isPlaying) return false;

            NpcTalkItem talkItem = Game.Data.Get<NpcTalkItem>(talkId);
            // When no NpcTalkItem has this id, the id string itself is shown as the text.
            string text = talkItem == null ? talkId : talkItem.Message;

            Entity entity = GetEntity(npcId);
            if (entity == null)
            {
                return false;
            }
            // An id matching GameConfig.PlayerTag, ignoring case, is checked through the player
            // FSM's object. Any other id needs an active NpcObjectComponent object.
            if (!npcId.Equals(GameConfig.PlayerTag, StringComparison.OrdinalIgnoreCase))
            {
                GameObject go = entity.GetComponent<NpcObjectComponent>()?.Object;
                if (go == null || !go.activeSelf)
                {
                    return false;
                }
            }
            else
            {
                GameObject go = Game.PlayerFSM.Player;
                if (go == null || !go.activeSelf)
                {
                    return false;
                }
            }
            var state = Game.FSM.enabledState;
            // Bubbles are only shown while the main FSM is in InGame or Performance.
            if (!(state is InGame || state is Performance))
            {
                return false;
            }

            DialogBillBoardComponent c = entity.GetComponent<DialogBillBoardComponent>();
            // An existing bubble is reused: its text is replaced and ReStart(duration) restarts
            // it, rather than a second component being added.
            if (c != null)
            {
                c.Text = text;
                c.ReStart(duration);
            }
            else
            {
                var newComponent = new DialogBillBoardComponent(duration) { Text = text };
                entity.AddComponent<DialogBillBoardComponent>(newComponent);
            }

            return true;
        }

        public override string ToString()
        {
            return $"顯示對話框 (不可排程)  {talkId}";
        }
    }
    
    [Description("排程/顯示對話框 (可排程)")]
    public class ShowBillboardAction : BillboardAction, IRunnable
    {
        [Newtonsoft.Json.JsonIgnore]
        public Action Completed { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        private Fenratro.Utility.Timer timer;

        public void Start()
        {
            bool isGetValue = GetValue();

            if (isGetValue)
            {
                // The wait uses the same duration that was passed to the bubble.
                timer = new Fenratro.Utility.Timer(duration, OnComplete);
                timer.Start();
            }
            else
            {
                OnComplete();
            }

        }

        public void OnComplete()
        {
            Completed?.Invoke();
        }

        public void Stop()
        {
            timer.Stop();
            // Stop cancels the wait and removes the bubble if the entity still has one.
            var c = GetComponent(out Entity entity);
            if (c != null)
            {
                entity.RemoveComponent<DialogBillBoardComponent>();
            }
        }

        private DialogBillBoardComponent GetComponent(out Entity e)
        {
            e = GetEntity(npcId);
            if (e == null)
            {
                return null;
            }
            return e.GetComponent<DialogBillBoardComponent>();
        }

        public override string ToString()
        {
            return $"顯示對話框 (可排程)  {talkId}";
        }

        /// <summary>
        /// The component type to remove is looked up from the runtime type of c through the Artemis
        /// ComponentTypeManager.
        /// </summary>
        public void Pause()
        {
            timer.Pause();
            // 需要刪除掉，因為有更改訊息框位置
            var c = GetComponent(out Entity entity);
            if (c != null)
            {
                var t = Artemis.Manager.ComponentTypeManager.GetTypeFor(c.GetType());
                entity.RemoveComponent(t);
            }
        }
        public void Resume()
        {
            // Start re-runs GetValue and a new Timer of the full duration, so remaining time is
            // not kept. With duration 5 and a pause after 3 seconds, Completed comes 5 seconds
            // after Resume, not 2.
            Start();
        }
    }
}
