/*
 * Unity component that keeps a serialized list of audio clips next to private lists of audio
 * sources and effect types, and walks the sources when enabled.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Fenratro.Audio
{
    class AmbientAudio : MonoBehaviour
    {
        [SerializeField] List<AudioClip> clips;

        private List<AudioSource> audios;
        private List<AudioEffectType> effects;

        void OnEnable()
        {
            foreach (var item in audios)
            {
                
            }
        }

    }
}
