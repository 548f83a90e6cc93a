/*
 * Decides whether the reference point is outdoors, indoors or in a cave by casting one ray along
 * each configured direction every frame and counting what the rays hit. A hit on an indoorMask
 * layer counts as indoor, a hit on an object in the scene named caveSceneName counts as cave, and
 * a miss or any other hit counts as outdoor. When the majority result changes, the indoor and
 * inCave weights are tweened toward 0 or 1 over transitionTime. Indoor and InCave therefore give
 * smooth 0..1 values to their readers.
 */
using UnityEngine;
using DG.Tweening;

namespace Fenratro.Components.Environment
{
    public class RoomSensor : MonoBehaviour
    {
        public enum Status
        {
            Outdoor,    // 室外
            Indoor,     // 室内
            InCave      // 洞穴
        }

        [SerializeField] Transform referencePoint;
        /// <summary>
        /// Rays can hit only colliders on these layers, so indoorMask layers must be included here
        /// as well or they are never counted.
        /// </summary>
        [SerializeField] LayerMask mask;
        [SerializeField] LayerMask indoorMask;
        [SerializeField] LayerMask outdoorMask;
        [SerializeField] LayerMask inCaveMask;
        [SerializeField] string caveSceneName = "Cave01";

        [SerializeField] float maxDistance = 10f;
        [SerializeField] float transitionTime = 2f;

        [Header("Info")]
        [SerializeField] GameObject[] hitObject;

        /// <summary>
        /// The six axis directions are the default; Awake sizes the other arrays to this list, so
        /// the inspector can change its length.
        /// </summary>
        [SerializeField]
        private Vector3[] direction = new Vector3[] {
            Vector3.forward,
            Vector3.back,
            Vector3.right,
            Vector3.left,
            Vector3.up,
            Vector3.down
        };

        private RaycastHit[] hit = new RaycastHit[6];

        [SerializeField] Status status;
        [SerializeField] int indoorCount;
        [SerializeField] int outdoorCount;
        [SerializeField] int inCaveCount;
        [SerializeField] float indoor;
        [SerializeField] float inCave;

        public float Indoor { get { return indoor; } }

        public float InCave { get { return inCave; } }

        Tweener indoorTweener;
        Tweener inCaveTweener;

        private void Awake()
        {
            // Sizing both arrays from direction keeps every index i used in Update valid for any
            // number of directions.
            hitObject = new GameObject[direction.Length];
            hit = new RaycastHit[direction.Length];
        }

        private bool IsCave(GameObject go)
        {
            // Cave membership depends on the scene that holds the hit object, not on its layer.
            return go.scene.name == caveSceneName;
        }

        private void Update()
        {
            // The counts restart at zero each frame; they are serialized, so the inspector shows
            // the last frame's result.
            indoorCount = outdoorCount = inCaveCount = 0;

            // Raycasting
            for (int i = 0; i < direction.Length; ++i)
            {
                if (!Physics.Raycast(referencePoint.position, direction[i],
                    out hit[i], maxDistance, mask, QueryTriggerInteraction.Ignore))
                {
                    hitObject[i] = null;
                    continue;
                }

                hitObject[i] = hit[i].collider.gameObject;

                // IndoorMask 是 Building
                if ((1 << hit[i].collider.gameObject.layer & indoorMask) >= 1)
                {
                    indoorCount++;
                }
                else if (IsCave(hit[i].collider.gameObject))
                {
                    inCaveCount++;
                }
            }

            // Every ray that is neither indoor nor cave is outdoor, so the three counts always add
            // up to direction.Length.
            outdoorCount = direction.Length - indoorCount - inCaveCount;

            Status temp = Status.Outdoor;
            // Shifting right by one halves the ray count, so with six rays fewer than three
            // outdoor rays means enclosed; e.g. 3 indoor, 1 cave and 2 outdoor give Indoor.
            if (outdoorCount < (direction.Length >> 1))
            {
                // A tie between indoor and cave selects InCave; e.g. 2 indoor, 2 cave and 2
                // outdoor give InCave.
                temp = indoorCount > inCaveCount ? Status.Indoor : Status.InCave;
            }

            // Tweens restart only when the status changes, so a steady status lets running tweens
            // finish.
            if (temp != status)
            {
                status = temp;

                // Both tweens are stopped where they are before the new ones start, so a quick
                // back-and-forth change eases from the current partial values.
                indoorTweener?.Kill(false);
                inCaveTweener?.Kill(false);
                switch (status)
                {
                    case Status.Outdoor:
                        indoorTweener = DOTween.To(() =>
                        {
                            return indoor;
                        }, (n) =>
                        {
                            indoor = n;
                        }, 0f, transitionTime);
                        inCaveTweener = DOTween.To(() =>
                        {
                            return inCave;
                        }, (n) =>
                        {
                            inCave = n;
                        }, 0f, transitionTime);
                        break;
                    case Status.Indoor:
                        indoorTweener = DOTween.To(() =>
                        {
                            return indoor;
                        }, (n) =>
                        {
                            indoor = n;
                        }, 1f, transitionTime);
                        inCaveTweener = DOTween.To(() =>
                        {
                            return inCave;
                        }, (n) =>
                        {
                            inCave = n;
                        }, 0f, transitionTime);
                        break;
                    default:
                        indoorTweener = DOTween.To(() =>
                        {
                            return indoor;
                        }, (n) =>
                        {
                            indoor = n;
                        }, 0f, transitionTime);
                        inCaveTweener = DOTween.To(() =>
                        {
                            return inCave;
                        }, (n) =>
                        {
                            inCave = n;
                        }, 1f, transitionTime);
                        break;
                }

            }
        }
    }
}
