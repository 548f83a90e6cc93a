/*
 * Fills the nickname details pane with a title, a description and one cell per nonzero stat
 * effect. The title and stat labels come through delegates supplied by the owning form.
 */
using Fenratro.Data;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgNicknameDetails : UIWidget
    {
        [SerializeField]
        private Text descriptionText = null;
        [SerializeField]
        private WgTipCell cellPrefab;
        [SerializeField]
        private Transform cellParent;

        private List<WgTipCell> effectCells = new List<WgTipCell>();

        public Func<string, string> StringTable;
        public Action<string> UpdateTitle;
        public Action<bool> SetEffectTitleActive;

        public void SetData(NicknameItem item)
        {
            // A null item clears only the description; the title and the previous effect cells
            // stay.
            if (item == null)
            {
                descriptionText.text = string.Empty;
                return;
            }

            UpdateTitle?.Invoke(item.Name);
            SetDetails(item.Description);
            SetEffect(item.Effect);
        }

        private void SetDetails(string desc)
        {
            // Cleared first so the new description replaces the old text instead of being appended
            // to it.
            descriptionText.text = string.Empty;
            descriptionText.text += desc;
        }

        private void SetEffect(EnumArray<CharacterProperty, int> effect)
        {
            // Old cells are destroyed first, and the effect title is hidden when there is no
            // effect data.
            ClearEffects();
            SetEffectTitleActive?.Invoke(true);

            if (effect == null || !effect.HasData())
            {
                SetEffectTitleActive?.Invoke(false);
                return;
            }

            foreach (var item in effect)
            {
                if (item.Value != 0)
                {
                    var cell = Instantiate(cellPrefab, cellParent, false);

                    // The label key is "CharacterProperty" plus the enum's integer. The value gets
                    // a sign only when positive, so 5 shows "+5" and -3 shows "-3"; zero values
                    // are skipped above.
                    var key = StringTable?.Invoke("CharacterProperty" + (int)item.Key);
                    cell.Text_1 = key;
                    cell.Text_2 = (item.Value > 0 ? "+" : "") + item.Value;

                    cell.gameObject.SetActive(true);
                    effectCells.Add(cell);
                }
            }
        }

        private void ClearEffects()
        {
            if (effectCells.HasData())
            {
                foreach (var cell in effectCells)
                {
                    Destroy(cell.gameObject);
                }

                effectCells.Clear();
            }
        }
    }
}
