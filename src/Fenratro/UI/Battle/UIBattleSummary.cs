/*
 * Runs the post-battle reward screen. SetSummary fills the unit summary widgets and the drop list,
 * and it must run before the tween is built because it sets count and dropItem. Show pushes the
 * form onto the input stack, starts the summary music and hooks the close button. Tween builds and
 * stores the reveal animation. Closing, either from the button or from a key once the animation
 * has finished, pops input, restores the area music and then raises Finished.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Fenratro.Battle;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Utility;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// 戰後獎勵界面
    /// </summary>
    public class UIBattleSummary : UIForm
    {
        [SerializeField]
        private WgUnitSummary[] wgUnitSummary;

        [SerializeField]
        private ScrollRect scrollRect;

        [SerializeField]
        private UnityEngine.UI.Button btnClost;

        [SerializeField]
        private RectTransform textGainItem;

        [SerializeField]
        private Image imgItemLine;

        [SerializeField]
        private WgDropItem wgDropItem;

        [SerializeField]
        private float unitTweenGap = 0.1f;

        /// <summary>
        /// Number of unit widgets in use. SetSummary sets it and PlayTween loops over it, so it
        /// must not exceed wgUnitSummary.Length.
        /// </summary>
        [SerializeField]
        private int count;

        /// <summary>
        /// Stored by Tween. OnKeyDown closes only when this is null or complete, so a key press
        /// during playback does not dismiss the screen.
        /// </summary>
        private Sequence tween;
        /// <summary>
        /// Kept from SetSummary so that PlayTween can decide whether to append the drop-item
        /// animation.
        /// </summary>
        private List<(InventoryEx, int)> dropItem;

        public event System.Action Finished;

        [Button]
        public override void Show()
        {
            base.Show();
            // While pushed, this form receives OnKeyDown. Close pops the same entry.
            Game.Input.Push(this);

            Game.Audio.PlayActionBGM(GameConfig.BGMPath + GameConfig.BattleSummaryBGM, false);

            // Added on every Show and removed in Close, so matched Show/Close pairs never stack
            // duplicate handlers.
            btnClost.onClick.AddListener(OnClickClose);
        }

        public override void Close()
        {
            btnClost.onClick.RemoveListener(OnClickClose);
            base.Close();
            Game.Input.Pop(this);

            Game.Audio.PlayAreaBGM();
        }

        private void OnClickClose()
        {
            Close();
            // Finished fires after Close, so subscribers see the form already closed and the area
            // music already restored.
            Finished?.Invoke();
        }

        public Sequence PlayTween()
        {
            textGainItem.anchoredPosition += Vector2.right * 20;
            textGainItem.GetComponent<Text>().color = new Color(1f, 1f, 1f, 0f);
            imgItemLine.rectTransform.anchoredPosition += Vector2.right * 20;
            imgItemLine.color = new Color(1f, 1f, 1f, 0f);

            Sequence sequence = DOTween.Sequence();
            Sequence sequenceUnit = DOTween.Sequence();
            Sequence appendSequenceUnit;
            // Level-up tweens are joined so they all run together. Each unit's entry tween is
            // delayed unitTweenGap*i, so with a gap of 0.1 and three units they start at 0, 0.1
            // and 0.2.
            for (int i = 0; i < count; i++)
            {
                sequenceUnit = sequenceUnit.Join(wgUnitSummary[i].PlayLevelUp());
                sequence = sequence.Join(wgUnitSummary[i].PlayTween().SetDelay(unitTweenGap * i));
            }

            appendSequenceUnit = DOTween.Sequence()
                .Join(textGainItem.GetComponent<Text>().DOFade(1f, unitTweenGap))
                .Join(imgItemLine.DOFade(1f, unitTweenGap));

            // The drop-item animation follows the label fade only when there are drops.
            if (dropItem != null && dropItem.Count > 0)
            {
                appendSequenceUnit = appendSequenceUnit.Append(wgDropItem.PlayTween());
            }

            // Unit entries play first. The level-ups are appended after them, and the label slide,
            // line slide and fade chain are joined to start at the same moment.
            return sequence.Append(sequenceUnit)
                .Join(textGainItem.DOAnchorPosX(0f, unitTweenGap))
                .Join(imgItemLine.rectTransform.DOAnchorPosX(0f, unitTweenGap))
                .Join(appendSequenceUnit);
        }

        public void SetSummary(List<BattleUnit> unit, int addExp, List<(InventoryEx, int)> dropItem)
        {
            // Clamped to the widget count. Five units with four widgets shows four, and two units
            // with four widgets hides widgets 2 and 3.
            count = Mathf.Min(unit.Count, wgUnitSummary.Length);
            int i = 0;
            for (; i < count; i++)
            {
                wgUnitSummary[i].SetData(unit[i], addExp);
            }

            // i continues from count, so only the widgets left over are hidden.
            for (; i < wgUnitSummary.Length; i++)
            {
                wgUnitSummary[i].gameObject.SetActive(false);
            }

            wgDropItem.SetDropItem(dropItem);
            this.dropItem = dropItem;
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            // Up/LT adds 1 to the vertical normalized position, moving the view toward the top.
            // Down/RT subtracts 1.
            if (e.Key == Fenratro.Controller.Key.Up || e.Key == Fenratro.Controller.Key.LT)
            {
                ScrollView(1);
                return;
            }

            if (e.Key == Fenratro.Controller.Key.Down || e.Key == Fenratro.Controller.Key.RT)
            {
                ScrollView(-1);
                return;
            }

            // These keys are swallowed, so they neither scroll nor close the screen.
            if (e.Key == Fenratro.Controller.Key.MouseLeft ||
                e.Key == Fenratro.Controller.Key.Left ||
                e.Key == Fenratro.Controller.Key.Right)
            {
                return;
            }

            // Any other key closes the screen, but only if no tween was stored or the stored tween
            // has completed.
            if (tween == null || tween.IsComplete())
            {
                Close();
                Finished?.Invoke();
            }
        }

        private void ScrollView(float value)
        {
            scrollRect.normalizedPosition += Vector2.up * value;
        }

        [Button]
        public void Tween()
        {
            tween = PlayTween();
        }
    }
}
