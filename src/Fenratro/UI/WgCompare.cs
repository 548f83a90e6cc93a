/*
 * Fills a tooltip with a stat comparison between a current item (beforeEx) and a candidate
 * (afterEx). Rows are written into the child WgTipCell list in order, with index as the write
 * cursor. First comes a header row with the candidate's icon and name, then one row per compared
 * HurtType, then Weight and Durability, and any leftover cells are blanked. Each row shows the
 * absolute difference, styled with an up or down sprite and color.
 */
using Fenratro.Data;
using Fenratro.Utility;
using System;
using System.Linq;
using UnityEngine;

namespace Fenratro.UI
{
    public class WgCompare : WgTip
    {
        [SerializeField]
        private Sprite upSprite;

        [SerializeField]
        private Sprite downSprite;

        [SerializeField]
        private Color upColor;

        [SerializeField]
        private Color downColor;

        private int index = 0;
        private string[] text_1;
        private string[] text_2;
        
        protected override void Awake()
        {
            base.Awake();
            // Each row written takes the next cell, so the object needs as many WgTipCell children
            // as the header, hurt, weight and durability rows together.
            cells = GetComponentsInChildren<WgTipCell>().ToList();
            text_1 = new string[cells.Count];
            text_2 = new string[cells.Count];
            Hide();
        }

        public void ShowCompare(RectTransform targetTransform, InventoryEx beforeEx, InventoryEx afterEx)
        {
            // Without a candidate nothing is shown. A null beforeEx counts every value as zero, so
            // every nonzero candidate value shows as an increase.
            if (afterEx == null) { return; }

            index = 0;
            EquipInventoryItem before = beforeEx?.Item as EquipInventoryItem;
            EquipInventoryItem after = afterEx?.Item as EquipInventoryItem;
            Sprite icon = after?.Icon;

            SetCell(icon, after.Name, string.Empty);

            foreach (HurtType hurtType in Enum.GetValues(typeof(HurtType)))
            {
                if (hurtType == HurtType.None) { continue; }
                if ((int)hurtType >= 7 && (int)hurtType <= 10) { continue; } //當前狀態不比較

                int a = 0;
                if (beforeEx != null && beforeEx.Hurt.ContainsKey(hurtType))
                {
                    a = beforeEx.GetHurt(hurtType).Item2;
                }

                int b = 0;
                if (afterEx.Hurt.ContainsKey(hurtType))
                {
                    b = afterEx.GetHurt(hurtType).Item2;
                }

                // A type that is absent or zero in both items gets no row.
                if (a == 0 && b == 0) { continue; }

                string name = StringTable($"Hurt{(int)hurtType}");
                // The arguments are passed as after, then before, so the shown change is candidate
                // minus current.
                SetCompareCell(name, b, a);
            }
            
            int beforeWeight = before == null ? 0 : before.Weight;
            SetCompareCell(StringTable("Weight"), after.Weight, beforeWeight);

            int beforeDurabilit = before == null ? 0 : before.Durability;
            SetCompareCell(StringTable("Durability"), after.Durability, beforeDurabilit);
            
            for (int i = index; i < cells.Count; i++)
            {
                SetCell(null, string.Empty, string.Empty); //清空
            }

            target = targetTransform;
            Show();
        }

        private void SetCell(Sprite sprite, string name, string desc)
        {
            cells[index].Image = sprite;
            cells[index].Text_1 = name;
            cells[index].Text_2 = desc;
            index++;
        }

        private void SetCompareCell(string name, int a, int b)
        {
            // Example: after 15 and before 12 give 3 in upColor with upSprite. 10 and 12 give 2 in
            // the down style. Equal values show 0 in white with no sprite.
            int count = a - b;
            Color color = Color.white;
            Sprite sprite = null;
            if (count > 0)
            {
                color = upColor;
                sprite = upSprite;
            }
            else if (count < 0)
            {
                color = downColor;
                sprite = downSprite;
            }

            string desc = Mathf.Abs(count).ToString();
            // The color is set on the current cell before SetCell advances index.
            cells[index].Color_2 = color;
            SetCell(sprite, name, desc);
        }

        private void SetHurtCompareCell(string name, int min_a, int max_a, int min_b, int max_b)
        {
            int count_1 = min_a - min_b;
            int count_2 = max_a - max_b;
            // The style follows only the max difference, and zero counts as down. Example: min 5
            // and max 9 against min 3 and max 10 show 2-1 in the down style.
            Color color = count_2 > 0 ? upColor : downColor;
            Sprite sprite = count_2 > 0 ? upSprite : downSprite;

            string desc = $"{Mathf.Abs(count_1).ToString()}-{Mathf.Abs(count_2)}";
            cells[index].Color_2 = color;
            SetCell(sprite, name, desc);
        }
    }


}
