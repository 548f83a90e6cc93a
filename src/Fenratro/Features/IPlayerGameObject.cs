/*
 * Scene-side player object: its Transform, its collider, flags for hiding and movement, and audio
 * playback with a completion callback.
 */
using System;
using UnityEngine;

namespace Fenratro.Features
{
    public interface IPlayerGameObject
    {
        Transform Transform { get; }

        Collider GetCollider();

        bool IsHideBody { get; set; }
        bool IsMovable { get; set; }

        void PlayAudio(AudioClip audioClip, Action onFinished);
    }
}
