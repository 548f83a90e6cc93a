/*
 * Fills a property tip from positional arguments after the base view update: an equipment item in
 * the first slot sets a name and description cell, a forge item in the second is walked entry by
 * entry, and DisableCell always runs last.
 */
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.UI
{
    public class WgBaseProperty : WgPropertyTip
    {
        public override void UpdtaeView(params object[] data)
        {
            base.UpdtaeView(data);

            // A first argument that is not an EquipInventoryItem is skipped.
            if (data.Length >= 1)
            {
                EquipInventoryItem equip = data[0] as EquipInventoryItem;
                if (equip != null)
                {
                    SetCell(null, equip.Name, equip.Description);
                    _ = equip.EffectId;
                }
            }

            if (data.Length >= 2)
            {
                ForgeItem forge = data[1] as ForgeItem;
                for (int i = 0; i < forge.HurtRangs.Count; i++)
                {
                    SetHurtRang(forge.HurtRangs[i]) ;
                }
                StringTable("Durability");
            }
            DisableCell();
        }

        private void SetHurtRang(HurtRang hurt)
        {
        }

        private void SetRange(string hurt, int min, int max)
        {
            // The localized HurtRang text is the format string, with min and max filling its first
            // and second placeholders.
            string desc = string.Format(StringTable("HurtRang"), min, max);
            SetCell(null, hurt, desc);
        }
    }
}
