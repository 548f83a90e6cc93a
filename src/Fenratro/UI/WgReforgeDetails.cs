/*
 * Fills the reforge tip, which compares an equipment item before reforging (preItemEx) with the
 * result (lastItemEx) and lists the required materials. Four cell pools are filled in order, each
 * with its own running index: the base rows from WgPropertyTip, the added cells that show a new
 * value beside a stat, the effect cells and the material cells. SetInfo resets every index, writes
 * rows in a fixed order, then calls the matching Disable method so cells left from an earlier call
 * are cleared. Without lastItemEx, only the current values are shown.
 */
using Fenratro.Data;
using Fenratro.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgReforgeDetails : WgPropertyTip
    {
        [SerializeField]
        private Text materialsTitle;
        [SerializeField]
        private List<WgReforgeEffectTipCell> effectCells;
        [SerializeField]
        private List<WgReforgeMaterialCell> materialCells;
        [SerializeField]
        private List<WgTipCell> addedCells;

        /// <summary>
        /// Running positions in effectCells, materialCells and addedCells; each Set method writes
        /// at its index and advances it, and returns without writing once its pool is full.
        /// </summary>
        private int effectCellIndex = 0;
        private int materialCellIndex = 0;
        private int addedIndex = 0;

        public void SetInfo(InventoryEx preItemEx, InventoryEx lastItemEx, List<object[]> materials)
        {
            // Only equipment items are shown; any other item, or a null preItemEx, leaves the tip
            // unchanged.
            var defaultItem = preItemEx?.Item as EquipInventoryItem;
            if (defaultItem == null)
            {
                return;
            }

            index = 0;
            effectCellIndex = 0;
            materialCellIndex = 0;
            addedIndex = 0;
            // Shown by default; DisableMaterialCells hides it again when no material cell was
            // filled.
            materialsTitle.gameObject.SetActive(true);

            // Without a result item no added cell is used, so all of them are hidden up front.
            if (lastItemEx == null)
            {
                DisableAddedCells();
            }

            // The name row uses the result's quality title when there is a result, and the current
            // item's title otherwise.
            string qualityName = lastItemEx != null ? lastItemEx.QualityTitle : preItemEx.QualityTitle;
            SetCell(null, $"{qualityName}{defaultItem.Name}", string.Empty);
            // The level value comes from the key InventoryLevel followed by the level as an
            // integer, for example InventoryLevel3 for level 3.
            SetCell(null, $"{StringTable("InventoryLevel")}：", StringTable($"InventoryLevel{(int)preItemEx.Level}"));

            string title = $"{StringTable("Weight")}：";
            SetCell(null, title, preItemEx.Weight.ToString());
            // Added cells are consumed in this order: weight, durability, then each listed damage
            // type that the result also has. upDown is 1 if the new value is higher, -1 if lower
            // and 0 if equal; a weight of 12 becoming 10 gives -1 and a green cell, while equal
            // values hide the cell.
            if (lastItemEx != null)
            {
                int upDown = lastItemEx.Weight > preItemEx.Weight ? 1 :
                             lastItemEx.Weight < preItemEx.Weight ? -1 : 0;
                SetAddedCell(lastItemEx.Weight.ToString(), upDown);
            }

            title = $"{StringTable("Durability")}：";
            SetCell(null, title, preItemEx.Durability.ToString());
            if (lastItemEx != null)
            {
                int upDown = lastItemEx.Durability > preItemEx.Durability ? 1 :
                             lastItemEx.Durability < preItemEx.Durability ? -1 : 0;
                SetAddedCell(lastItemEx.Durability.ToString(), upDown);
            }

            if (preItemEx.Hurt.HasData())
            {
                foreach (KeyValuePair<HurtType, int> pair in preItemEx.Hurt)
                {
                    var k = pair.Key;
                    // Skips zero entries and the HurtType values 7 to 10.
                    if (pair.Value != 0 && ((int)k < 7 || (int)k > 10))
                    {
                        var (min, max) = preItemEx.GetHurt(k);
                        title = $"{StringTable($"Hurt{(int)k}")}：";
                        SetCell(null, title, $"{min}-{max}");

                        // The change is judged on the maximum only: 10-20 becoming 12-18 gives -1
                        // even though the minimum rose. Damage types that are absent or zero on
                        // the result get no added cell.
                        if (lastItemEx != null && lastItemEx.Hurt.ContainsKey(k) && lastItemEx.Hurt[k] != 0)
                        {
                            var (lastMin, lastMax) = lastItemEx.GetHurt(k);
                            int upDown = lastMax > max ? 1 :
                                         lastMax < max ? -1 : 0;
                            SetAddedCell($"{lastMin}-{lastMax}", upDown);
                        }
                    }

                }
            }
            // DisableCell is called after the last base row.
            DisableCell();

            // First pass, run only when there is a result item: effects on the old item that the
            // result lacks are listed struck through in grey. Empty and "0" IDs are skipped, and
            // an ID with no BufferItem is logged and skipped.
            var effectIds = preItemEx.EffectId;
            if (effectIds.HasData() && lastItemEx != null)
            {
                foreach (var effectId in effectIds)
                {
                    if (!effectId.IsNullOrEmpty() && !effectId.Equals("0") &&
                        !lastItemEx.EffectId.Exists(e => e == effectId))
                    {
                        var buffItem = Game.Data.Get<BufferItem>(effectId);
                        if (buffItem == null)
                        {
                            Logger.LogError($"找不到 ID = {effectId} 的 Buffer");
                            continue;
                        }

                        SetEffectCell($"{buffItem.Name}：", buffItem.Desc, true);
                    }
                }
            }

            // Next come the result's effects, or the current item's when there is no result, shown
            // in normal colours.
            var descEffectIds = lastItemEx?.EffectId ?? preItemEx.EffectId;
            if (descEffectIds.HasData())
            {
                foreach (var effectId in descEffectIds)
                {
                    if (!effectId.IsNullOrEmpty() && !effectId.Equals("0"))
                    {
                        var buffItem = Game.Data.Get<BufferItem>(effectId);
                        if (buffItem == null)
                        {
                            Logger.LogError($"找不到 ID = {effectId} 的 Buffer");
                            continue;
                        }

                        SetEffectCell($"{buffItem.Name}：", buffItem.Desc);
                    }
                }
            }

            // Quench effects are chosen the same way, from the result if present, and are listed
            // after the other effects.
            var quenchEffectIds = lastItemEx?.QuenchEffect ?? preItemEx.QuenchEffect;
            if (quenchEffectIds.HasData())
            {
                foreach (var effectId in quenchEffectIds)
                {
                    if (!effectId.IsNullOrEmpty() && !effectId.Equals("0"))
                    {
                        var buffItem = Game.Data.Get<BufferItem>(effectId);
                        if (buffItem == null)
                        {
                            Logger.LogError($"找不到 ID = {effectId} 的 Buffer");
                            continue;
                        }

                        SetEffectCell($"{buffItem.Name}：", buffItem.Desc);
                    }
                }
            }
            // Remaining effect cells are blanked with empty text and no strike line rather than
            // hidden.
            DisableEffectCells();

            // Each material entry is an object array: the InventoryEx at index 0, the required
            // count at 1 and whether enough is held at 2. A value of the wrong type falls back to
            // null, 0 or false, and null entries use no cell.
            if (materials.HasData())
            {
                foreach (var item in materials)
                {
                    if (item != null)
                    {
                        InventoryEx itemEx = null;
                        if (item[0] is InventoryEx inventoryEx)
                        {
                            itemEx = inventoryEx;
                        }
                        int count = (item[1] is int count_1) ? count_1 : 0;
                        bool isEnough = (item[2] is bool isEnough_1) ? isEnough_1 : false;

                        SetMaterialCell(itemEx, count, isEnough);
                    }
                }
            }
            DisableMaterialCells();
        }

        /// <summary>
        /// A deleted effect gets a grey name and description; otherwise the name is orange and the
        /// description green.
        /// </summary>
        private void SetEffectCell(string name, string desc, bool isDelete = false)
        {
            if (effectCellIndex >= effectCells.Count)
            {
                return;
            }

            effectCells[effectCellIndex].Image = null;
            effectCells[effectCellIndex].Text_1 = name;
            effectCells[effectCellIndex].Text_2 = desc;
            effectCells[effectCellIndex].SetDelete(isDelete);

            effectCells[effectCellIndex].Color_1 = isDelete ? new Color(0.50f, 0.50f, 0.50f) : new Color(1.00f, 0.56f, 0.17f);
            effectCells[effectCellIndex].Color_2 = isDelete ? new Color(0.50f, 0.50f, 0.50f) : new Color(0.02f, 0.91f, 0.34f);

            ++effectCellIndex;
        }

        private void DisableEffectCells()
        {
            for (int i = effectCellIndex; i < effectCells.Count; ++i)
            {
                SetEffectCell(string.Empty, string.Empty, false);
            }
        }

        /// <summary>
        /// A null item blanks the cell's image and texts but still uses the slot. Otherwise the
        /// second text is the require label followed by the count (a count of 3 gives the label
        /// then 3), and the not-enough mark is shown when isEnough is false.
        /// </summary>
        private void SetMaterialCell(InventoryEx itemEx, int needCount, bool isEnough)
        {
            if (materialCellIndex >= materialCells.Count)
            {
                return;
            }

            if (itemEx == null)
            {
                materialCells[materialCellIndex].Image = null;
                materialCells[materialCellIndex].Text_1 = string.Empty;
                materialCells[materialCellIndex].Text_2 = string.Empty;
                ++materialCellIndex;
                return;
            }

            materialCells[materialCellIndex].Image = itemEx.Item?.Icon;
            materialCells[materialCellIndex].Text_1 = itemEx.Item?.Name;
            materialCells[materialCellIndex].Color_1 = itemEx.LevelColor;
            materialCells[materialCellIndex].Text_2 = $"{StringTable("UIReforgeMaterialRequire")}{needCount}";
            materialCells[materialCellIndex].ShowNotEnough(!isEnough);

            ++materialCellIndex;
        }

        /// <summary>
        /// i is 0 only when no material was set, which is when the materials title is hidden; the
        /// remaining cells are blanked through SetMaterialCell.
        /// </summary>
        private void DisableMaterialCells()
        {
            for (int i = materialCellIndex; i < materialCells.Count; ++i)
            {
                if (i == 0)
                {
                    materialsTitle.gameObject.SetActive(false);
                }
                SetMaterialCell(null, 0, false);
            }
        }

        /// <summary>
        /// An empty value or a change of 0 hides the cell but still advances addedIndex, so later
        /// cells keep their slots. A rise tints the image red and a fall tints it green.
        /// </summary>
        private void SetAddedCell(string value, int upOrDown)
        {
            if (addedIndex >= addedCells.Count)
            {
                return;
            }

            if (!value.IsNullOrEmpty() && upOrDown != 0)
            {
                addedCells[addedIndex].Text_1 = value;
                addedCells[addedIndex].Text_2 = string.Empty;

                Color col = Color.white;
                switch (upOrDown)
                {
                    case -1:
                        col = Color.green;
                        break;
                    case 1:
                        col = Color.red;
                        break;
                }
                addedCells[addedIndex].ImageColor = col;
                addedCells[addedIndex].gameObject.SetActive(true);
            }
            else
            {
                addedCells[addedIndex].gameObject.SetActive(false);
            }

            ++addedIndex;
        }

        /// <summary>
        /// Hides every added cell from addedIndex to the end.
        /// </summary>
        private void DisableAddedCells()
        {
            for (int i = addedIndex; i < addedCells.Count; ++i)
            {
                SetAddedCell(string.Empty, 0);
            }
        }
    }
}
