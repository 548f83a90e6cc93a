/*
 * One titled block of a skill tooltip, made of the cells inherited from WgTip plus an optional
 * action-point cell, each filled by index through these setters. SetCellData and SetCellActive
 * skip out-of-range or null cells. The colour and boost setters skip only null entries, so their
 * index must already lie within cells.
 */
using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;
using Fenratro.Data.Graph;
using Fenratro.Utility;
using System.Linq;

namespace Fenratro.UI.Skill
{
    public class WgSkillTip : WgTip
    {
        [SerializeField] private WgApTipCell apCell = null;

        [SerializeField] private Text title = null;

        public void ShowBlock(bool acrive)
        {
            this.gameObject.SetActive(acrive);
        }

        public void SetBlockTitle(string text)
        {
            if (title != null)
            {
                title.text = text;
            }
        }

        /// <summary>
        /// A non-empty t2 is written as given, and an empty one clears Text_2. If sprite is also
        /// null, the whole cell is deactivated, which is how unused rows are blanked.
        /// </summary>
        public void SetCellData(int idx, Sprite sprite, string t1, string t2)
        {
            if (idx >= cells.Count)
            {
                return;
            }
            if (cells[idx] == null)
            {
                return;
            }
            cells[idx].Image = sprite;
            cells[idx].Text_1 = t1;
            if (!t2.IsNullOrEmpty())
            {
                cells[idx].Text_2 = t2;
            }
            else
            {
                cells[idx].Text_2 = string.Empty;
                if (sprite == null)
                {
                    cells[idx].gameObject.SetActive(false);
                }
            }
        }

        public void SetCellActive(int idx, bool active)
        {
            if (idx >= cells.Count)
            {
                return;
            }
            if (cells[idx] == null)
            {
                return;
            }
            cells[idx].gameObject.SetActive(active);
        }

        /// <summary>
        /// Points are applied before the cost text, and both setters show or hide the cell, so the
        /// text decides final visibility; for example, ap 3 with an empty cost ends hidden.
        /// </summary>
        public void SetApCell(int ap, string cost)
        {
            if (apCell == null)
            {
                return;
            }
            apCell.gameObject.SetActive(true);
            apCell.ActionPoint = ap;
            apCell.Text_1 = cost;
        }

        /// <summary>
        /// Writes Color_2, the same property SetText_2Color writes.
        /// </summary>
        public void SetTextColor(int idx, Color color)
        {
            if (cells[idx] == null)
            {
                return;
            }
            cells[idx].Color_2 = color;
        }

        public void SetImageColor(int idx, Color color)
        {
            if (cells[idx] == null)
            {
                return;
            }
            // Colours the first Image found on the cell itself or its children.
            cells[idx].GetComponentInChildren<Image>().color = color;
        }

        public void SetText_2Color(int idx, Color color)
        {
            if (cells[idx] == null)
            {
                return;
            }
            cells[idx].Color_2 = color;
        }

        /// <summary>
        /// Only cells that are WgSkillTipCell take a boost, and other cell types are ignored. The
        /// string overload below follows the same rule for a text value.
        /// </summary>
        public void SetBoost(int idx, int value)
        {
            if (cells[idx] == null)
            {
                return;
            }

            var cell = cells[idx] as WgSkillTipCell;
            if (cell == null)
            {
                return;
            }
            cell.SetBoost(value);
        }

        public void SetBoost(int idx, string text)
        {
            if (cells[idx] == null)
            {
                return;
            }

            var cell = cells[idx] as WgSkillTipCell;
            if (cell == null)
            {
                return;
            }
            cell.SetBoost(text);
        }

        public void SetText_1Color(int idx, Color color)
        {
            if (cells[idx] == null)
            {
                return;
            }

            cells[idx].Color_1 = color;

        }
    }
}
