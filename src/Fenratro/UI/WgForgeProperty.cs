/*
 * Previews a forge in a property tip from a four-entry data array: the equipment item, the base
 * InventoryEx, the ForgeItem and an int hurt bonus. It fills the base cells in order with the item
 * cell, level, a computed damage range per hurt type, durability, weight and quench hole count,
 * and blanks the rest. It then fills a separate effect cell list from the base item's effect ids.
 * Titles are set once in Start, and the widget is shown at the end of every update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Fenratro.Controller;
using Fenratro.Data;

namespace Fenratro.UI
{
    public class WgForgeProperty : WgPropertyTip
    {
        [SerializeField]
        private List<WgTipCell> effectCells;

        [SerializeField]
        private Text baseTitle;

        [SerializeField]
        private Text effectTitle;

        /// <summary>
        /// Write cursor into effectCells, reset on each update. Base cells use the inherited index
        /// instead.
        /// </summary>
        private int effectIndex = 0;

        #region override property WgTip

        protected override void Start()
        {
            base.Start();
            if (baseTitle != null)
            {
                baseTitle.text = StringTable("BaseProperty");
            }
            if (effectTitle != null)
            {
                effectTitle.text = StringTable("ForgeProperty");
            }
        }

        #endregion

        #region Set ForgeProperty

        public override void UpdtaeView(params object[] data)
        {
            base.UpdtaeView(data);

            effectIndex = 0;

            // Entries are cast with as, so a wrong type becomes null. Data must hold at least four
            // entries, because data[3] is read.
            EquipInventoryItem equip = data[0] as EquipInventoryItem;
            InventoryEx baseEquip = data[1] as InventoryEx;
            ForgeItem forge = data[2] as ForgeItem;

            if (equip != null)
            {
                SetCell(equip.Icon, equip.Name, equip.Description);
            }

            // Without an int bonus or a base item, only the item cell is written before the widget
            // is shown.
            if (data[3] is int && baseEquip != null)
            {
                int hurtAddition = (int)data[3];
                InventoryLevel itemLevel = baseEquip.Level;
                
                // Colours the cell at the cursor, which is the level cell below: index 1 if the
                // item cell was written, otherwise 0.
                SetTextColor(Color.white, baseEquip.LevelColor);

                SetCell(null, StringTable("InventoryLevel"), StringTable("InventoryLevel" + (int)itemLevel));
                
                if (forge != null && equip != null)
                {
                    for (int i = 0; i < forge.HurtType.Length; i++)
                    {
                        // Only hurt types for which the equipment has a non-zero value are listed.
                        if (equip.Hurt[forge.HurtType[i]] != 0)
                        {
                            if ((int)forge.HurtType[i] >= 7 && (int)forge.HurtType[i] <= 10)
                            {
                                continue;
                            }

                            // For the enum's default hurt type, the equipment's base hurt counts
                            // as zero; every other type adds half of it.
                            bool isWeapon = forge.HurtType[i] != default(HurtType);
                            int hurt = equip.Hurt[forge.HurtType[i]];
                            HurtRang target = forge.HurtRangs.Find(x => x.Level == itemLevel);

                            // FloatRate is scaled by 0.01, so 20 gives 0.2. With hurt 10, range 3
                            // to 6, bonus 2 and a non-default type, min is (5+3+2)*0.8 = 8 and max
                            // is 5+6+2 = 13. The rate lowers only min.
                            float float_rate = target.FloatRate * .01f;

                            float min = isWeapon ?
                                hurt * .5f + target.HurtRange.Min + hurtAddition:
                                hurt * .0f + target.HurtRange.Min + hurtAddition;
                            min = Mathf.RoundToInt(min * (1.0f - float_rate));

                            float max =  isWeapon ?
                                hurt * .5f + target.HurtRange.Max + hurtAddition:
                                hurt * .0f + target.HurtRange.Max + hurtAddition;
                            max = Mathf.RoundToInt(max);

                            // With a roof, both ends are capped; for example, a roof of 12 turns
                            // 8-13 into 8-12.
                            if (forge.HasRoof)
                            {
                                min = min > forge.RoofValue ? forge.RoofValue : min;
                                max = max > forge.RoofValue ? forge.RoofValue : max;
                            }

                            string hurtStr = StringTable("Hurt" + (int)forge.HurtType[i]);
                            SetCell(null, hurtStr, "" + min + "-" + max);
                        }
                    }
                }

                SetCell(null, StringTable("Durability"), baseEquip.Durability.ToString());
                SetCell(null, StringTable("Weight"), baseEquip.Weight.ToString());
                
                string holeCount = string.Empty;

                // Only weapons show a range from GetHoleCount. Any other parent type shows a count
                // of 0.
                if(baseEquip.Item.ParentType == InventoryType.Weapon)
                {
                    var pair = GetHoleCount(itemLevel);

                    // Blue gives (1, 2) and uses the two-value UIQuenchHoleCount1 pattern. Purple
                    // gives (2, 2) and uses the single-value UIQuenchHoleCount2.
                    if (pair.Item1 != pair.Item2)
                    {
                        holeCount = string.Format(StringTable("UIQuenchHoleCount1"), pair.Item1, pair.Item2);
                    }
                    else
                    {
                        holeCount = string.Format(StringTable("UIQuenchHoleCount2"), pair.Item1);
                    }
                    SetCell(null, StringTable("UIQuenchHoleCountTitle"), holeCount);
                }
                else
                {
                    int number = 0;
                    holeCount = string.Format(StringTable("UIQuenchHoleCount2"), number);
                    SetCell(null, StringTable("UIQuenchHoleCountTitle"), holeCount);
                }
               
                DisableCell();

                // With no effect ids, one cell reads the None string. Ids that have no BufferItem
                // are skipped.
                if (baseEquip.EffectId == null || baseEquip.EffectId.Count <= 0)
                {  
                    SetEffectCell(null, StringTable("None"), null);
                }
                else
                {

                    foreach (string idStr in baseEquip.EffectId)
                    {
                        BufferItem effect = Game.Data.Get<BufferItem>(idStr);
                        if (effect != null)
                        {
                            SetEffectCell(null, effect.Name, effect.Desc);
                        }
                    }

                }

                DisableEffectCell();
            }

            // Runs on every call, including when the base branch was skipped.
            Show();
        }

        /// <summary>
        /// Minimum and maximum hole count per level. Any level without its own case gets (2, 2).
        /// </summary>
        private ValueTuple<int, int> GetHoleCount(InventoryLevel level)
        {
            switch (level)
            {
                case InventoryLevel.White:
                    return new ValueTuple<int, int>(0, 0);
                case InventoryLevel.Green:
                    return new ValueTuple<int, int>(0, 1);
                case InventoryLevel.Blue:
                    return new ValueTuple<int, int>(1, 2);
                case InventoryLevel.Purple:
                    return new ValueTuple<int, int>(2, 2);
                default:
                    return new ValueTuple<int, int>(2,2);
            }
        }

        private void SetEffectCell(Sprite sprite, string t1, string t2)
        {
            // Stops at the end of the list. A null cell returns without advancing the cursor.
            if (effectCells.Count <= effectIndex)
                return;

            if (effectCells[effectIndex] == null)
                return;

            effectCells[effectIndex].Image = sprite;
            effectCells[effectIndex].Text_1 = t1;
            effectCells[effectIndex].Text_2 = t2;
            ++effectIndex;
        }

        /// <summary>
        /// 清空所有ForgeEffectCell
        /// </summary>
        protected void DisableEffectCell()
        {
            for (int i = effectIndex; i < effectCells.Count; i++)
                SetEffectCell(null, String.Empty, String.Empty);
        }

        #endregion
    }
}
