/*
 * Skill-tree tooltip built from five WgSkillTip blocks (base, condition, active, buffer, property)
 * plus a description cell, and it starts hidden from Awake. The SkillNode overload of ShowTip
 * forwards the node's SkillNodeItem. Helpers hide all blocks or blank the unused condition rows.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Fenratro.Data;
using Fenratro.Data.Graph;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Skill
{
    public partial class WgSkillTreeTip : WgTip
    {
        //顏色
        [SerializeField] private Color colorGreen = new Color(0.015f, 0.914f, 0.341f, 1);
        [SerializeField] private Color colorPurple = new Color(1, 0.000f, 0.965f, 1);

        [SerializeField] private WgSkillTip BaseBlock = null;

        [SerializeField] private WgSkillTip ConditionBlock = null;

        [SerializeField] private WgSkillTip ActiveBlock = null;

        [SerializeField] private WgSkillTip BufferBlock = null;

        [SerializeField] private WgSkillTip PropertyBlock = null;

        [SerializeField] private WgTipCell Description = null;

        [SerializeField] private Sprite warning = null;

        [SerializeField] private List<Sprite> hurtTypeIcons;

        private const string SkillTip = "SkillTip";
        
        private SkillNodeItem skillitem;

        protected override void Awake()
        {
            base.Awake();
            this.Hide();
        }

        public void ShowTip(RectTransform targetPos, SkillNode node, eSkillNodeType eType, int currentExp)
        {
            ShowTip(targetPos, node.Item, eType, currentExp);
        }

        /// <summary>
        /// Needs a HorizontalOrVerticalLayoutGroup on this object. It turns the group off, waits
        /// 0.005 seconds, turns it back on and waits again, so the layout is recomputed once it is
        /// re-enabled.
        /// </summary>
        IEnumerator NoTransformShow()
        {
            var gridLayoutGroup = GetComponent<HorizontalOrVerticalLayoutGroup>();
            gridLayoutGroup.enabled = false;

            yield return new WaitForSeconds(0.005f);
            gridLayoutGroup.enabled = true;
            yield return new WaitForSeconds(0.005f);
        }

        /// <summary>
        /// Blanks condition rows from current through index 3 inclusive with a null sprite and
        /// empty texts, which SetCellData turns into hidden cells. For example, current 2 hides
        /// rows 2 and 3, and current 4 or more does nothing.
        /// </summary>
        private void DisableConditionCells(int current)
        {
            for (var i = current; i <= 3; i++)
            {
                ConditionBlock.SetCellData(i, null, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Deactivates all five blocks and the description cell.
        /// </summary>
        private void CloseAllBlock()
        {
            BaseBlock.ShowBlock(false);
            ConditionBlock.ShowBlock(false);
            ActiveBlock.ShowBlock(false);
            BufferBlock.ShowBlock(false);
            PropertyBlock.ShowBlock(false);
            Description.gameObject.SetActive(false);
        }
    }
}
