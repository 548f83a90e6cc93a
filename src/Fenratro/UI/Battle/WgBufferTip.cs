/*
 * Fills a four-row tip panel for a status effect (title, a name and amount row, a description and
 * a turn text) and then shows it anchored to the given RectTransform through the inherited cells,
 * target and Show.
 */
using UnityEngine;

namespace Fenratro.UI.Battle
{
    public class WgBufferTip : WgTip
    {
        /// <summary>
        /// Each member's ordinal is the index into cells, so the panel's rows must be ordered
        /// Title, Value, Message, Turn.
        /// </summary>
        private enum Member
        {
            /// <summary>
            /// 标题
            /// </summary>
            Title,
            /// <summary>
            /// 数值
            /// </summary>
            Value,
            /// <summary>
            /// 提示
            /// </summary>
            Message,
            /// <summary>
            /// 减少回合数
            /// </summary>
            Turn
        }

        public void ShowTip(RectTransform target, string title, (string name, int value) value, string message, string turn)
        {
            this.target = target;

            var titleCell = cells[(int)Member.Title];
            var valueCell = cells[(int)Member.Value];
            var messageCell = cells[(int)Member.Message];
            var turnCell = cells[(int)Member.Turn];

            // 标题
            titleCell.Text_1 = title;
            // 数值
            valueCell.gameObject.SetActive(value.value > 0);
            // The amount row stays hidden unless the amount is positive, so WgBuffers' buff tips,
            // which pass -1, never show it.
            valueCell.Text_1 = value.name;
            valueCell.Text_2 = value.value.ToString();
            // 说明
            messageCell.Text_1 = message;
            // 减少回合数
            turnCell.Text_1 = turn;
            Show();
        }
    }
}
