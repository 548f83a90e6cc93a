/*
 * Copies entity state to and from EntitySaveData. Save records the fields of PositionComponent,
 * NpcObjectComponent and SchedulerComponent together with their type names. Load restores each
 * section only when its type name was recorded. A missing PositionComponent is created during
 * Load, while the NPC and scheduler sections are skipped for entities that lack those components.
 */
using Artemis;
using Artemis.Interface;
using Fenratro.Data;

namespace Fenratro.Features
{
    public static class Extensions
    {
        public static EntitySaveData Save(this Entity entity, GameData playData)
        {
            if (entity == null)
            {
                return null;
            }
            EntitySaveData data = new EntitySaveData();
            if (entity.HasComponent<PositionComponent>())
            {
                PositionComponent pos_comp = entity.GetComponent<PositionComponent>();
                data.components.Add(pos_comp.GetType().FullName);
                data.position = pos_comp.Position;
                data.forward = pos_comp.Forward;
            }
            if (entity.HasComponent<NpcObjectComponent>())
            {
                NpcObjectComponent npc_comp = entity.GetComponent<NpcObjectComponent>();
                data.components.Add(npc_comp.GetType().FullName);
                // The NPC's flag dictionary is stored by reference, so it is shared with the save
                // data rather than copied.
                data.flag = npc_comp.Npc.Flag;
                data.IsRemove = npc_comp.isRemove;
                data.npcdata.Add("TalkID",npc_comp.Npc.TalkID);
                data.npcdata.Add("DefaultAnimation", npc_comp.Npc.DefaultAnimation);
                data.npcdata.Add("DefScheduleId", npc_comp.Npc.DefScheduleId);
                // The status enum is stored as its integer text and parsed back to NpcStatus in
                // Load.
                data.npcdata.Add("CurrentStatus", ((int)npc_comp.Npc.CurrentStatus).ToString());
            }
            if (entity.HasComponent<SchedulerComponent>())
            {
                SchedulerComponent schedule_comp = entity.GetComponent<SchedulerComponent>();
                data.components.Add(schedule_comp.GetType().FullName);
                data.scheduler.Add("SchedulerId", schedule_comp.SchedulerId);
                data.scheduler.Add("NextIndex", schedule_comp.NextIndex.ToString());
                data.scheduler.Add("NodeGUID", schedule_comp.NodeGUID);
            }
            return data;
        }

        public static void Load(this Entity entity, EntitySaveData data)
        {
            if (entity == null)
            {
                return;
            }
            if (data.components.Contains(typeof(PositionComponent).FullName))
            {
                // Unlike the NPC and scheduler sections, position is always restored, because
                // FindComponent adds a new PositionComponent when there is none.
                PositionComponent pos_comp =  entity.FindComponent<PositionComponent>();
                pos_comp.Position = data.position;
                pos_comp.Forward = data.forward;
            }
            NpcObjectComponent npc_comp = null;
            if (data.components.Contains(typeof(NpcObjectComponent).FullName) && entity.HasComponent<NpcObjectComponent>())
            {
                npc_comp = entity.GetComponent<NpcObjectComponent>();
                npc_comp.Npc.Flag = data.flag;
                npc_comp.isRemove = data.IsRemove;
                if (data.npcdata.ContainsKey("TalkID"))
                {
                    // The talk id is applied only if the data table still has that item; otherwise
                    // the NPC keeps its current talk.
                    NpcTalkItem talk_item = Game.Data.Get<NpcTalkItem>(data.npcdata["TalkID"]);
                    if (talk_item != null)
                    {
                        npc_comp.Npc.TalkID = talk_item.Id;
                        npc_comp.Npc.TalkItem = talk_item;
                    }
                }
                if (data.npcdata.ContainsKey("DefaultAnimation"))
                {
                    npc_comp.Npc.DefaultAnimation = data.npcdata["DefaultAnimation"];
                }
                if (data.npcdata.ContainsKey("DefScheduleId"))
                {
                    npc_comp.Npc.DefScheduleId = data.npcdata["DefScheduleId"];
                }
                if (data.npcdata.ContainsKey("CurrentStatus"))
                {
                    // int.Parse throws a FormatException if the stored text is not a number.
                    npc_comp.Npc.CurrentStatus = (NpcStatus)(int.Parse(data.npcdata["CurrentStatus"]));
                }
            }
            if (data.components.Contains(typeof(SchedulerComponent).FullName) && entity.HasComponent<SchedulerComponent>())
            {
                SchedulerComponent schedule_comp = entity.GetComponent<SchedulerComponent>();
                string key = "SchedulerId";
                if (data.scheduler.ContainsKey(key))
                {
                    schedule_comp.SchedulerId = data.scheduler[key];
                }
                key = "NextIndex";
                if (data.scheduler.ContainsKey(key))
                {
                    int index = 0;
                    // If TryParse fails, index stays 0, so NextIndex restarts from the first
                    // entry.
                    int.TryParse(data.scheduler[key],out index);
                    schedule_comp.NextIndex = index;
                }
                key = "NodeGUID";
                if (data.scheduler.ContainsKey(key))
                {
                    schedule_comp.NodeGUID = data.scheduler[key];
                }
            }
        }

        /// <summary>
        /// Returns the existing component, or adds a new default-constructed one to the entity and
        /// returns it.
        /// </summary>
        private static T FindComponent<T>(this Entity entity) where T :class ,IComponent , new()
        {
            T result;
            if (entity.HasComponent<T>())
            {
                result = entity.GetComponent<T>();
            }
            else
            {
                result = new T();
                entity.AddComponent<T>(result);
            }
            return result;
        }
    }
}
