/*
 * Shows a one-row tip holding the message in its first cell, anchored to target.
 */
using UnityEngine;

namespace Fenratro.UI.Battle
{
    public class WgButtonTip : WgTip
    {
        public void ShowTip(RectTransform target, string message)
        {
            cells[0].Text_1 = message;
            this.target = target;
            Show();
        }
    }
}
