/*
 * Shows the chosen dish with one WgCookMaterialCell per ingredient and a confirm button that cooks
 * it. Cell contents come from the setMaterialData callback. Cooking reports consumed ingredients
 * through removeItem and the new dish through addItem, so the owner keeps the inventory while the
 * cells hold a local copy of the counts. ResetData has to run before each SetData, because SetData
 * adds cells without removing old ones.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

using Fenratro.Controller;

namespace Fenratro.UI {
    /// <summary>
    /// 料理材料列表
    /// </summary>
    public class WgCookMaterialsList : UIBlock {
        [SerializeField]
        List<WgCookMaterialCell> materialList = new List<WgCookMaterialCell>();

        [SerializeField]
        Image itemImage = null;
        [SerializeField]
        Text itemNameText = null;
        [SerializeField]
        WgButton confirmButton = null;
        [SerializeField]
        Transform cellParent = null;
        [SerializeField]
        WgCookMaterialCell cellPrefab = null;

        string itemId;
        string itemName;
        Dictionary<string, int> materials;
        public Action<WgCookMaterialCell, string, int> setMaterialData;//設置材料格內資訊
        public Action<string, int> addItem;//增加料理物品數量
        public Action<string, int> removeItem;//減少材料物品數量
        /// <summary>
        /// Raised when an ingredient runs short, so the owner can move focus away from this block.
        /// </summary>
        public Action returnCurrentSelectable;

        protected override void Awake() {
            base.Awake();
            materials = new Dictionary<string, int>();
        }
        protected override void Start() {
            base.Start();
        }

        public void SetData(Sprite img, string itemId, string itemName, Dictionary<string, int> materials) {
            itemImage.sprite = img;
            this.itemId = itemId;
            this.itemName = itemName;
            itemNameText.text = itemName;
            ShowMaterial(materials);
        }
        void ShowMaterial(Dictionary<string, int> materials) {
            foreach (var material in materials) {
                WgCookMaterialCell materialCell = Instantiate<WgCookMaterialCell>(cellPrefab, cellParent);
                // The callback fills the cell from the ingredient id and required amount; with no
                // callback attached, the cell keeps its prefab contents.
                setMaterialData?.Invoke(materialCell, material.Key, material.Value);
                materialCell.SetCellActive(true);
                materialList.Add(materialCell);
            }
        }

        public void ResetData() {
            // An empty map clears the header image and name without creating any cells.
            SetData(null, string.Empty, string.Empty, new Dictionary<string, int>());
            // Old cells are found under cellParent rather than through materialList. Only active
            // ones are picked up, and Destroy takes effect at the end of the frame.
            WgCookMaterialCell[] materialCellArray = cellParent.GetComponentsInChildren<WgCookMaterialCell>();
            foreach (var material in materialCellArray) {
                Destroy(material.gameObject);
            }
            materialList.Clear();
            // A fresh dish starts with the button shown and with input and navigation enabled
            // again, undoing any lock from OnConfrim.
            ShowConfirmButton(true);
            InputSelectable.enabled = true;
            Navigation.enabled = true;
        }

        public void SetButtonEvent() {
            confirmButton.Confrim.DownEvent.AddListener(OnConfrim);
            confirmButton.SelectEvent.AddListener(OnSelect);
            confirmButton.DeselectEvent.AddListener(OnDeselect);
        }
        public void SetActive(bool enabled) {
            gameObject.SetActive(enabled);
        }
        public void ShowConfirmButton(bool enabled) {
            confirmButton.gameObject.SetActive(enabled);
        }
        void OnConfrim() {
            // Each ingredient is deducted, its label refreshed, and its count checked against the
            // next batch. With 5 owned and 2 needed, one cook leaves 3 and a second leaves 1,
            // which turns red, hides the button and locks input.
            foreach (var material in materialList) {
                removeItem?.Invoke(material.ItemId, material.NeedCount);
                material.ItemCount -= material.NeedCount;
                material.UpdateView();
                if (material.ItemCount < material.NeedCount) {//需求物不足
                    material.SetCountTextColor(Color.red);
                    ShowConfirmButton(false);
                    InputSelectable.enabled = false;
                    Navigation.enabled = false;
                    returnCurrentSelectable?.Invoke();
                }
            }
            // One dish is added per confirm, after all ingredients have been deducted.
            addItem?.Invoke(itemId, 1);
        }

        void OnSelect() {
            confirmButton.GetComponentInChildren<Text>().color = Color.red;
        }
        void OnDeselect() {
            confirmButton.GetComponentInChildren<Text>().color = Color.white;
        }

    }
}
