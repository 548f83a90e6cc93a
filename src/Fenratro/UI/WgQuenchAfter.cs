/*
 * Lists the buffs an item would carry after quenching: the existing buffs first, then the first
 * and second new buffs, each drawn with the new-buff sprite and an optional new marker.
 */
using Fenratro.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgQuenchAfter : WgPropertyTip
    {
        [SerializeField]
        private Text titleText;
        [SerializeField]
        private Sprite newBuffSprite;

        /// <summary>
        /// data is read by position: [0] is the list of existing buffs, [1] and [2] are the new
        /// buffs, and [3] and [4] are their marker flags. A short array or a null entry skips those
        /// rows.
        /// </summary>
        public override void UpdtaeView(params object[] data)
        {
            base.UpdtaeView(data);
            if(titleText != null)
            {
                titleText.text = StringTable("UIQuenchAfterTitle");
            }

            if (data.Length >= 1)
            {
                var initial = data[0] as List<BufferItem>;
                if (initial != null && initial.Count > 0)
                {
                    foreach(var item in initial)
                    {
                        SetCell(null, item.Name, item.Desc);
                        // Existing buffs always have the marker cleared.
                        ShowNewImage(false);
                    }
                }
            }

            if (data.Length >= 2)
            {
                var first = data[1] as BufferItem;
                if (first != null)
                {
                    SetCell(newBuffSprite, first.Name, first.Desc);
                    if(data.Length >= 4 && data[3] is bool bo)
                    {
                        ShowNewImage(bo);
                    }
                }
            }

            if (data.Length >= 3)
            {
                var second = data[2] as BufferItem;
                if (second != null)
                {
                    SetCell(newBuffSprite, second.Name, second.Desc);
                    if (data.Length >= 5 && data[4] is bool bo)
                    {
                        ShowNewImage(bo);
                    }
                }
            }

            DisableCell();
        }

        private void ShowNewImage(bool isShow)
        {
            // Tints the Image on the base class's cells entry at index - 1; here it is called only
            // right after a SetCell.
            cells[index - 1].GetComponent<Image>().color = isShow ? Color.white : Color.clear;
        }
    }
}
