/*
 * Shows item-received messages one at a time. SetMessage queues each HintEventArgs, and DoNext
 * writes the next one into a slot widget taken in turn from a fixed pool. A DOTween sequence then
 * fades the slot in, slides it to center, slides it out and fades it away. The isDoing flag lets
 * only one message enter at a time. The next queued message starts when the current one reaches
 * center, and the form closes when a slide-out ends with no message running.
 */
using DG.Tweening;
using Fenratro.Events;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class UIHint : UIForm
    {
        #region Fields
        [SerializeField]
        private int index = 0;

        [SerializeField]
        private List<Sprite> sprites = null;

        [SerializeField]
        private List<Transform> WgItemMsg = null;

        private Queue<HintEventArgs> queue = new Queue<HintEventArgs>();

        private bool isDoing = false;

        /// <summary>
        /// Resting local position a slot returns to after its exit, so its next entry starts 150
        /// units below center.
        /// </summary>
        private Vector3 original = new Vector3(0, -150, 0);
        #endregion

        #region Funcitons
        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// 設定畫面上取得物品訊息的文字
        /// </summary>
        /// <param name="args"></param>
        public void SetMessage(HintEventArgs args)
        {
            queue.Enqueue(args);
            DoNext();
        }

        private void DoNext()
        {
            if (isDoing)
                return;

            if (queue.Count <= 0)
            {
                return;
            }

            isDoing = true;
            HintEventArgs args = queue.Dequeue();

            Sprite firstGetItem = sprites[0];
            WgItemMsg[index].GetChild(0).GetComponent<Image>().overrideSprite = firstGetItem;
            WgItemMsg[index].GetChild(1).GetComponent<Text>().text = args.StringName;

            SetObject(WgItemMsg[index]);

            // Steps round-robin through the slot widgets. With 3 slots the index goes 0, 1, 2, 0,
            // so a fourth message reuses the first slot.
            if (index < WgItemMsg.Count - 1)
            {
                index++;
            }
            else
            {
                index = 0;
            }
        }

        private void End()
        {
            index = 0;
            Close();
        }

        private void SetObject(Transform obj)
        {
            Sequence s = DOTween.Sequence();

            CanvasGroup canvasGroup = obj.GetComponent<CanvasGroup>();
            if (canvasGroup == null) canvasGroup = obj.gameObject.AddComponent<CanvasGroup>();
            s.Append(canvasGroup.DOFade(1, 1f));
            // Releases the lock at the midpoint, after the fade-in and the move to center, so the
            // next queued message can enter while this one slides out.
            s.Append(obj.transform.DOLocalMove(Vector3.zero, 2f).OnComplete(() =>
            {
                isDoing = false;
                DoNext();
            }));
            s.Append(obj.transform.DOLocalMoveX(obj.GetComponent<RectTransform>().sizeDelta.x, 2f));
            s.Join(canvasGroup.DOFade(0, 2)).OnComplete(() =>
            {
                obj.transform.localPosition = original;
                if (!isDoing)
                {
                    End();
                }
            });
        }
        #endregion
    }
}
