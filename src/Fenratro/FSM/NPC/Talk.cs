/*
 * While talking, an NPC with IsTurn set turns within 0.1 seconds to face the player, and on
 * leaving it turns back to the local rotation it had before. Without IsTurn, neither step happens.
 */
using DG.Tweening;
using System;
using UnityEngine;

namespace Fenratro.FSM.NPC
{
    public class Talk : NPCState
    {
        private Vector3 origanEular;
        private float duration = 0.1f;

        protected override void OnEnable()
        {
            if (fsm.IsTurn)
            {
                origanEular = fsm.Object.transform.localEulerAngles;
                Vector3 dir = Quaternion.LookRotation(Game.PlayerFSM.Player.transform.position -
                    fsm.Entity.GetComponent<Features.NpcObjectComponent>().Object.transform.position)
                    .eulerAngles;
                // Keeps only the yaw, so the NPC does not tilt toward a player standing higher or
                // lower.
                dir.x = dir.z = 0;
                fsm.Object.transform.DOLocalRotate(dir, duration);
            }
        }

        protected override void OnDisable()
        {
            // The Object check covers an NPC removed during the talk.
            if (fsm.IsTurn && fsm.Object != null)
            {
                fsm.Object.transform.DOLocalRotate(origanEular, duration);
            }
        }
    }
}
