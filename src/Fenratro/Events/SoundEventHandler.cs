/*
 * Plays sound requests from the event router on an AudioSource attached to the event's Parent
 * object, using the event's clip or one loaded from its resource path.
 */
using System;
using UnityEngine;
using Fenratro.Resource;
using Fenratro.Utility;
using Fenratro.Audio;

namespace Fenratro.Events
{
    /// <summary>
    /// 音效觸發事件
    /// </summary>
    public class SoundEventHandler : GlobalEventHandler<SoundEventArgs>
    {
        /// <summary>
        /// 資源讀取
        /// </summary>
        private IResourceProvider resource;

        public SoundEventHandler(EventRouter router, IResourceProvider resource) : base(router)
        {
            this.resource = resource;
        }

        public override void OnEvent(SoundEventArgs e)
        {
            // A request with neither a path nor a clip does nothing.
            if(e.SoundPath.IsNullOrEmpty() && e.Clip == null)
            {
                return;
            }
            try
            {
                // A clip on the event wins; the path is loaded only when Clip is null.
                AudioClip clip = e.Clip ?? resource.Load<AudioClip>(e.SoundPath);

                // A source is added only if Parent lacks one; the callback makes it fully 3D and
                // routes it to the sound-effect output.
                AudioSource audioSource = e.Parent?.AddComponentIfNotExist<AudioSource>((source) =>
                {
                    source.spatialBlend = 1f;
                    Game.Audio.SetOutput(source, GameAudioType.SoundEffect);
                });
                if(e.Delay > 0)
                {
                    // A delayed sound replaces the source's current clip, while PlayOneShot below
                    // can overlap with other sounds.
                    audioSource.clip = clip;
                    audioSource.PlayDelayed(e.Delay);
                }
                else
                {
                    audioSource.PlayOneShot(clip);
                }
            }
            catch(Exception ex)
            {
                // Load and playback exceptions are logged rather than passed to the router.
                Logger.LogError(ex);
            }
        }
    }
}
