/*
 * Shows a forged item's result card from an InventoryEx in data[0]. The base cells get a coloured
 * title cell, hurt ranges, durability, weight and quench holes, the level goes to its own text,
 * and the effect names and descriptions go into a separate list of effect cells. Each list has its
 * own write cursor, reset on every call, and unused cells in both lists are blanked.
 */
using Fenratro.Data;
using Fenratro.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgForgeFinal : WgPropertyTip
    {
        [SerializeField]
        private List<WgTipCell> effectCells;

        [SerializeField]
        private Text levelText;

        /// <summary>
        /// The next effect cell to write. Reset to 0 at the start of each UpdtaeView.
        /// </summary>
        private int effectCellIndex = 0;

        public override void UpdtaeView(params object[] data)
        {
            base.UpdtaeView(data);
            effectCellIndex = 0;
            InventoryEx forge = data[0] as InventoryEx;
            if (forge != null)
            {
                // Colours the cell at cursor 0, which the title SetCell below then fills.
                SetTextColor(forge.LevelColor, Color.white);

                string name = forge.QualityTitle +" "+ forge.Item.Name;
                SetCell(forge.Item.Icon, name, null);

                string level = StringTable("InventoryLevel" + (int)forge.Level);

                levelText.text = StringTable("InventoryLevel") + ":" + level;
                levelText.color = forge.LevelColor;

                foreach (var hurt in forge.Hurt)
                {
                    if (hurt.Value > 0)
                    {
                        // Hurt types whose int value is 7 to 10 are never listed, and zero values
                        // are skipped as well.
                        if ((int)hurt.Key >= 7 && (int)hurt.Key <= 10)
                        {
                            continue;
                        }
                        string type = StringTable("Hurt" + (int)hurt.Key);
                        var pair = forge.GetHurt(hurt.Key);
                        int min = pair.Item1;
                        int max = pair.Item2;
                        // GetHurt supplies the pair shown; for example, (12, 18) reads "12-18".
                        SetCell(null, type, "" + min + "-" + max );
                    }
                }
                SetCell(null, StringTable("Durability"), forge.Durability.ToString() );
                SetCell(null, StringTable("Weight"), forge.Weight.ToString());
                string holeCount = string.Format(StringTable("UIQuenchHoleCount2"),forge.QuenchHoleCount);
                SetCell(null, StringTable("UIQuenchHoleCountTitle"), holeCount);
                DisableCell();

                if (forge.EffectId != null && forge.EffectId.Count > 0)
                {
                    foreach (string idStr in forge.EffectId)
                    {
                        if (!idStr.IsNullOrEmpty())
                        {
                            BufferItem effect = Game.Data.Get<BufferItem>(idStr);
                            if (effect != null)
                            {
                                SetEffectCell(null, effect.Name, effect.Desc);
                            }
                        }
                    }
                }
                DisableEffectCell();
            }
        }

        private void SetEffectCell(Sprite sprite, string str1, string str2)
        {
            // Stops once the cursor is past the last cell. A null cell also returns without moving
            // the cursor.
            if (effectCells.Count <= effectCellIndex)
                return;

            if (effectCells[effectCellIndex] == null)
                return;

            effectCells[effectCellIndex].Image = sprite;
            effectCells[effectCellIndex].Text_1 = str1;
            effectCells[effectCellIndex].Text_2 = str2;
            ++effectCellIndex;
        }

        /// <summary>
        /// 清空所有ForgeEffectCell
        /// </summary>
        private void DisableEffectCell()
        {
            // Runs Count minus the cursor times, blanking each remaining cell through
            // SetEffectCell.
            for (int i = effectCellIndex; i < effectCells.Count; i++)
                SetEffectCell(null, string.Empty, string.Empty);
        }
    }
}
