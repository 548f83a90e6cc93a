/*
 * Swings target between a closed rotation and one of two open rotations by tweening currentTime
 * from 0 to 1 with DOTween. Open chooses the forward or reverse open angle based on which side of
 * Collider's forward the Trigger's body lies. Close returns to the closed rotation and fires the
 * close event for the side last opened. Each new tween kills the previous one, so an interruption
 * continues from the current progress.
 */
using DG.Tweening;
using Fenratro.Events;
using UnityEngine;
using Fenratro.Utility;

namespace Fenratro.VisualScripting
{
    [NodeAttribute("旋轉物件")]
    public class RotateObject : MonoBehaviour
    {
        [Argument("目標物件")] public Transform target;
        [Argument("開啟角度(正向)")] public Vector3 posOpenAngle;
        [Argument("開啟角度(逆向)")] public Vector3 revOpenAngle;
        [Argument("關閉角度")] public Vector3 closeAngle;
        [Argument("方向相反")] public bool negative;

        [Argument("開啟時間")] public float openTime = 0.25f;
        [Argument("關閉時間")] public float closeTime = 2.0f;

        [Output("開啟後")] public VoidEvent onOpenEnd;
        [Output("正向關閉後")] public VoidEvent onPosCloseEnd;
        [Output("逆向關閉後")] public VoidEvent onRevCloseEnd;

        [Input("偵測到的目標")]
        public Collider Trigger { get; set; }

        [Input("碰撞體")]
        public GameObject Collider { get; set; }

        private Tweener tweener;
        private Vector3 angle;

        [Range(0, 1)] public float currentTime;

        [Input("開啟")]
        public void Open()
        {
            if (!enabled)
                return;

            angle = posOpenAngle;
            if (Trigger != null && Collider != null)
            {
                Vector3 forward = Collider.transform.forward;
                Vector3 pos = Collider.transform.position;

                // Uses the attached Rigidbody's transform when there is one, so a compound body is
                // measured from its root.
                Transform triggerTransform = Trigger.attachedRigidbody != null ? Trigger.attachedRigidbody.transform : Trigger.transform;
                // A negative dot product means the trigger is behind Collider's forward. For
                // example, forward (0,0,1) with the trigger 2 units toward -z selects
                // revOpenAngle.
                if (Vector3.Dot(forward, (triggerTransform.position - pos).normalized) < 0)
                {
                    angle = revOpenAngle;
                }
            }
            DoTween(1, openTime, onOpenEnd);
        }

        [Input("關閉")]
        public void Close()
        {
            if (!enabled)
                return;

            var onEnd = onPosCloseEnd;
            // The comparison is against the last chosen angle. So when posOpenAngle equals
            // revOpenAngle, the forward close event always fires.
            if (angle != posOpenAngle)
                onEnd = onRevCloseEnd;

            DoTween(0, closeTime, onEnd);
        }

        private void DoTween(int endValue, float time, VoidEvent onEnd)
        {
            // Kill(false) stops the old tween without running its OnComplete, so an interrupted
            // open does not fire onOpenEnd.
            tweener?.Kill(false);
            tweener = DOTween.To(() => currentTime,
                                    t =>
                                    {
                                        currentTime = t;
                                        target.localRotation =
                                        negative ? InverseLerp(Quaternion.Euler(closeAngle), Quaternion.Euler(angle), t) :
                                        Lerp(Quaternion.Euler(closeAngle), Quaternion.Euler(angle), t);
                                    },
                                    endValue, time)
                            .OnComplete(() => onEnd?.Invoke());
        }

        private Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            return Quaternion.Lerp(a, b, t);
        }

        private Quaternion InverseLerp(Quaternion a, Quaternion b, float t)
        {
            // ex is the reflex angle between a and b, for example 270 for a 90 degree gap. The
            // negative step, scaled by t, makes RotateTowards move away from b rather than toward
            // it.
            var ex = 360 - Quaternion.Angle(a, b);

            return Quaternion.RotateTowards(a, b, -ex * t);
        }

        /// <summary>
        /// Each setter button falls back to this transform when target is empty, then stores its
        /// current local Euler angles.
        /// </summary>
        [Button("設定正向開啟角度")]
        public void SetPosOpenAngle()
        {
            if (target == null)
            {
                target = transform;
            }

            posOpenAngle = target.localEulerAngles;
        }

        [Button("設定逆向開啟角度")]
        public void SetRevOpenAngle()
        {
            if (target == null)
            {
                target = transform;
            }

            revOpenAngle = target.localEulerAngles;
        }

        [Button("設定關閉角度")]
        public void SetCloseAnglee()
        {
            if (target == null)
            {
                target = transform;
            }

            closeAngle = target.localEulerAngles;
        }
    }
}
