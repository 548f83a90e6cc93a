/*
 * Base for property tips. Subclasses write the base cells in display order through a shared
 * cursor, which UpdtaeView resets, and then blank the unused cells.
 */
using Fenratro.Data;

namespace Fenratro.UI
{
    /// <summary>
    /// 武器，盔甲顯示面板
    /// </summary>
    public abstract class WgPropertyTip : WgTip
    {
        /// <summary>
        /// The next cell SetCell writes. For example, after three SetCell calls it is 3, and
        /// DisableCell then blanks cells 3 onward.
        /// </summary>
        protected int index;

        public virtual void UpdtaeView(params object[] data)
        {
            index = 0;
        }

        protected void SetCell(UnityEngine.Sprite sprite, string str, string desc)
        {
            if (cells.Count <= index)
                return;

            cells[index].Image = sprite;
            cells[index].Text_1 = str;
            cells[index].Text_2 = desc;
            ++index;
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
        /// 清空所有Cell
        /// </summary>
        protected void DisableCell()
        {
            for (int i = index; i < cells.Count; i++)
                SetCell(null, string.Empty, string.Empty);
        }

        /// <summary>
        /// Works on the cell at the cursor, the one the next SetCell fills. The cursor must be
        /// below cells.Count.
        /// </summary>
        protected void SetTextColor(UnityEngine.Color color1, UnityEngine.Color color2)
        {
            cells[index].Color_1 = color1;
            cells[index].Color_2 = color2;
        }
    }
}
