/*
 * Shows a talk by ID. When the talk item exists, it closes all UI and sends a talk event;
 * otherwise it logs a warning. Either way it returns the base result.
 */
using Artemis;
using Artemis.Attributes;
using Fenratro.Events;
using System.ComponentModel;

namespace Fenratro.Flow
{
    /// <summary>
    /// 轉入對話
    /// </summary>
    [Description("動作/對話/顯示對話")]
    public class SetTalkIdAction : GameAction
    {
        [InputField("對話 ID")]
        public string talkId;

        public override bool GetValue()
        {
            if (!UnityEngine.Application.isPlaying) return false;
            Data.NpcTalkItem talkItem = Game.Data.Get<Data.NpcTalkItem>(talkId);
            if (talkItem != null)
            {
                Game.UI.CloseAll();
                Game.Event.Send(new TalkEventArgs() { TalkItem = talkItem }, true);
            }
            else
            {
                Logger.LogWarning($"找不到編號為 {talkId} 的對話 !!");
            }
            return base.GetValue();
        }

        /// <summary>
        /// Returns the graph's Entity variable, or null when the action belongs to no graph.
        /// </summary>
        private Entity GetGraphEntity()
        {
            if (Graph == null)
            {
                return null;
            }
            return Graph.GetVariable<Entity>();
        }

        public override string ToString()
        {
            return "對話 ID 為 " + (talkId ?? "NULL");
        }
    }
}
