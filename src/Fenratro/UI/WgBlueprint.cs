/*
 * Shows the selected blueprint: the forged item's icon, up to eight material slots, a forge
 * property preview, and the money held against the cost. A BlueprintController drives it through
 * four events attached in the Controller setter. Slot confirm, cancel, select and deselect go back
 * to that controller, which opens the inventory, clears slots or shows tips. A shared highlight
 * follows the selected slot and stays on it while that slot's inventory is open.
 */
using System.Linq;
using System.Collections.Generic;
using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Fenratro.UI
{
    public class WgBlueprint : UIBlock
    {
        [SerializeField]
        private WgForgeProperty forgeProperty;

        [SerializeField]
        private Image itemIcon;

        [SerializeField]
        private GameObject materialsParent;

        [SerializeField]
        private Image highlight;

        [SerializeField]
        private WgTipCell haveMoney;

        [SerializeField]
        private WgTipCell costMoney;

        /// <summary>
        /// Slot cells in child order, cached in Awake. UpdateMaterials maps data entry i to
        /// materials[i].
        /// </summary>
        private List<WgMaterial> materials = new List<WgMaterial>();

        private StringTableController stringTable;

        private BlueprintController controller;

        /// <summary>
        /// Detaches the old controller's four events before attaching the new one, so the widget
        /// reacts to one controller at a time.
        /// </summary>
        public BlueprintController Controller
        {
            get { return controller; }
            set
            {
                if (controller != null)
                {
                    controller.UpdateForgeProperty -= UpdateForgeProperty;
                    controller.UpdateMaterials -= UpdateMaterials;
                    controller.SetMaterialImage -= SetMaterialImage;
                    controller.SetForgeItemImage -= SetForgeItemImage;
                    if (value == null) return;
                }

                controller = value;

                controller.UpdateForgeProperty += UpdateForgeProperty;
                controller.UpdateMaterials += UpdateMaterials;
                controller.SetMaterialImage += SetMaterialImage;
                controller.SetForgeItemImage += SetForgeItemImage;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            stringTable = new StringTableController();
            // GetComponentsInChildren without includeInactive returns only active components, so
            // the slot cells must be active when Awake runs.
            materials = materialsParent.GetComponentsInChildren<WgMaterial>().ToList();
        }

        protected override void OnDestroy()
        {
            if (controller != null)
            {
                controller.UpdateForgeProperty -= UpdateForgeProperty;
                controller.UpdateMaterials -= UpdateMaterials;
                controller.SetMaterialImage -= SetMaterialImage;
                controller.SetForgeItemImage -= SetForgeItemImage;
            }
        }

        /// <summary>
        /// Passes equip, final, forge and hurtAddition in the order that WgForgeProperty.UpdtaeView
        /// reads them, data[0] to data[3].
        /// </summary>
        public void UpdateForgeProperty(EquipInventoryItem equip, ForgeItem forge, InventoryEx final, int hurtAddition)
        {
            if (forgeProperty != null)
                forgeProperty.UpdtaeView(equip, final, forge, hurtAddition);
            forgeProperty.gameObject.SetActive(true);
        }

        public void SetForgeItemImage(Sprite sprite)
        {
            itemIcon.overrideSprite = sprite;
        }

        /// <summary>
        /// Rebuilds the slots on each call. Every cell is hidden, then one cell per data entry is
        /// labelled with Item1, shown, given the shared sprite, and wired with its Item2 type and
        /// Item3 part.
        /// </summary>
        public void UpdateMaterials(Sprite sprite, List<(string, BluePrintType, EquipPart)> data)
        {
            gameObject.SetActive(true);
            materials.ForEach(cell => cell.gameObject.SetActive(false));
            int index = 0;
            foreach (var material in data)
            {
                // Only eight cells are used. A ninth entry logs an error and stops the loop,
                // leaving the first eight shown.
                if (index >= 8)
                {
                    Logger.LogError("素材超過8個");
                    return;
                }

                WgMaterial cell = materials[index];
                RectTransform rect = cell.transform as RectTransform;
                // A copy is made per iteration so that each lambda captures its own slot index.
                int idx = index;

                // Cells are reused across calls, so their old listeners are removed first;
                // otherwise one press would also fire every earlier blueprint's handlers.
                cell.Confrim.DownEvent.RemoveAllListeners();
                cell.Cancel.DownEvent.RemoveAllListeners();
                cell.SelectEvent.RemoveAllListeners();
                cell.DeselectEvent.RemoveAllListeners();

                cell.Confrim.DownEvent.AddListener(() => MaterialOnConfrimDown(idx, material.Item3.PartType, material.Item3.Materials));
                cell.Cancel.DownEvent.AddListener(() => MaterialOnCancelDown(idx, material.Item3.PartType));
                cell.SelectEvent.AddListener(() => MaterialOnSelect(idx, material.Item3.PartType, rect, material.Item2, material.Item3));
                cell.DeselectEvent.AddListener(() => MaterialOnDeselect(idx, material.Item3.PartType));

                cell.GetComponentInChildren<Text>().text = material.Item1;
                cell.gameObject.SetActive(true);
                cell.SetImage(sprite);
                ++index;
            }
        }

        private void MaterialOnConfrimDown(int index, EquipPartType equipPart, List<InventoryType> types)
        {
            // Marks the slot as held, so the deselect caused by the inventory overlay taking focus
            // keeps the highlight on.
            materials[index].HoldDown = true;
            controller.OpenInvnetory?.Invoke(index, equipPart, types);
            controller.HideMaterialTip?.Invoke();
        }

        private void MaterialOnCancelDown(int index, EquipPartType equipPart)
        {
            controller.SetMaterial(index, equipPart, null);
        }

        private void MaterialOnSelect(int index, EquipPartType equipPart, RectTransform rect, BluePrintType type, EquipPart part)
        {
            // When focus returns to a held slot, the hold is cleared, so its next deselect hides
            // the highlight again.
            if (materials[index].HoldDown)
            {
                materials[index].HoldDown = false;
            }
            materials[index].DoSharedImageTransition(highlight);
            InventoryEx itemEx = controller.GetCellItem(index);
            controller.ShowMaterialTip?.Invoke(rect, type, part, itemEx);
        }

        private void MaterialOnDeselect(int index, EquipPartType equipPart)
        {
            if (!materials[index].HoldDown)
            {
                highlight.gameObject.SetActive(false);
            }
            controller.HideMaterialTip?.Invoke();
        }

        public void SetMaterialImage(int index, EquipPartType equipPart, Sprite sprite)
        {
            materials[index].SetImage(sprite);
        }

        public void UpdateMoney(int have, int costs)
        {
            haveMoney.Text_2 = have.ToString();
            costMoney.Text_2 = costs.ToString();
            haveMoney.Color_2 = Color.green;
            // For example, with 100 held and a cost of 150, the cost shows in red; a cost of 100
            // or less stays green.
            costMoney.Color_2 = costs > have ? Color.red : Color.green;
        }
    }
}
