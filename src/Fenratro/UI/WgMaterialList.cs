/*
 * Lists a recipe's materials and owns the make button. Either SetData overload stores the item id
 * and name, then creates one cell per material that the owner fills through setMaterialData, or
 * setForgeMaterialData for per-inventory counts. A confirm press locks the button, then either
 * passes the id and every tracked cell to startMaking or, when ShowConfirmButton(false) was set,
 * shows the not-enough tip. ResetData removes the cells and unlocks the button again.
 */
using System;
using System.Collections.Generic;
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgMaterialList : UIBlock
    {
        string itemId;
        string itemName;

        Dictionary<string, int> materials;

        [SerializeField]
        List<WgMaterialCell> materialList = new List<WgMaterialCell>();

        [SerializeField]
        private WgButton confirmButton;

        [SerializeField]
        private Text confirmButtonText;

        [SerializeField]
        private GameObject cellParent;

        [SerializeField]
        private WgMaterialCell cellPrefab;

        [SerializeField]
        private Text titleText;

        private bool canMake;

        public Action<WgMaterialCell, string, int> setMaterialData;

        public Action<WgMaterialCell, string, EnumArray<InventoryType, int>> setForgeMaterialData;

        public Action<string, List<WgMaterialCell>> startMaking;

        public Action<string> showTip;

        public Func<string, string> getStringTable;

        protected override void Awake()
        {
            base.Awake();

            materials = new Dictionary<string, int>();
        }

        protected override void Start()
        {
            base.Start();

            // getStringTable must be assigned before Start for the title to be filled; otherwise
            // the title is set to null.
            titleText.text = getStringTable?.Invoke("UIAlchemyMaterialTitle");
        }

        public void SetData(string id, string name, Dictionary<string, EnumArray<InventoryType, int>> materials)
        {
            itemId = id;
            itemName = name;

            ShowMaterial(materials);
        }

        private void ShowMaterial(Dictionary<string, EnumArray<InventoryType, int>> materials)
        {
            if (!materials.HasData())
            {
                return;
            }

            // Each cell is shown and tracked even when no fill callback is set, leaving it with
            // prefab content.
            foreach (var material in materials)
            {
                var cell = Instantiate(cellPrefab, cellParent.transform);
                string id = material.Key;
                EnumArray<InventoryType, int> needs = material.Value;

                setForgeMaterialData?.Invoke(cell, id, needs);

                cell.SetVisible(true);
                materialList.Add(cell);
            }
        }

        public void SetData(string id, string name, Dictionary<string, int> materials)
        {
            itemId = id;
            itemName = name;

            if (!materials.HasData())
            {
                return;
            }

            foreach (var material in materials)
            {
                ShowMaterial(material.Key, material.Value);
            }
        }

        private void ShowMaterial(string id, int needCount)
        {
            var cell = Instantiate(cellPrefab, cellParent.transform);
            setMaterialData?.Invoke(cell, id, needCount);

            cell.SetVisible(true);
            materialList.Add(cell);
        }

        public void ResetData()
        {
            // Clears the id and name by passing an empty dictionary, which returns before any cell
            // is made.
            SetData(string.Empty, string.Empty, new Dictionary<string, int>());

            // Without includeInactive only active cells are destroyed, and that happens at the end
            // of the frame, while materialList is emptied completely right away.
            var cellParents = cellParent.GetComponentsInChildren<WgMaterialCell>();

            foreach (var cell in cellParents)
            {
                Destroy(cell.gameObject);
            }

            materialList.Clear();

            // Undoes the lock that OnConfrim applies and restores the make state, then turns input
            // selection and navigation back on.
            UnlockConfirmButton(true);
            ShowConfirmButton(true);

            this.InputSelectable.enabled = true;
            this.Navigation.enabled = true;
        }

        public void SetButtonEvent()
        {
            // Each call adds one listener of each kind, and repeated calls stack, with every
            // listener firing on the same press.
            confirmButton.Confrim.DownEvent.AddListener(OnConfrim);
            confirmButton.SelectEvent.AddListener(OnSelect);
            confirmButton.DeselectEvent.AddListener(OnDeselect);
        }

        public void SetActive(bool enabled)
        {
            gameObject.SetActive(enabled);
        }

        /// <summary>
        /// False greys the label but leaves the button pressable, so a press then shows the
        /// not-enough tip instead of starting to make the item.
        /// </summary>
        public void ShowConfirmButton(bool enabled)
        {
            canMake = enabled;
            confirmButtonText.color = enabled ? Color.white : Color.gray;
        }

        public void SetButtonText(string text)
        {
            confirmButtonText.text = text;
        }

        /// <summary>
        /// The argument is the interactable value: true enables the button and false locks it.
        /// </summary>
        public void UnlockConfirmButton(bool lockState)
        {
            confirmButton.Interactable = lockState;
        }

        private void OnConfrim()
        {
            // Locks before branching, so even the not-enough branch leaves the button locked until
            // ResetData or UnlockConfirmButton(true).
            UnlockConfirmButton(false);

            if (canMake)
            {
                startMaking?.Invoke(itemId, materialList);
            }
            else
            {
                var str = getStringTable?.Invoke("UIAlchemyNotEnough");
                showTip?.Invoke(str);
            }
        }

        private void OnSelect()
        {
            // Tints the first Image found on the button itself or on its children.
            confirmButton.GetComponentInChildren<Image>().color = Color.red;
        }

        private void OnDeselect()
        {
            confirmButton.GetComponentInChildren<Image>().color = Color.white;
        }
    }
}
