/*
 * Detects when the player comes near an NPC's target and raises the entity's InteractiveComponent
 * enter and leave calls. On every processing pass, TriggerEvenSystem calls Update on each
 * component. Update casts a ray from the owner's head height toward the target, and its length
 * depends on the angle between the owner's facing and the target. A player hit within the vertical
 * limit triggers OnPlayerEnter and sets a flag. Once the flag is set, a miss or a hit on anything
 * else removes the component, and OnDisabled sends OnPlayerLeave if the flag is set.
 */
using System;
using Artemis;
using Artemis.Attributes;
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.Features
{
    /// <summary>
    /// 判斷玩家在目標附近，觸發目標事件用的體系
    /// </summary>
    public class TriggerEventCompoonent : IGameComponent
    {
        private GameObject target;
        private GameObject owner;
        private Entity entity;
        private Gender gender;

        /// <summary>
        /// 玩家站在目標前方的偵測射線長度
        /// </summary>
        private float forwardRayLength = 10.0f;

        /// <summary>
        /// 玩家站在目標側方的偵測射線長度
        /// </summary>
        private float sideRayLength = 6.0f;

        /// <summary>
        /// 玩家站在目標後方的偵測射線長度
        /// </summary>
        private float backwardRayLength = 3.0f;

        /// <summary>
        /// 距離目標的(Y高度)偵測落差極限
        /// </summary>
        private float verticalDistanceLimit = 4.0f;

        /// <summary>
        /// Set on OnPlayerEnter; it decides whether a later miss removes the component and whether
        /// OnDisabled reports a leave.
        /// </summary>
        private bool playerInCulling = false;

        public TriggerEventCompoonent(GameObject target, Gender gender) {
            this.target = target;
            this.gender = gender;
        }

        public void OnEnabled(Entity e)
        {
            entity = e;
            // owner is the Object of the entity's NpcObjectComponent, so OnEnabled must run before
            // Update.
            owner = entity.GetComponent<NpcObjectComponent>().Object;
            this.playerInCulling = false;
        }

        public void OnDisabled(Entity e) {
            if (playerInCulling) {
                entity.GetComponent<InteractiveComponent>()?.OnPlayerLeave();
                this.playerInCulling = false;
            }
                
        }

        public void Update()
        {
            // 以目標的Mesh角度跟目標位置作為判斷方式，主要是判斷目標前方的範圍
            
            var hight = Vector3.up;
            // Raises the ray origin by 1.55, 1.4 or 1.15 units for Male, Female or Child, and by 1
            // unit for any other value.
            switch (gender)
            {
                case Gender.Male:
                    hight *= 1.55f;
                    break;
                case Gender.Female:
                    hight *= 1.4f;
                    break;
                case Gender.Child:
                    hight *= 1.15f;
                    break;
                default:
                    hight *= 1.0f;
                    break;
            }
            
            Vector3 origin = owner.transform.position + hight;
            var targetPosition = target.transform.position; 
            var direction = targetPosition - owner.transform.position;
            // With the default lengths, a target straight ahead (0°) gets a 10-unit ray, one at
            // 90° gets 6, and one behind at 180° gets 3.
            float angle = Vector3.Angle(owner.transform.forward, direction.normalized);
            float rayLength;
            if (angle < 45f)
                rayLength = forwardRayLength;
            else if (angle < 135)
                rayLength = sideRayLength;
            else
                rayLength = backwardRayLength;
            
            Ray ray = new Ray(origin, direction.normalized * rayLength);
            RaycastHit hit;
            // For a non-zero direction, the normalized magnitude is 1, so the cast reaches exactly
            // rayLength; the bool result is ignored, and a miss is detected by hit.transform being
            // null.
            Physics.Raycast(ray, out hit, direction.normalized.magnitude * rayLength);

            if (hit.transform == null) {
                if (playerInCulling)
                {
                    entity.RemoveComponent<TriggerEventCompoonent>();                 
                }
                return;
            }
            
            if (!hit.transform.tag.Equals(GameConfig.PlayerTag)) {
                if (playerInCulling)
                {
                    entity.RemoveComponent<TriggerEventCompoonent>();
                }
            } else {
                if (!playerInCulling) {
                    // Only the entry step checks height: a target 5 units above the owner never
                    // triggers OnPlayerEnter, however the ray lands.
                    if(Mathf.Abs(target.transform.position.y - owner.transform.position.y) > verticalDistanceLimit)
                        return;
                    entity.GetComponent<InteractiveComponent>().OnPlayerEnter();
                    playerInCulling = true;
                }
            }
        }

        public void SetDistance(float distance)
        {
            forwardRayLength = distance;
            // Side and back lengths scale from the forward one; for example, SetDistance(10) gives
            // 10, 6 and 2.
            sideRayLength = distance * 0.6f;
            backwardRayLength = distance * 0.2f;
        }
    }

    [ArtemisEntitySystem]
    public class TriggerEvenSystem : Artemis.System.EntityComponentProcessingSystem<TriggerEventCompoonent>
    {
        public override void Process(Entity entity, TriggerEventCompoonent comp)
        {
            comp.Update();
        }
    }
}
