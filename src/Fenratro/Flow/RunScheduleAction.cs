/*
 * Starts a schedule graph on an NPC's SchedulerComponent. Graphs are parsed from
 * Config/Schedule/{scheduleId}.json and cached in a static dictionary. Every action with the same
 * id therefore shares one ScheduleGraph, whose variables are reset and rebound to the target
 * entity on each run.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;


using Artemis;

using Fenratro.Utility;
using Fenratro.Features;
using Fenratro.Data;
using Fenratro.FSM.Main;

namespace Fenratro.Flow
{
    [Description("動作/排程/執行排程")]
    public class RunScheduleAction : GameAction
    {
        [InputField("排程編號")]
        public string scheduleId;
        [InputField("NPC 編號")]
        public string npcId;

        [JsonIgnore]
        public ScheduleGraph schedule;

        public int NextIndex = -1;
        public string NodeGUID;

        public override bool GetValue()
        {
            if (!UnityEngine.Application.isPlaying) return false;

            Entity entity = GetEntity(npcId);
            if (entity == null) return false;

            if (schedule == null)
            {
                schedule = OnScheduleCreate();
            }
            if (schedule == null)
            {
                return false;
            }

            // Because the graph is shared, its variables are cleared and the Entity is set again,
            // so the graph is bound to this NPC and not to one bound by an earlier run.
            var variables = schedule.Variables;
            variables.Clear();
            var entityVar = schedule.AddVariableIfNotFound<Entity>();
            entityVar.SetValue(entity);

            // NextIndex, -1 by default, and NodeGUID are handed to the graph as its starting
            // point.
            schedule.StartIndex = NextIndex;
            schedule.StartGUID = NodeGUID;

            // An existing scheduler is stopped and reused rather than replaced.
            SchedulerComponent c = entity.GetComponent<SchedulerComponent>();
            if (c == null)
            {
                c = new SchedulerComponent(Game.Updater.Frame);
                entity.AddComponent(c);
            }
            else
            {
                // 重新開始排程
                c.Stop();
            }

            // ExecuteByGraph gets true as its second argument unless the main FSM is in InGame and
            // the NPC has a scene object.
            bool playerInGame = Game.FSM.enabledState is InGame
                && entity.GetComponent<NpcObjectComponent>().Object != null;

            c.ExecuteByGraph(schedule, playerInGame == false);

            return base.GetValue();
        }

        public override string ToString()
        {
            return $"{npcId} 執行排程 {scheduleId}";
        }

        private static Dictionary<string, ScheduleGraph> ScheduleGraphes;
        private ScheduleGraph OnScheduleCreate()
        {
            if (ScheduleGraphes == null)
            {
                ScheduleGraphes = new Dictionary<string, ScheduleGraph>();
            }
            if (ScheduleGraphes.ContainsKey(scheduleId))
            {
                return ScheduleGraphes[scheduleId];
            }
            var bytes = Game.Resource.LoadBytes($"Config/Schedule/{scheduleId}.json");
            // Failed loads are not cached, so the file is read again on the next run.
            if (bytes == null || bytes.Length == 0)
            {
                Logger.LogError($"找不到排程或排程資料為空 {scheduleId} !!");
                return null;
            }
            var json = System.Text.Encoding.UTF8.GetString(bytes);
            var newItem = new ScheduleGraph(scheduleId, json);
            ScheduleGraphes.Add(scheduleId, newItem);
            return newItem;
        }
    }

}
