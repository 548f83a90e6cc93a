/*
 * Fills the item detail pane. SetData sets the name, description and image. SetEffectData,
 * SetBuffData or SetNullCell then add rows under cellParent. ResetData clears the texts, the image
 * and the active rows before the next item is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgItemDetails : MonoBehaviour
    {
        [SerializeField]
        private Text nameText;

        [SerializeField]
        private Text DescriptionText;

        [SerializeField]
        private Image itemImage;

        [SerializeField]
        private Text EffectTitleText;

        [SerializeField]
        private Transform cellParent;

        [SerializeField]
        private WgAlchemyDetailEffects effectCellPrefab;

        [SerializeField]
        private WgAlchemyDetailEffects buffCellPrefab;

        public void SetData(string itemName, string desc, Sprite img)
        {
            nameText.text = itemName;
            DescriptionText.text = desc;
            itemImage.sprite = img;
        }

        public void ResetData()
        {
            nameText.text = string.Empty;
            DescriptionText.text = string.Empty;
            itemImage.sprite = null;

            // Without includeInactive, only active rows are found and destroyed, and removal
            // happens at the end of the frame.
            var cellParents = cellParent.GetComponentsInChildren<WgAlchemyDetailEffects>();

            foreach (var cell in cellParents)
            {
                Destroy(cell.gameObject);
            }
        }

        /// <summary>
        /// Adds one row per dictionary entry, with the key as label and the value as number. An
        /// empty dictionary adds no rows but still sets the title, and rows from earlier calls
        /// remain until ResetData.
        /// </summary>
        public void SetEffectData(string title, Dictionary<string, int> dic, bool usePercent)
        {
            EffectTitleText.text = title;
            foreach (var item in dic)
            {
                var cell = Instantiate(effectCellPrefab, cellParent);
                cell.SetValue(item.Key, item.Value, usePercent);
                cell.SetActive(true);
            }
        }

        public void SetBuffData(string title, string description)
        {
            EffectTitleText.text = title;
            // Buff rows use their own prefab but the same component type and parent, so ResetData
            // removes them along with effect rows.
            var cell = Instantiate(buffCellPrefab, cellParent);
            cell.SetBuffValue(description);
            cell.SetActive(true);
        }

        public void SetNullCell(string text)
        {
            var cell = Instantiate(effectCellPrefab, cellParent);
            // A placeholder row that shows the given text with value 0 and no percent formatting.
            cell.SetValue(text, 0, false);
            cell.SetActive(true);
        }

        public void SetActive(bool enabled)
        {
            gameObject.SetActive(enabled);
        }

        
    }
}
