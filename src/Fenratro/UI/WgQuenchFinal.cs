/*
 * Fills a final item tooltip for an inventory entry: icon, quality and name, damage ranges, weight
 * and durability, then effect rows. UpdtaeView expects the item as data[0] and its sprite as
 * data[1]; stat rows go through the inherited SetCell and DisableCell, and effect rows fill
 * effectCell in order, tracked by effectIdx.
 */
using Fenratro.Data;
using Fenratro.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgQuenchFinal : WgPropertyTip
    {
        [SerializeField]
        private Text title;
        [SerializeField]
        private Image icon;
        [SerializeField]
        private Text itemName;
        [SerializeField]
        private List<WgTipCell> effectCell;
        private int effectIdx = 0;

        /// <summary>
        /// 設置標題
        /// </summary>
        /// <param name="text"></param>
        public void SetTitle(string text)
        {
            if (title != null)
            {
                title.text = text;
            }
        }

        public override void UpdtaeView(params object[] data)
        {
            base.UpdtaeView(data);
            // The effect counter restarts for every update, so rows from a previous item are
            // overwritten from the first cell.
            effectIdx = 0;
            if (data[0] is InventoryEx item)
            {
                // The sprite is only replaced when one is given; a null data[1] keeps the previous
                // image.
                if (icon != null && data[1] != null)
                {
                    Sprite sprite = data[1] as Sprite;
                    icon.sprite = sprite;
                }
                if (itemName != null)
                {
                    itemName.text = item.QualityTitle + " " + item.Item.Name;
                }
                if (item.Hurt.HasData())
                {
                    foreach (var pair in item.Hurt)
                    {
                        if (pair.Value != 0)
                        {
                            // Entries with a zero value and damage keys 7 to 10 get no row.
                            if ((int)pair.Key >= 7 && (int)pair.Key <= 10)
                            {
                                continue;
                            }
                            // e.g. key 3 with GetHurt giving (5, 8) shows the "Hurt3" label and
                            // the value "5-8".
                            string value1 = $"Hurt{(int)pair.Key}";
                            string value2 = $"{item.GetHurt(pair.Key).Item1}-{item.GetHurt(pair.Key).Item2}";
                            SetCell(null, StringTable(value1), value2);
                        }
                    }
                }

                string hurt = StringTable("Weight");
                int num = item.Weight;
                SetCell(null, hurt, num.ToString());
                hurt = StringTable("Durability");
                num = item.Durability;
                SetCell(null, hurt, num.ToString());
                // Closes the stat rows after the damage, weight and durability rows.
                DisableCell();



                // Base effects fill rows first, then quench effects; empty ids and ids with no
                // BufferItem take no row.
                if (item.EffectId.Count > 0)
                {
                    foreach (var effectid in item.EffectId)
                    {
                        if (effectid.IsNullOrEmpty()) continue;
                        BufferItem bufferitem = Game.Data.Get<BufferItem>(effectid);
                        if (bufferitem != null)
                        {
                            SetEffect(bufferitem);
                        }
                    }
                }

                if (item.QuenchEffect.Count > 0)
                {
                    foreach (var effectid in item.QuenchEffect)
                    {
                        if (effectid.IsNullOrEmpty()) continue;
                        BufferItem bufferitem = Game.Data.Get<BufferItem>(effectid);
                        if (bufferitem != null)
                        {
                            SetEffect(bufferitem);
                        }
                    }
                }
                // Hides every effect row left after the last filled one.
                DisableEffectCell();
            }
        }

        private void SetEffect(BufferItem item)
        {
            // Once all cells are used, further effects are silently dropped.
            if (effectCell.Count <= effectIdx)
                return;
            // A null item hides the cell at effectIdx without advancing, so DisableEffectCell
            // advances it itself.
            if (item == null)
            {
                effectCell[effectIdx].gameObject.SetActive(false);
                return;
            }

            effectCell[effectIdx].gameObject.SetActive(true);
            effectCell[effectIdx].Image = null;
            effectCell[effectIdx].Text_1 = item.Name;
            effectCell[effectIdx].Text_2 = item.Desc;
            effectIdx++;

        }

        private void DisableEffectCell()
        {
            // i and effectIdx rise together, so each pass hides the next unused cell until the end
            // of the list.
            for (int i = effectIdx; i < effectCell.Count; i++)
            {
                SetEffect(null);
                effectIdx++;
            }
        }
    }
}
