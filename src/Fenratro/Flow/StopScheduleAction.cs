
/*
 * Stops an NPC's running schedule, if it has one, and sets its default schedule id to an empty
 * string. Returns false when the game is not playing or no entity matches npcId.
 */
using Artemis;

using Fenratro.Utility;
using Fenratro.Features;

namespace Fenratro.Flow
{
    [Description("動作/排程/停止排程")]
    public class StopScheduleAction : GameAction
    {
        [InputField("NPC 編號")]
        public string npcId;

        public override bool GetValue()
        {
            if (!UnityEngine.Application.isPlaying) return false;

            Entity entity = GetEntity(npcId);
            if (entity == null) return false;

            SchedulerComponent c = entity.GetComponent<SchedulerComponent>();
            if (c != null)
            {
                c.Stop();
            }

            var npcComponent = entity.GetComponent<NpcObjectComponent>();
            npcComponent.Npc.DefScheduleId = string.Empty;

            return base.GetValue();
        }

    }

}
