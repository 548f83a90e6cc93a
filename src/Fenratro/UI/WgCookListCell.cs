/*
 * A recipe row button that keeps the recipe id and display name given by SetData and shows the
 * name in its label. The label turns red while selected and white when deselected. These listeners
 * are added in Start, so selection before Start leaves the colour unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI {
    /// <summary>
    /// 料理室Cells
    /// </summary>
    public class WgCookListCell : WgButton {

        [SerializeField]
        Text nameText = null;

        string itemId;
        string itemName;

        public string ItemId {
            get {
                return itemId;
            }
        }
        public string ItemName {
            get {
                return itemName;
            }
        }

        public void SetData(string id, string name) {
            itemId = id;
            itemName = name;
            nameText.text = itemName;
        }

        protected override void Awake() {
            base.Awake();
        }
        protected override void Start() {
            base.Start();
            SelectEvent.AddListener(OnSelect);
            DeselectEvent.AddListener(OnDeselect);
        }

        void OnSelect() {
            nameText.color = Color.red;
        }
        void OnDeselect() {
            nameText.color = Color.white;
        }

        public void SetCellActive(bool enabled) {
            // Deactivating the row hides it and also removes it from the active-cell count UICook
            // uses for scrolling.
            gameObject.SetActive(enabled);
        }
    }
}
