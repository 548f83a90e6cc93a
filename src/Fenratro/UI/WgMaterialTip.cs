/*
 * Tip that shows a blueprint part's material requirements. With an item, it lists the item name
 * and its hardness, durability and weight; without one, it lists the part type and the accepted
 * material types. Unused cells are disabled after filling. A coroutine then turns on the layout
 * and lifts the tip if its bottom would drop below 0. Hiding the tip stops that coroutine.
 */
using DG.Tweening;
using Fenratro.Data;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgMaterialTip : WgPropertyTip
    {
        [SerializeField]
        private Sprite warning;

        /// <summary>
        /// This is the running layout pass, or null if there is none. Hide uses it to stop a pass
        /// that is still pending.
        /// </summary>
        private Coroutine coroutine;

        protected override void Awake()
        {
            base.Awake();
            // The tip starts hidden.
            Hide();
        }

        public override void Hide()
        {
            if (coroutine != null)
                StopCoroutine(coroutine);
            coroutine = null;
            base.Hide();
        }

        public override void UpdtaeView(params object[] data)
        {
            base.UpdtaeView(data);
        }

        public void ShowMaterialTip(RectTransform targetTransform, BluePrintType type, EquipPart part, InventoryEx item)
        {
            index = 0;
            if (item != null && item.Item != null)
            {
                SetCell(null, item.Item.Name, string.Empty);
                string partText = string.Empty;
                // Material names are joined with "、". For example, two materials give
                // "first、second", and an empty list gives an empty string.
                for (int i = 0; i < part.Materials.Count; i++)
                {
                    if (i != 0)
                        partText += "、";
                    partText += StringTable($"InventoryType{(int)part.Materials[i]}");
                }
                SetCell(warning, partText, string.Empty);
                // With an item, the materials row, which is the second cell filled, is hidden
                // again.
                SetCellActive(1, false);

                NormalInventoryItem normal = item.Item as NormalInventoryItem;
                SetCell(null, StringTable("Hardness"), normal.Hardness.ToString());
                SetCell(null, StringTable("Durability"), normal.Durability.ToString());
                SetCell(null, StringTable("Weight"), normal.Weight.ToString());
            }
            else
            {
                SetCell(null,
                        StringTable($"EquipPartType{(int)part.PartType}"),
                        string.Empty);

                string partText = string.Empty;
                for (int i = 0; i < part.Materials.Count; i++)
                {
                    if (i != 0)
                        partText += "、";
                    partText += StringTable($"InventoryType{(int)part.Materials[i]}");
                }
                SetCell(warning, partText, string.Empty);
            }
            DisableCell();
            target = targetTransform;
            Show();
            coroutine = StartCoroutine(UpdateLayout());
        }

        /// <summary>
        /// Waits for the end of the frame, enables the VerticalLayoutGroup, and waits another frame
        /// so the new size is applied. It then takes the bottom as y minus the height. For example,
        /// y = 50 and a height of 120 give a bottom of -70, so the tip moves up by 70 to y = 120.
        /// </summary>
        private IEnumerator UpdateLayout()
        {
            yield return new WaitForEndOfFrame();
            GetComponent<VerticalLayoutGroup>().enabled = true;
            yield return new WaitForEndOfFrame();
            float fallOutScreen = transform.position.y - GetComponent<RectTransform>().rect.height;
            float delta = 0 - fallOutScreen;
            if (delta > 0)
            {
                transform.position = new Vector3(transform.position.x, transform.position.y + delta, 0);
            }
        }

        /// <summary>
        /// Rounds up to a band of 33 and looks up its label. For example, 33 gives level 1, 34 and
        /// 66 give level 2, and 0 gives level 0.
        /// </summary>
        public string NumberToLevel(int number)
        {
            int level = number / 33;
            if (number % 33 > 0)
                level++;
            return StringTable($"EffectLevel{level}");
        }
    }
}
