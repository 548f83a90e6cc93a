/*
 * Tweens target's local position to endValue with DOTween, after the given delay, and fires
 * onMoveEnd when the tween completes. StartMove kills tweens already on the target, so repeated
 * starts replace earlier moves instead of stacking, and a killed move does not fire onMoveEnd. The
 * editor button records the current local position as the end point, using this transform if
 * target is empty.
 */
using DG.Tweening;
using Fenratro.Events;
using UnityEngine;
using Fenratro.Utility;

namespace Fenratro.VisualScripting
{
    [NodeAttribute("移動物件")]
    public class MoveObject : MonoBehaviour
    {
        [Argument("目標物件")] public Transform target;

        [Argument("結束位置")] public Vector3 endValue;

        [Argument("持續時間")] public float duration;

        [Argument("延遲時間")] public float delay;

        [Output("移動後")] public VoidEvent onMoveEnd;

        [Input("開始移動")]
        public void StartMove()
        {
            target.DOKill();
            target.DOLocalMove(endValue, duration).
                SetDelay(delay).OnComplete(()=> onMoveEnd?.Invoke()).
                SetAutoKill(true);
        }

        [Button("設定結束位置")]
        public void SetStartPosition()
        {
            if (target == null)
            {
                target = transform;
            }

            endValue = target.transform.localPosition;
        }
    }
}
