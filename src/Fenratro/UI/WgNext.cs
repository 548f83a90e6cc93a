/*
 * Makes the indicator bob. A DOTween tween moves its local Y to offset over 0.5 seconds and back,
 * looping forever in yoyo mode. The tween is played whenever the object is enabled and paused when
 * it is disabled.
 */
using DG.Tweening;
using UnityEngine;

namespace Fenratro.UI
{
    public class WgNext : UIWidget
    {
        private Tweener tweener;
        [SerializeField]
        private float offset;
        [SerializeField]
        private float defaulY;

        protected override void Start()
        {
            base.Start();
            defaulY = transform.position.y;
            // Unity runs OnEnable before Start, so the tween normally already exists here and this
            // check prevents a second one.
            if (tweener == null)
            {
                tweener = transform.DOLocalMoveY(offset, 0.5f).SetLoops(-1, LoopType.Yoyo);
            }
        }

        protected override void OnEnable()
        {            
            base.OnEnable();
            if (tweener == null)
            {                
                tweener = transform.DOLocalMoveY(offset, 0.5f).SetLoops(-1, LoopType.Yoyo);
            }
            tweener.Play();
        }

        protected override void OnDisable()
        {
            tweener.Pause();            
            base.OnDisable();
        }
    }
}
