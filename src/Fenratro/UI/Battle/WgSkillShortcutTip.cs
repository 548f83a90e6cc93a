/*
 * Shows a skill's tooltip. The first row holds the icon, name and damage type, and each later row
 * pairs a localized label with a value: AP cost, mana cost, target selector, basic attack and buff
 * names. Awake gathers the WgTipCell children in hierarchy order, writes each row's label once and
 * hides the panel, so ShowTip only fills the value column.
 */
using Fenratro.Data;
using System;
using System.Linq;
using UnityEngine;

namespace Fenratro.UI.Battle
{
    public class WgSkillShortcutTip : WgTip
    {
        /// <summary>
        /// Ordinals index cells, so the child rows must be ordered Name, ApCost, ManaCost,
        /// Selector, Attack, Buffer.
        /// </summary>
        enum Tip
        {
            Name,
            ApCost,
            ManaCost,
            /// <summary>
            /// 打到的目標
            /// </summary>
            Selector,
            Attack,
            Buffer
        }

        protected override void Awake()
        {
            base.Awake();
            cells = GetComponentsInChildren<WgTipCell>().ToList();
            // Starts at 1 because row 0 is the header row with icon and name; row 2, for instance,
            // gets the label key "SkillTipManaCost".
            for (int i = 1; i != cells.Count; i++)
            {
                Tip tip = (Tip)i;
                cells[i].Text_1 = StringTable("SkillTip" + tip.ToString());
                cells[i].Image = null;
            }
            Hide();
        }

        public void ShowTip(RectTransform pos, SkillNodeItem item)
        {
            if (item == null)
            {
                return;
            }
            target = pos;
            Show();
            // The header row is written only for a skill with a Parent; otherwise it keeps
            // whatever it showed before.
            if(item.Parent != null)
            {
                _ = item.Parent;
                var icon = item.Icon; 
                var type = StringTable("Hurt" + ((int)item.HurtType));
                cells[0].Image = icon;
                cells[0].Text_1 = item.Name;
                cells[0].Text_2 = type;
            }
            
            SetCell(Tip.ApCost, item.ActionPointCost.ToString());
            SetCell(Tip.ManaCost, item.ManaCost.ToString());
            SetCell(Tip.Attack, item.BasicAttack.ToString());
            var selector = string.Empty;
            if (item.Selector != null)
            {
                // The selector text joins the localized name of the selector's runtime type with
                // the localized affected-type string.
                selector += StringTable(item.Selector.GetType().Name);
                selector += StringTable("Affected" + ((int)item.AffectedType));
            };
            SetCell(Tip.Selector, selector);
            var buffer = string.Empty;
            if(item.Buffer != null && item.Buffer.Count > 0)
            {
                foreach (var bf in item.Buffer)
                {
                    // Each buff name is followed by a comma, the last one included.
                    buffer += bf.Name + ",";
                }
            }
            SetCell(Tip.Buffer, buffer);
        }

        private void SetCell(Tip idx, string value)
        {
            cells[(int)idx].Text_2 = value;
        }
    }
}
