/*
 * Reforge panel widget made of an item slot and three reforge buttons. It turns their input events
 * into plain actions that the screen subscribes to. On select and click, the power, buff and
 * average buttons pass ReforgeType Hurt, Buff and Average; deselect passes no type. Other methods
 * set the slot icon, show or hide the buttons and the no-reforge text, grey out a button by index
 * and move selection back to the slot.
 */
using Fenratro.Data;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgReforge : UIBlock
    {
        #region Variable

        [SerializeField]
        private WgButton itemCell;
        [SerializeField]
        private Image itemIcon;
        [SerializeField]
        private Text NoReforgeText;
        [SerializeField]
        private WgButton btn_PowerUp;
        [SerializeField]
        private Text txt_PowerUp;
        [SerializeField]
        private WgButton btn_BuffUp;
        [SerializeField]
        private Text txt_BuffUp;
        [SerializeField]
        private WgButton btn_AverageUp;
        [SerializeField]
        private Text txt_AverageUp;

        /// <summary>
        /// These are public delegate fields and are invoked with ?., so nothing happens while they
        /// are unassigned.
        /// </summary>
        public Action onCellClick;
        public Action onCellCancel;
        public Action<ReforgeType> onButtonSelect;
        public Action onButtonDeselect;
        public Action<ReforgeType> onButtonClick;
        #endregion
        #region Method

        protected override void Start()
        {
            base.Start();

            // The listeners read the fields only when they fire, so actions assigned before or
            // after Start are both used.
            itemCell.Confrim.DownEvent.AddListener(() => onCellClick?.Invoke());
            itemCell.Cancel.DownEvent.AddListener(() => onCellCancel?.Invoke());
            btn_PowerUp.SelectEvent.AddListener(() => onButtonSelect?.Invoke(ReforgeType.Hurt));
            btn_PowerUp.DeselectEvent.AddListener(() => onButtonDeselect?.Invoke());
            btn_PowerUp.Confrim.DownEvent.AddListener(() => onButtonClick?.Invoke(ReforgeType.Hurt));
            btn_BuffUp.SelectEvent.AddListener(() => onButtonSelect?.Invoke(ReforgeType.Buff));
            btn_BuffUp.DeselectEvent.AddListener(() => onButtonDeselect?.Invoke());
            btn_BuffUp.Confrim.DownEvent.AddListener(() => onButtonClick?.Invoke(ReforgeType.Buff));
            btn_AverageUp.SelectEvent.AddListener(() => onButtonSelect?.Invoke(ReforgeType.Average));
            btn_AverageUp.DeselectEvent.AddListener(() => onButtonDeselect?.Invoke());
            btn_AverageUp.Confrim.DownEvent.AddListener(() => onButtonClick?.Invoke(ReforgeType.Average));
            // The no-reforge text starts hidden until ShowNoReforgeText(true) is called.
            NoReforgeText.gameObject.SetActive(false);
        }

        public void ShowNoReforgeText(bool active)
        {
            NoReforgeText.gameObject.SetActive(active);
        }

        /// <summary>
        /// A null sprite hides the icon object. The call does nothing if no icon is assigned.
        /// </summary>
        public void SetIcon(Sprite sprite)
        {
            if (itemIcon != null)
            {
                itemIcon.gameObject.SetActive(sprite != null);
                itemIcon.overrideSprite = sprite;
            }
        }

        public void SetCurrentSelect()
        {
            InputSelectable.SetCurrent(itemCell.gameObject);
        }

        public void SetButtonsActive(bool active)
        {
            btn_PowerUp.gameObject.SetActive(active);
            btn_BuffUp.gameObject.SetActive(active);
            btn_AverageUp.gameObject.SetActive(active);
        }

        /// <summary>
        /// Indices 0, 1 and 2 map to the power, buff and average buttons; any other index is
        /// ignored. For example, (1, false) disables the buff button and turns its text gray.
        /// </summary>
        public void SetButtonInteractable(int idx, bool enable)
        {
            var color = enable ? Color.white : Color.gray;
            switch (idx)
            {
                case 0:
                    btn_PowerUp.Interactable = enable;
                    txt_PowerUp.color = color;
                    break;
                case 1:
                    btn_BuffUp.Interactable = enable;
                    txt_BuffUp.color = color;
                    break;
                case 2:
                    btn_AverageUp.Interactable = enable;
                    txt_AverageUp.color = color;
                    break;
                default:
                    break;
            }
        }

        #endregion
    }
}
