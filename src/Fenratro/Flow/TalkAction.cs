/*
 * Opens dialogue by sending a TalkEventArgs through Game.Event, with a callback into the action's
 * OnComplete. TalkAction resolves the talk from the graph's NPC entity and binds that entity into
 * the condition and action graphs of the talk items. Through GetValue it also pauses the NPC's
 * scheduler and moves the NPC FSM through TALK and TALKEND. MovieTalkAction only looks the talk up
 * by id and sends it without an entity.
 */
using System;

using UnityEngine;

using Artemis;
using BehaviourMachine;

using Fenratro.Data;
using Fenratro.Events;
using Fenratro.FSM.NPC;
using Fenratro.Utility;
using Fenratro.Features;

using MoreLinq;

namespace Fenratro.Flow
{
    [Description("動作/對話/NPC 對話 (可排程)")]
	public class TalkAction : GameAction, IRunnable
    {
        [Newtonsoft.Json.JsonIgnore]
        public Action Completed { get; set; }

        [InputField("對話 ID (不填表示開啟 NPC 預設對話)")]
        public string talkId;

        /// <summary>
        /// With no talkId the NPC's own TalkItem is used; otherwise the id is looked up in
        /// Game.Data. Returns null when the graph has no entity with an NpcItem or when no talk is
        /// found.
        /// </summary>
        protected virtual NpcTalkItem GetTalkItem()
        {
            Entity entity = Graph?.GetVariable<Entity>();
            NpcItem npc = entity?.GetComponent<NpcObjectComponent>()?.Npc;
            if (npc == null) return null;

            NpcTalkItem target = null;
            if (string.IsNullOrEmpty(talkId))
            {
                target = npc.TalkItem;
            }
            else
            {
                target = Game.Data.Get<NpcTalkItem>(talkId);
            }

            if (target == null) return null;

            var list = target.GetAllTalkItem();

            // Each Condition and Action graph from GetAllTalkItem gets its Entity variable set to
            // this NPC, and the variable is added when missing.
            foreach (var v in list)
            {
                if (v.Condition != null)
                {
                    var entityVar = v.Condition.AddVariableIfNotFound<Entity>();
                    entityVar.SetValue(entity);
                }
                if (v.Action != null)
                {
                    var entityVar = v.Action.AddVariableIfNotFound<Entity>();
                    entityVar.SetValue(entity);
                }

            }

            return target;
        }

        public override bool GetValue()
        {
            NpcTalkItem item = GetTalkItem();

            if (item != null)
            {
                Entity entity = Graph?.GetVariable<Entity>();
                NPCStateMachine fsm = entity?.GetComponent<NPCStateMachine>();
                NpcObjectComponent component = entity?.GetComponent<NpcObjectComponent>();
                //異常，沒有component那就讓對話直接接續下去
                if (component == null) { } else { 
                    // NPC 暫停後續排程
                    component.PauseScheduler();
                }
                
                // The TALK event and the TalkEnd hookup are queued on the frame updater rather
                // than run inline. Completed is replaced by TalkEnd there, so when the talk calls
                // OnComplete the NPC FSM receives TALKEND.
                Game.Updater.Frame.RunOnce(() => {
                    if (fsm != null)
                    {
                        fsm.SendEvent("TALK");
                        Completed = TalkEnd;
                    }
                });
                
                Game.Event.Send(new TalkEventArgs
                {
                    TalkItem = item,
                    CallBack = OnComplete,
                    TargetEntity = entity
                }, buffered: false);
            }
            else
            {
                Logger.LogWarning($"NPC 無對話資料或找不到編號為 {talkId} 的對話 !!");
            }

            // The base result is returned whether or not a talk was sent; the talk itself finishes
            // later through the callback.
            return base.GetValue();
        }

        /// <summary>
        /// Returns the first quest whose Id is not in the player's quest set for its CurrentType,
        /// or null for a null or empty list.
        /// </summary>
        private QuestItem GetUnfinishedQuest(System.Collections.Generic.List<QuestItem> quest)
        {
            if (quest == null || quest.Count == 0) return null;

            foreach (QuestItem item in quest)
            {
                if (Game.PlayData.Quest[item.CurrentType].Contains(item.Id) == false)
                {
                    return item;
                }
            }

            return null;
        }

        private void TalkEnd()
        {
            Entity entity = Graph?.GetVariable<Entity>();
            NPCStateMachine fsm = entity?.GetComponent<NPCStateMachine>();
            if (fsm == null)
            {
                return;
            }
            fsm.SendEvent("TALKEND");
        }

        /// <summary>
        /// Unlike GetValue, Start neither pauses the scheduler nor sends TALK. When no talk is
        /// found it completes at once, so the running step still ends.
        /// </summary>
        public void Start()
        {
            NpcTalkItem item = GetTalkItem();

            if (item != null)
            {
                Entity entity = Graph?.GetVariable<Entity>();
                Game.Event.Send(new TalkEventArgs
                {
                    TalkItem = item,
                    CallBack = OnComplete,
                    TargetEntity = entity
                }, buffered: false);
            }
            else
            {
                Logger.LogWarning($"NPC 無對話資料或找不到編號為 {talkId} 的對話 !!");
                OnComplete();
            }
        }

        public void Stop()
        {
            //強制離開且不刪除排程
            Game.UI.Close<Fenratro.UI.UITalk>();
        }

        /// <summary>
        /// Completed is cleared after it is invoked, so each handler assigned to it runs at most
        /// once; the TalkEnd set in GetValue is used up this way.
        /// </summary>
        public void OnComplete()
        {
            Completed?.Invoke();
            Completed = null;
        }

        public override string ToString()
        {
            return "開啟 NPC 對話" + (talkId ?? string.Empty);
        }

        /// <summary>
        /// Pause and Resume do nothing, so a running talk stays open.
        /// </summary>
        public void Pause() { }

        public void Resume() { }
    }

    [Description("動作/對話/Movie對話 (可排程)")]
    public class MovieTalkAction : GameAction ,IRunnable
    {
        public Action Completed { get; set; }

        [InputField("對話 ID")]
        public string talkId;

        public void OnComplete()
        {
            Completed?.Invoke();
        }

        public void Pause()
        {  }

        public void Resume()
        {  }

        public void Start()
        {
            //拿對話內容
            NpcTalkItem item = GetTalkItem();

            if (item != null)
            {
                // Movie talks carry no TargetEntity.
                Game.Event.Send(new TalkEventArgs
                {
                    TalkItem = item,
                    CallBack = OnComplete
                }, buffered: false);
            }
            else
            {
                Logger.LogWarning($"NPC 無對話資料或找不到編號為 {talkId} 的對話 !!");
                OnComplete();
            }
        }

        //找NPC對話內容
        private NpcTalkItem GetTalkItem()
        {
            //if id是空的
            if (string.IsNullOrEmpty(talkId))
            {
                return null;
            }

            NpcTalkItem target = Game.Data.Get<NpcTalkItem>(talkId);

            if (target == null) return null;

            return target;
        }

        public void Stop()
        {   }

        public override string ToString()
        {
            return "Movie對話 " + (talkId ?? string.Empty);
        }
    }

}
