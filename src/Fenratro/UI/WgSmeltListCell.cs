/*
 * One row of the smelt list. SetCellView reads an object array of id, icon sprite and name,
 * updates only the entries whose type matches, and then activates the row. Pressing confirm on the
 * row reparents the click highlight onto this row and shows it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgSmeltListCell : UIScrollCellBase
    {
        [SerializeField] private Image clickImage;
        [SerializeField] private Image icon;
        [SerializeField] private Text nameText;

        private string cellId;
        public string ID
        {
            get
            {
                return cellId;
            }
        }

        protected override void Start()
        {
            base.Start();
            Confrim.DownEvent.AddListener(CellClick);
        }

        protected override void OnDestroy()
        {
            Confrim.DownEvent.RemoveAllListeners();
        }

        public override void SetCellView(object param)
        {
            // Any parameter that is not an object array is ignored and the row keeps its current
            // state.
            object[] data = param as object[];
            if (data == null)
            {
                return;
            }

            if (data[0] is string id)
            {
                cellId = id;
            }

            // A null entry fails the type test, so the row keeps its previous icon.
            if (data[1] is Sprite sprite)
            {
                icon.sprite = sprite;
                icon.color = sprite == null ? Color.clear : Color.white;
            }

            if (data[2] is string name)
            {
                nameText.text = name;
            }
            gameObject.SetActive(true);
        }

        public void CellClick()
        {
            // The highlight is moved under this row and centred, so it marks whichever row was
            // pressed last.
            clickImage.transform.SetParent(this.transform);
            clickImage.transform.localPosition = Vector3.zero;
            clickImage.gameObject.SetActive(true);
        }

    }

}
