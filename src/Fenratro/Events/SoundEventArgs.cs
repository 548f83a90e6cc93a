/*
 * Carries a sound request: a clip or resource path, the object to play it on, and a delay in
 * seconds.
 */
using System;
using Fenratro.Data;
using Fenratro.Audio;
using Fenratro.Resource;
using UnityEngine;

namespace Fenratro.Events
{
    public class SoundEventArgs : EventArgs
    {
        public AudioClip Clip { get; set; }
        public string SoundPath { get; set; }
        public GameObject Parent { get; set; }
        public float Delay { get; set; }
        public SoundEventArgs() : base() {}
    }
}
