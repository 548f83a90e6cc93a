/*
 * Uses FinalIK's InteractionSystem on the player animator to reach hands toward objects, mostly
 * doors. OpenDoorInteraction casts one forward ray per hand at chest height against the Building
 * layer. On a hit it spawns an IK handle there and starts that hand's interaction. OpenObject
 * moves obj to a ray hit in front of a forearm attach point and starts a right-hand interaction.
 * OpenTrigger and OpenIKObject use the assigned sys directly.
 */
using Fenratro.Features;
using Fenratro.Features.Wearing;
using RootMotion.FinalIK;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    using Fenratro.Utility;
    using UnityEngine;

    [NodeAttribute("主角 IK 開門")]
    public class PlayerIKInteraction : MonoBehaviour
    {
        private LayerMask doorMask;
        public InteractionTrigger trigger;
        public InteractionObject obj;
        public InteractionSystem sys;
        public Animator testAnimator;

        private GameObject handle;


        private void OnEnable()
        {
            // Set on each enable; before that doorMask is 0, and a raycast with mask 0 hits
            // nothing.
            doorMask = LayerMask.GetMask("Building");
        }


        [Button]
        public void OpenTrigger()
        {
            // Passes the trigger's collider to the interaction system as if it had been entered,
            // then triggers the closest trigger index it reports.
            sys.OnTriggerEnter(trigger.GetComponent<Collider>());
            var index = sys.GetClosestTriggerIndex();
            sys.TriggerInteraction(index, true);

            sys.OnInteractionStop += OnTriggerEnd;
        }

        private void OnTriggerEnd(FullBodyBipedEffector effectorType, InteractionObject interactionObject)
        {
            sys.OnInteractionStop -= OnTriggerEnd;
        }


        [Button]
        public void OpenObject()
        {
            var animator = Game.PlayerFSM.animator;
            var avatar = Game.EntityManager.GetPlayerEntity()?.GetComponent<AvatarComponent>();
            if (avatar == null) return;
            
            var leftArm = avatar[AttachPointType.ha_Forearm_R];

            RaycastHit hit;
            // The ray starts at the forearm attach point and points along the animator's forward,
            // up to 1 unit, on all layers, ignoring trigger colliders.
            if (Physics.Raycast(new Ray(leftArm.position, animator.transform.forward), out hit, 1f, -1, QueryTriggerInteraction.Ignore))
            {
                obj.transform.position = hit.point;

                sys = animator.GetComponent<InteractionSystem>();

                // When the interaction stops, OnInteractionEnd unsubscribes itself and destroys
                // any handle.
                sys.OnInteractionStop += OnInteractionEnd;

                sys.StartInteraction(FullBodyBipedEffector.RightHand, obj, true);
            }
        }

        [Input("IK 開門動作")]
        [Button]
        public void OpenDoorInteraction()
        {
            if (Game.PlayerFSM == null || Game.PlayerFSM.animator == null)
                return;

            var animator = Game.PlayerFSM.animator;
            var avatar = Game.EntityManager.GetPlayerEntity()?.GetComponent<AvatarComponent>();
            if (avatar == null)
                return;

            Interactive(FullBodyBipedEffector.RightHand, 0.5f);
            Interactive(FullBodyBipedEffector.LeftHand, -0.5f);

            void Interactive(FullBodyBipedEffector effector, float offset)
            {
                var chest = avatar[AttachPointType.ha_Spine1_F];
                // The offset moves along the animator's right axis: +0.5 for the right hand, -0.5
                // for the left. The height is then set to the chest attach point's y.
                var pos = animator.transform.position + animator.transform.right * offset;
                pos.y = chest.position.y;
                RaycastHit hit;
                if (Physics.Raycast(new Ray(pos, animator.transform.forward), out hit, 1f, doorMask, QueryTriggerInteraction.Ignore))
                {
                    // The check is case-sensitive, so only names starting with lowercase "door"
                    // qualify.
                    if (hit.transform.gameObject.name.StartsWith("door") == false)
                        return;

                    handle = Instantiate(Game.Resource.Load<GameObject>("Scene/IK Handle.prefab"));
                    handle.transform.position = hit.point;
                    var obj = handle.GetComponent<InteractionObject>();
                    // Parenting to the hit transform makes the handle follow the door if it moves.
                    handle.transform.parent = hit.transform;
                    handle.transform.position = hit.point;
            
                    sys = animator.GetComponent<InteractionSystem>();
            
                    sys.StartInteraction(effector, obj, false);
                
                    // handle keeps only the latest instance when both hands hit. Each spawned
                    // handle is destroyed after one second, whatever state the interaction is in.
                    Destroy(handle, 1f);
                }
                
            }
        }


        private void OnInteractionEnd(FullBodyBipedEffector effectorType, InteractionObject interactionObject)
        {
            sys.OnInteractionStop -= OnInteractionEnd;

            if (handle)
                Destroy(handle);
            Fenratro.Logger.Log("End !!");
        }

        [Input("IK Open")]
        [Button]
        public void OpenIKObject()
        {
            sys.StartInteraction(FullBodyBipedEffector.RightHand, obj, false);
            testAnimator.SetBool("test", true);
        }
    }
}
