/*
 * Opens the talk window for a dialogue request, turns the player toward the speaking entity, and
 * plays one of the NPC's normal voice lines unless it is asleep or dead.
 */
using System;
using Artemis;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.UI;
using Fenratro.Utility;

namespace Fenratro.Events
{
    /// <summary>
    /// 對話事件觸發
    /// </summary>
    public class TalkEventHandler : GlobalEventHandler<TalkEventArgs>
    {
        public TalkEventHandler(EventRouter router) : base(router)
        {
        }
        
        public override void OnEvent(TalkEventArgs e)
        {
            NpcTalkItem talkItem = e.TalkItem;
            if (talkItem == null)
            {
                // A request without talk data is ignored.
                return;
            }
            if(Game.UI.Get<UITalk>() != null)
            {
                // Only one talk window at a time; a request while one is open is dropped, callback
                // included.
                return;
            }

            var windowsUITalk = Game.UI.Open<UITalk>();

            // The wrapper lets the window call back even when the event has no CallBack.
            windowsUITalk.SetTalk(talkItem,
                                  () =>
            {
                e.CallBack?.Invoke();
            });

            Entity entity = e.TargetEntity;
            if(entity != null)
            {
                PositionComponent position = entity.GetComponent<PositionComponent>();
                // The player turns only when the entity has a position and FaceTo is true, which
                // is the default.
                if(position != null && e.FaceTo)
                {
                    Game.PlayerFSM.FaceTo(position.Position);
                }
                // A missing NPC component gives null, which matches neither state, so the voice is
                // still tried.
                NpcStatus? status = entity.GetComponent<NpcObjectComponent>()?.Npc?.CurrentStatus;
                if(status == NpcStatus.Sleeping || status == NpcStatus.Dead)
                {
                    // Facing has already happened, so a sleeping or dead NPC is only silent.
                    return;
                }
                NpcVoiceItem voiceItem = entity.GetComponent<NpcObjectComponent>()?.Npc?.VoiceItem;
                if (voiceItem != null)
                {
                    // One file name is picked at random from the normal voice list and put into
                    // the talk audio path pattern.
                    string fileName = voiceItem.Normal.Random();
                    if (!fileName.IsNullOrEmpty())
                    {
                        string path = string.Format(GameConfig.TalkAudioPath, fileName);
                        UnityEngine.AudioClip clip = Game.Resource.Load<UnityEngine.AudioClip>(path);
                        // Unity's bool conversion on the clip treats a failed load as false, which
                        // is then logged.
                        if (clip)
                        {
                            Game.Audio.Play(Audio.GameAudioType.Voice, clip);
                        }
                        else
                        {
                            Logger.LogError("找不到 " + path + " 的語音檔案");
                        }
                    }
                }
            }
        }
    }
}
