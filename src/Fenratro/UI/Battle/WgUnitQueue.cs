/*
 * Keeps a horizontal row of unit widgets instantiated from prefabUnit as children of this
 * transform and tracked in wgUnits. New widgets start just past the current row, and a change to
 * the children tweens the widgets toward the summed width of those before them in wgUnits order.
 * SetIndex moves the highlight between widgets, ChangeIndex reorders the list and the siblings
 * together, and widget button presses are forwarded through OnClickEvent and OnCancelEvent.
 */
using DG.Tweening;
using Fenratro.Battle;
using Fenratro.Utility;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.UI.Battle
{
    public class WgUnitQueue : UIBlock
    {
        #region Properties
        [SerializeField]
        private GameObject prefabUnit;

        [SerializeField]
        private WgBufferTip wgBuffTip;

        [SerializeField]
        private float tweenSpeed = 0.5f;

        public System.Action<BattleUnit> OnClickEvent;

        public System.Action OnCancelEvent;

        public List<BattleUnit> Units
        {
            // Destroys every current widget immediately, then adds one widget per unit in order;
            // when HasData is false the queue stays empty.
            set
            {
                for (int i = 0; i < wgUnits.Count; i++)
                {
                    wgUnits[i].gameObject.DestoryImmediate();
                }
                wgUnits.Clear();
                if (!value.HasData())
                {
                    return;
                }
                foreach (var item in value)
                {
                    Add(item);
                }
            }
        }
        #endregion

        private Sequence sequence;

        private WgUnit lastWidget;

        private List<WgUnit> wgUnits = new List<WgUnit>();

        /// <summary>
        /// Kills any running relayout first so two sequences never move the same widgets at once.
        /// Targets are running width sums: widths 100, 120 and 80 give x values of 0, 100 and 220.
        /// Null entries are skipped, and widgets already in place get no tween.
        /// </summary>
        private void OnTransformChildrenChanged()
        {
            if (sequence != null && !sequence.IsComplete())
            {
                sequence.Kill();
            }
            sequence = DOTween.Sequence();
            var totalWidth = 0f;
            if (wgUnits != null)
            {
                for (int i = 0; i < wgUnits.Count; i++)
                {
                    if (wgUnits[i] == null || wgUnits[i].transform == null)
                    {
                        continue;
                    }
                    var anchoredPosition = new Vector2(totalWidth, 0f);
                    var rt = wgUnits[i].transform as RectTransform;
                    if (rt != null)
                    {
                        if (rt.anchoredPosition != anchoredPosition)
                        {
                            sequence.Join(rt.DOAnchorPosX(anchoredPosition.x, tweenSpeed));
                        }
                        totalWidth += rt.sizeDelta.x;
                    }
                }
            }
            sequence.Play();
        }

        public void SetCurrentUnit(BattleUnit unit)
        {
            var index = wgUnits.FindIndex(u => u.Unit.Equals(unit));
            if (index > -1)
            {
                SetIndex(index);
            }
        }
        /// <summary>
        /// ExitAction runs before the range check, so an invalid index still clears the previous
        /// highlight.
        /// </summary>
        public void SetIndex(int index)
        {
            if (lastWidget != null)
            {
                lastWidget.ExitAction();
            }
            if (index < 0 || index >= wgUnits.Count)
            {
                return;
            }
            var w = wgUnits[index];
            if (w == null)
            {
                return;
            }
            w.OnAction();
            lastWidget = w;
        }
        /// <summary>
        /// The clamp uses the count after removal. With 5 widgets, index 3 and step 4 give 7, which
        /// clamps to 4, the last slot. Negative results clamp to 0.
        /// </summary>
        public void ChangeIndex(BattleUnit unit, int step)
        {
            var index = wgUnits.FindIndex(u => u.Unit.Equals(unit));
            if (index < 0)
            {
                return;
            }
            var w = wgUnits[index];
            wgUnits.RemoveAt(index);
            index = index+ step;
            index = Mathf.Clamp(index, 0, wgUnits.Count);
            wgUnits.Insert(index, w);
            for (var i = 0; i < wgUnits.Count; i++)
            {
                wgUnits[i].transform.SetSiblingIndex(i);
            }
        }

        public void Remove(BattleUnit unit)
        {
            var wg = wgUnits.Find(u => u.Unit.Equals(unit));
            if (wg == null)
            {
                return;
            }
            wgUnits.Remove(wg);
            wg.gameObject.Destroy();
        }

        public void Add(BattleUnit unit)
        {
            var ins = prefabUnit.Instantiate();
            // Read before reparenting, so the new widget is not yet a child and starts just past
            // the existing row.
            var anchoredPosition = GetLastPosition();
            ins.SetActive(true);
            ins.transform.SetParent(transform);
            ins.transform.localScale = Vector3.one;
            var rt = ins.transform as RectTransform;
            if (rt)
            {
                rt.anchoredPosition = anchoredPosition;
            }
            else
            {
                ins.transform.localPosition = anchoredPosition;
            }
            var wg = ins.GetComponent<WgUnit>();
            wg.Unit = unit;
            wg.Confrim.UpEvent.AddListener(() => { OnClickEvent?.Invoke(unit); });
            wg.Cancel.UpEvent.AddListener(() => { OnCancelEvent?.Invoke(); });
            // The widget is added to wgUnits last, so a relayout raised by the reparenting does
            // not include it.
            wgUnits.Add(wg);
        }
        /// <summary>
        /// Sums the widths of every RectTransform child, whether or not it is a queue widget.
        /// </summary>
        private Vector3 GetLastPosition()
        {
            var pos = Vector3.zero;
            for (int i = 0; i < transform.childCount; i++)
            {
                var rt = transform.GetChild(i) as RectTransform;
                if (rt != null)
                {
                    pos.x += rt.sizeDelta.x;
                }
            }
            return pos;
        }
    }
}
