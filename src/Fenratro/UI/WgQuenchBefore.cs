/*
 * Lists an equipment piece's properties before quenching: its quality-prefixed name with its
 * description, then each base effect, then any quench effects it already has.
 */
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgQuenchBefore : WgPropertyTip
    {
        [SerializeField]
        private Text titleText;

        /// <summary>
        /// data[0] must be an InventoryEx whose Item is an EquipInventoryItem. A missing or
        /// non-InventoryEx entry sets only the title.
        /// </summary>
        public override void UpdtaeView(params object[] data)
        {
            base.UpdtaeView(data);
            if (titleText != null)
            {
                titleText.text = StringTable("UIQuenchBeforeTitle");
            }

            if (data.Length >= 1)
            {
                var itemEx = data[0] as InventoryEx;
                if (itemEx != null)
                {
                    var equip = itemEx.Item as EquipInventoryItem;

                    // The quality title is joined directly in front of the equipment name, with
                    // nothing between them.
                    var qualityTitle = itemEx.QualityTitle;
                    string name = qualityTitle + equip.Name;
                    SetCell(null, name, equip.Description);
                    if (equip.EffectId != null && equip.EffectId.Count > 0)
                    {
                        // Effect ids are looked up in Game.Data as BufferItem; empty ids and ids
                        // with no record add no row.
                        foreach (var effectId in equip.EffectId)
                        {
                            if (!effectId.IsNullOrEmpty())
                            {
                                var buffer = Game.Data.Get<BufferItem>(effectId);
                                if (buffer != null)
                                {
                                    var effect_name = buffer.Name;
                                    var effect_desc = buffer.Desc;
                                    SetCell(null, effect_name, effect_desc);
                                }
                            }
                        }
                    }
                    // 如果原裝備已有鍛造過效果，則持續顯示
                    if (itemEx.QuenchEffect != null && itemEx.QuenchEffect.Count > 0)
                    {
                        foreach (var effectId in itemEx.QuenchEffect)
                        {
                            if (!effectId.IsNullOrEmpty())
                            {
                                var buffer = Game.Data.Get<BufferItem>(effectId);
                                if (buffer != null)
                                {
                                    var effect_name = buffer.Name;
                                    var effect_desc = buffer.Desc;
                                    SetCell(null, effect_name, effect_desc);
                                }    
                            }
                        }
                    }
                }
            }

            DisableCell();
        }

        /// <summary>
        /// Adds a damage row whose label uses the key "Hurt" plus the enum's integer and whose
        /// value is the plain number.
        /// </summary>
        private void SetHurt(HurtType type, int hurt)
        {
            var key = StringTable("Hurt" + (int)type);
            SetCell(null, key, hurt.ToString());
        }
    }
}
