/*
 * Player controller contract. Initialize binds an entity, its game object and the main camera
 * transform, and SetEntity and RemoveEntity swap the entity afterwards.
 */
using System;

using Artemis;

using UnityEngine;

namespace Fenratro.Features
{
    public interface IPlayerController
    {
        void Initialize(Entity playerEntity,
            IPlayerGameObject playerGameObject, Transform MainCameraTransform);

        void SetEntity(Entity playerEntity);

        void RemoveEntity();

        bool IsActive { get; set; }

        bool IsHide { get; set; }

        Vector3 Position { get; set; }

        float Direction { get; set; }

        Vector3 Forward { get; }

        Vector3 Right { get; }

        /// <summary>
        /// The two overloads face either a world position or another entity.
        /// </summary>
        void FaceTo(Vector3 targetPosition);

        void FaceTo(Entity entity);

        void PlayAudio(AudioClip audioClip, Action onFinished);
    }
}
