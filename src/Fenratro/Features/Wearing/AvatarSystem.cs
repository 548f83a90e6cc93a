/*
 * Entity system that keeps each avatar's IK and dynamic-bone switches matched to system-wide
 * settings and feeds avatars a small wind force. Setting IKEnabled or DynamicBoneEnabled pushes
 * the value to all active avatars at once, and newly added avatars receive the current values.
 * Per-frame processing re-applies both switches and the wind. The system starts disabled, and even
 * when enabled its per-entity work runs only while ForceOverride is true.
 */
using System.Collections;
using System.Collections.Generic;
using Artemis;
using Artemis.Attributes;
using Artemis.Manager;
using Artemis.System;
using DG.Tweening;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Platform;
using Fenratro.UI;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Features.Wearing
{
    [ArtemisEntitySystem]
    public class AvatarSystem : EntityComponentProcessingSystem<AvatarComponent>
    {
        public bool ForceOverride { get; set; }

        private bool isIKEnabled;
        public bool IKEnabled
        {
            get => isIKEnabled;
            // The assignment stores the field first, then passes the new value on to every active
            // avatar.
            set => SetIKEnabled(isIKEnabled = value);
        }

        public bool WindEnabled { get; set; } = true;

        private bool isDynamicBoneEnabled;
        public bool DynamicBoneEnabled
        {
            get => isDynamicBoneEnabled;
            set => SetDynamicBoneEnabled(isDynamicBoneEnabled = value);
        }

        /// <summary>
        /// One wind vector shared by all avatars; only its x component is ever set.
        /// </summary>
        private Vector3 force;

        public AvatarSystem() 
        {
            IsEnabled = false;
        }

        public override void OnAdded(Entity entity)
        {
            base.OnAdded(entity);
            AvatarComponent avatar = entity.GetComponent<AvatarComponent>();

            avatar.SetIK(this.IKEnabled);
            avatar.SetDynaminBone(this.DynamicBoneEnabled);
        }

        protected override void ProcessEntities(IDictionary<int, Entity> entities)
        {
            if (!ForceOverride)
            { return; }
            // x follows Perlin noise sampled along time and scaled by 0.005, giving values of
            // roughly 0 to 0.005.
            force.x = Mathf.PerlinNoise(0f, Time.time) * 0.005f;
            base.ProcessEntities(entities);   
        }

        public override void Process(Entity entity, AvatarComponent avatar)
        {
            if (avatar == null)
            { return; }
            // Each setter is called only when the avatar's state differs from the system setting.
            if (avatar.IKEnabled != IKEnabled) avatar.SetIK(IKEnabled);
            if (avatar.DynamicBoneEnabled != DynamicBoneEnabled) avatar.SetDynaminBone(DynamicBoneEnabled);
            if (WindEnabled) avatar.SetDynamicBoneForce(force);
        }

        void SetIKEnabled(bool value)
        {
            foreach (Entity item in ActiveEntities)
            {
                item.GetComponent<AvatarComponent>()?.SetIK(value);
            }
        }

        void SetDynamicBoneEnabled(bool value)
        {
            foreach (Entity item in ActiveEntities)
            {
                item.GetComponent<AvatarComponent>()?.SetDynaminBone(value);
            }
        }
    }
}
