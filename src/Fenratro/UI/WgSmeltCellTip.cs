/*
 * Shows a property tip for a smelt material slot, hidden from Awake on. UpdtaeView expects data[0]
 * to be the anchoring RectTransform and data[1] an InventoryEx. It adds a name row and, for normal
 * items, hardness, durability and weight rows, then shows the tip at the anchor.
 */
using UnityEngine;
using Fenratro.Data;

namespace Fenratro.UI
{
    public class WgSmeltCellTip : WgPropertyTip
    {
        protected override void Awake()
        {
            base.Awake();
            Hide();
        }

        public override void UpdtaeView(params object[] data)
        {
            base.UpdtaeView(data);

            // Any exception here hides the tip instead of propagating, for example when fewer than
            // two arguments are passed.
            try
            {
                RectTransform target = data[0] as RectTransform;
                InventoryEx item = data[1] as InventoryEx;
                // With no item, or an item without data, the tip is hidden rather than shown
                // empty.
                if (item != null && item.Item != null)
                {
                    SetCell(null, item.Item.Name, string.Empty);
                    if (item.Item is NormalInventoryItem normalItem)
                    {
                        SetCell(null, StringTable("Hardness"), normalItem.Hardness.ToString());
                        SetCell(null, StringTable("Durability"), normalItem.Durability.ToString());
                        SetCell(null, StringTable("Weight"), normalItem.Weight.ToString());
                    }

                    // The anchor is set before Show so the tip is placed at the selected slot.
                    this.target = target;
                    Show();
                }
                else Hide();
            }
            catch
            {
                Hide();
            }
        }
    }
}
