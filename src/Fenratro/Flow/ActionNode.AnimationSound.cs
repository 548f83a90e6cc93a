/*
 * Defines flow-graph actions that play NPC or prefab animations, switch or stop background music,
 * and start or stop a positional sound effect on an entity. Each action does its work in GetValue
 * and returns false when it cannot run, usually because a lookup failed or the game is not in play
 * mode. The animation actions share PlayAnimationAction's fields and timing rules;
 * PlayAnimationRunnable adds start, pause, resume and stop around them. The two sound-effect
 * actions agree on a child object named "AmbiebtObject" under the target: one creates or reuses
 * it, the other stops and destroys it.
 */
using Artemis;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.Utility;
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace Fenratro.Flow
{
    [Description("排程/播放 NPC 動畫(可排程Times&Duration)")]
    public class PlayAnimationRunnable : PlayAnimationAction, IRunnable
    {
        public Action Completed { get; set; }

        /// <summary>
        /// Starts true so a normal end raises Completed; Pause clears it so the next OnComplete
        /// only re-arms it.
        /// </summary>
        private bool animationCompleted = true;

        /// <summary>
        /// Unlike the base version, this override never calls StopCustom. A completion that arrives
        /// after a pause is swallowed once, resetting the flag, and Completed is not raised.
        /// </summary>
        public override void OnComplete()
        {
            if (animationCompleted)
            {
                Completed?.Invoke();
            }
            else
            {
                animationCompleted = true;
            }
        }

        /// <summary>
        /// Stops the NPC's custom animation and marks the coming completion as not real, so Pause
        /// does not count as finishing.
        /// </summary>
        protected override void StopCustom()
        {
            GetEntity(npcId)?.GetBaseComponent<NpcAnimationComponent>()?.StopCustom();
            animationCompleted = false;
        }

        public override string ToString()
        {
            return "可排程  " + base.ToString();
        }

        #region IRunalbe
        public void Pause()
        {
            StopCustom();
        }

        /// <summary>
        /// Replays from the start through GetValue, with the same clip and timing, rather than
        /// resuming from the paused frame.
        /// </summary>
        public void Resume()
        {
            GetValue();
        }

        /// <summary>
        /// Loop passes no completion callback, so it would never finish. It is rewritten to play
        /// once: a 2 s clip then runs 2 s and calls OnComplete. The change stays in the fields
        /// after Start.
        /// </summary>
        public void Start()
        {
            if (type == PlayType.Loop)
            {
                type = PlayType.Times;
                times = 1;
            }
            GetValue();
        }

        /// <summary>
        /// Raises Completed through OnComplete only if no pause is pending; it does not stop the
        /// animation itself.
        /// </summary>
        public void Stop()
        {
            OnComplete();
        }
        #endregion
    }

    [Description("動作/播放 NPC 動畫")]
    public class PlayAnimationAction : GameAction
    {
        [InputField("動畫名稱")]
        public string clipName;
        [InputField("播放類型 (Loop = 一直撥放, Times = 次數, Duration = 時間)")]
        public PlayType type;
        [InputField("播放時間")]
        public float duration;
        [InputField("播放次數")]
        public int times;
        [InputField("NpcId")]
        public string npcId;

        public enum PlayType
        {
            [DisplayName("一直撥放")]
            Loop,
            [DisplayName("次數")]
            Times,
            [DisplayName("時間")]
            Duration
        }

        /// <summary>
        /// The clip is loaded from GameConfig.NpcAnimationPath + clipName + ".anim". It returns
        /// true only if the clip loaded and the NPC has an NpcAnimationComponent. A missing NPC,
        /// component or clip makes it return false.
        /// </summary>
        public override bool GetValue()
        {
            var npc = GetEntity(npcId);
            var npc_animation = npc?.GetBaseComponent<NpcAnimationComponent>();
            var npc_avatar = npc?.GetComponent<Features.Wearing.AvatarComponent>();
            var anim_path = GameConfig.NpcAnimationPath + clipName + ".anim";
            var clip = Game.Resource.Load<AnimationClip>(anim_path);
            // Eyelids are reset even when the clip or the component turns out to be missing.
            npc_avatar?.ResetEyelids();

            if (clip && npc_animation != null)
            {
                switch (type)
                {
                    case PlayType.Loop:
                        npc_animation.PlayCustom(clip);
                        break;

                    case PlayType.Times:
                        // Total time is the clip length times the count. A 1.5 s clip with times 3
                        // plays for 4.5 s and then calls OnComplete.
                        npc_animation.PlayCustom(clip, clip.length * times, OnComplete);
                        break;

                    case PlayType.Duration:
                        npc_animation.PlayCustom(clip, duration, OnComplete);
                        break;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// In this class it only calls StopCustom, which does nothing here; subclasses supply the
        /// real stop.
        /// </summary>
        public virtual void OnComplete()
        {
            StopCustom();
        }

        protected virtual void StopCustom()
        {
        }

        public override string ToString()
        {
            return $"Npcid {npcId} 播放動畫 {clipName} 播放類型 {type}  次數 {times} 時間 {duration}";
        }
    }

    [Description("動作/播放 Prefab 動畫")]
    public class PlayPrefabAnimation : PlayAnimationAction
    {
        /// <summary>
        /// Drives a Unity Animation or Animator on the entity's GameObjectComponent object instead
        /// of the NPC animation component, and logs an error for each missing piece. It returns
        /// false in edit mode.
        /// </summary>
        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            var npc = GetEntity(npcId);

            if (npc == null)
            {
                Logger.LogError($"找不到 ID 為 {npcId} 的 Prefab !!");
                return false;
            }

            var obj = npc.GetComponent<GameObjectComponent>();
            if (obj == null)
            {
                Logger.LogError($"{npcId} 身上沒有 GameObjectComponent");
                return false;
            }

            if (obj.Object == null)
            {
                Logger.LogError($"{npcId} GameObjectComponent 的 Object 為 null !!");
                return false;
            }

            var animation = obj.Object.GetComponent<UnityEngine.Animation>();
            var animator = obj.Object.GetComponent<Animator>();

            if (animation == null && animator == null)
            {
                Logger.LogError($"{npcId} 身上沒有掛動畫 !!");
                return false;
            }

            // A legacy Animation component takes priority when both are present; its indexer is
            // null for an unknown clip name, and the code checks that before playing.
            if (animation != null)
            {
                if (animation[clipName] == null)
                {
                    Logger.LogError($"{npcId} 的 UnityAnimation 沒有 {clipName} 動畫 !!");
                    return false;
                }
                else
                {
                    animation.Play(clipName);
                    return true;
                }
            }
            else if (animator != null)
            {
                // The Animator is given the name as a state name, with no check that the state
                // exists.
                animator.Play(clipName);
                return true;
            }
            return base.GetValue();
        }
    }

    [Description("音樂/播放事件背景音樂")]
    public class PlayActionBGM : GameAction
    {
        [InputField("音樂路徑")]
        public string clipPath;
        [InputField("是否重複撥放(選擇重複播放時，要在適當時機呼叫停止撥放)")]
        public bool repeat;
        [JsonIgnore]
        AudioClip clipObject;

        /// <summary>
        /// Whether the music loops and how it plays are left to Game.Audio.PlayActionBGM.
        /// </summary>
        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }
            Game.Audio.PlayActionBGM(clipPath, repeat);
            return true;
        }
    }

    [Description("音樂/停止事件背景音樂(會繼續撥放原區域背景音樂)")]
    public class PlayAreaBGM : GameAction
    {
        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }
            // The area music is started from the callback handed to the fade, not straight away,
            // so it follows the fade-out rather than playing over the music being faded.
            Game.Audio.FadeOutAllBGM(() =>
            {
                Game.Audio.PlayAreaBGM();
            });
            return true;
        }
    }

    [Description("音樂/停止所有背景音樂(不會撥放任何背景音樂)")]
    public class StopAllBGM : GameAction
    {
        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }
            // A null callback means nothing is started once the music has faded out.
            Game.Audio.FadeOutAllBGM(null);
            return true;
        }
    }

    [Description("音樂/播放音效")]
    public class PlaySoundEffectAction : GameAction
    {
        [InputField("播放對象")]
        public string id;
        [InputField("音樂路徑")]
        public string clipPath;
        [InputField("是否重複撥放(選擇重複播放時，要在適當時機呼叫停止撥放)")]
        public bool repeat;
        [JsonIgnore]
        AudioClip clipObject;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }
            GameObject gameObject = null;
            // The id is compared with the player tag ignoring case, so any casing picks the
            // player's object; any other id is looked up as an entity.
            if (id.Equals(GameConfig.PlayerTag, StringComparison.OrdinalIgnoreCase))
            {
                gameObject = Game.PlayerFSM.Player;
            }
            else
            {
                var entity = Game.EntityManager.GetEntity(id);
                if (entity == null)
                {
                    Logger.Log($"找不到ID = {id} 的Entity，無法掛上環境音");
                    return false;
                }
                gameObject = entity.GetBaseComponent<ObjectComponent>()?.Object;
                if (gameObject == null)
                {
                    Logger.Log($"找不到ID = {id} 的GameObject，無法掛上環境音");
                    return false;
                }
            }
            var audioClip = Game.Resource.Load<AudioClip>(clipPath);
            if (audioClip == null)
            {
                Logger.Log($"找不到音檔，無法掛上環境音" + clipPath);
                return false;
            }
            // There is one sound child per target, so a new effect reuses the same AudioSource and
            // replaces the clip that was playing.
            var audioObj = gameObject.transform.Find("AmbiebtObject")?.gameObject;
            if (audioObj == null)
            {
                audioObj = new GameObject("AmbiebtObject");
                // With worldPositionStays false the new child sits at the target's own position,
                // so the 3D sound comes from the target.
                audioObj.transform.SetParent(gameObject.transform, false);
            }
            var audioSource = audioObj.GetComponent<AudioSource>();
            // Settings are applied only when the source is first added. spatialBlend 1 makes it
            // fully 3D, its range is capped at 30 units, and it goes to the sound-effect output.
            if (audioSource == null)
            {
                audioSource = audioObj.AddComponent<AudioSource>();
                audioSource.playOnAwake = false;
                audioSource.spatialBlend = 1;
                audioSource.maxDistance = 30;
                Game.Audio.SetOutput(audioSource, Audio.GameAudioType.SoundEffect);
            }
            audioSource.clip = audioClip;
            audioSource.loop = repeat;
            // A one-shot effect cleans up after itself: for a 2.5 s clip, a timer fires at 3.5 s,
            // then stops the source and destroys the child. Looping effects stay until
            // StopSoundEffectAction removes them.
            if (!repeat)
            {
                new Fenratro.Utility.Timer(audioClip.length + 1, () =>
                {
                    // Unity's overloaded null check also catches objects already destroyed, for
                    // example by StopSoundEffectAction before the timer fires.
                    if (audioSource != null)
                    {
                        audioSource.Stop();
                    }
                    if (audioObj != null)
                    {
                        GameObject.Destroy(audioObj);
                    }
                }).Start();
            }
            audioSource.Play();
            return true;
        }
    }

    [Description("音樂/停止事件音效")]
    public class StopSoundEffectAction : GameAction
    {
        [InputField("播放對象")]
        public string id;

        /// <summary>
        /// Finds the target the same way as PlaySoundEffectAction, then stops and destroys its
        /// sound child. It returns false if the target, the child or its AudioSource is missing.
        /// </summary>
        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }
            GameObject gameObject = null;
            if (id.Equals(GameConfig.PlayerTag, StringComparison.OrdinalIgnoreCase))
            {
                gameObject = Game.PlayerFSM.Player;
            }
            else
            {
                var entity = Game.EntityManager.GetEntity(id);
                if (entity == null)
                {
                    Logger.Log($"找不到ID = {id} 的Entity，無法掛上環境音");
                    return false;
                }
                gameObject = entity.GetBaseComponent<ObjectComponent>()?.Object;
                if (gameObject == null)
                {
                    Logger.Log($"找不到ID = {id} 的GameObject，無法掛上環境音");
                    return false;
                }
            }
            var audioObj = gameObject.transform.Find("AmbiebtObject")?.gameObject;
            if (audioObj == null)
            {
                Logger.Log($"ID = {id} 沒有掛上音效，或是音效遺失了");
                return false;
            }
            var audioSource = audioObj.GetComponent<AudioSource>();
            if (audioSource == null)
            {
                Logger.Log($"ID = {id} 沒有掛上音效，或是音效遺失了");
                return false;
            }
            audioSource.Stop();
            GameObject.Destroy(audioObj);
            return true;
        }
    }
}
