/*
 * Draws one recipe entry in the alchemy list and reports clicks and selection through onClick and
 * onSelect. SetCell stores the data and Start builds the texts and icon from it, so SetCell must
 * run before Start. SetState switches between the selected and unselected look, and in the
 * selected look a cell whose materials are short shows the not-enough object. The icon comes from
 * an eight-sprite table indexed by item type and selection.
 */
using DG.Tweening;
using Fenratro.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgAlchemyListCell : WgButton
    {
        [SerializeField]
        private float selectedCellSize = 1.1f;

        [SerializeField]
        private float selectedImageSize = 2.66f;

        [SerializeField]
        private float normalSize = 1f;

        [SerializeField]
        private float animationTime = 0.5f;

        [DisplayName("未選取狀態物件")]
        [SerializeField]
        private WgAlechemyListCellNormal normalStateObject;

        [SerializeField]
        [DisplayName("選取狀態物件")]
        private WgAlechemyListCellNotEnough notEnoughStateObject;

        [SerializeField]
        private Image selectImage;

        [SerializeField]
        private Image clickImage;

        [SerializeField]
        private Image itemImage;

        [SerializeField]
        private Image newHintImage;

        /// <summary>
        /// Pairs per type: even indexes are unselected and odd ones selected, with 0/1 drug, 2/3
        /// poison, 4/5 cook and 6/7 any other type.
        /// </summary>
        [SerializeField]
        private List<Sprite> iconSprite;

        private string itemID;
        private string itemName;
        private AlchemyType itemType;
        private BluePrintType forgeType;
        private bool isMaterialEnough;
        private string notEnoughText;

        public Action<WgAlchemyListCell> onClick;

        public Action<Vector3> onSelect;

        public string ItemID { get { return itemID; } }

        public string ItemName { get { return itemName; } }

        public AlchemyType ItemType { get { return itemType; } }

        public BluePrintType ForgeType { get { return forgeType; } }

        /// <summary>
        /// Write-only; the form sets it after a craft and then calls SetState to redraw the cell.
        /// </summary>
        public bool IsMaterialEnough { set { isMaterialEnough = value; } }

        /// <summary>
        /// Only updates the name colour; texts and icon are applied later in Start.
        /// </summary>
        public void SetCell(string id, string name, AlchemyType type, bool enough, string neText)
        {
            itemID = id;
            itemName = name;
            itemType = type;
            isMaterialEnough = enough;
            notEnoughText = neText;

            if (isMaterialEnough)
            {
                normalStateObject.SetTextColor(true);
            }
            else
            {
                normalStateObject.SetTextColor(false);
            }
        }

        /// <summary>
        /// Forge overload; sets forgeType and leaves itemType unchanged.
        /// </summary>
        public void SetCell(string id, string name, BluePrintType type, bool enough, string neText)
        {
            itemID = id;
            itemName = name;
            forgeType = type;
            isMaterialEnough = enough;
            notEnoughText = neText;

            if (isMaterialEnough)
            {
                normalStateObject.SetTextColor(true);
            }
            else
            {
                normalStateObject.SetTextColor(false);
            }
        }

        /// <summary>
        /// Builds the visible state from the data SetCell stored, starting with the unselected icon
        /// and the normal text object.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            Sprite sprite = GetIcon(false);
            itemImage.sprite = sprite;
            normalStateObject.SetData(itemName);
            notEnoughStateObject.SetData(itemName, notEnoughText);

            normalStateObject.gameObject.SetActive(true);
            notEnoughStateObject.gameObject.SetActive(false);

            // Confirm presses report the whole cell, so listeners read ID, name and types from it.
            Confrim.DownEvent.AddListener(CellClick);
            SelectEvent.AddListener(CellSelect);
            DeselectEvent.AddListener(CellDeselect);
        }

        public void SetCellActive(bool enabled)
        {
            gameObject.SetActive(enabled);
        }

        private void CellSelect()
        {
            SetSelectImageActive(true);

            // Passes the cell's world position, which the form uses to decide whether to scroll.
            onSelect?.Invoke(transform.position);
        }

        private void CellDeselect()
        {
            SetSelectImageActive(false);
        }

        private void CellClick()
        {
            onClick?.Invoke(this);
        }

        /// <summary>
        /// Picks from iconSprite by type: Drug gives 0 unselected and 1 selected, and types outside
        /// Drug, Poison and Cook fall to 6 and 7.
        /// </summary>
        private Sprite GetIcon(bool isSelected)
        {
            Sprite sprite = null;
            if (isSelected)
            {
                switch (itemType)
                {
                    case AlchemyType.Drug:
                        sprite = iconSprite[1];
                        break;

                    case AlchemyType.Poison:
                        sprite = iconSprite[3];
                        break;

                    case AlchemyType.Cook:
                        sprite = iconSprite[5];
                        break;

                    default:
                        sprite = iconSprite[7];
                        break;
                }
            }
            else
            {
                switch (itemType)
                {
                    case AlchemyType.Drug:
                        sprite = iconSprite[0];
                        break;

                    case AlchemyType.Poison:
                        sprite = iconSprite[2];
                        break;

                    case AlchemyType.Cook:
                        sprite = iconSprite[4];
                        break;

                    default:
                        sprite = iconSprite[6];
                        break;
                }
            }
            return sprite;
        }

        public void SetSelectImageActive(bool active)
        {
            selectImage.gameObject.SetActive(active);
        }

        public void SetClickImageActive(bool active)
        {
            clickImage.gameObject.SetActive(active);
        }

        public void SetIconSize(float size)
        {
            // Tweens rather than sets the scale, so repeated state changes animate over
            // animationTime.
            itemImage.transform.DOScale(size, animationTime);
        }

        public void ShowNewHint(bool enabled)
        {
            newHintImage.gameObject.SetActive(enabled);
        }

        /// <summary>
        /// Selected cells get the odd-index icon, scale to selectedImageSize and show the click
        /// image. If materials are short, the not-enough object replaces the normal one. Unselected
        /// cells restore the normal object and recolour its text by material availability.
        /// </summary>
        public void SetState(bool clicked)
        {
            if (clicked)
            {
                itemImage.sprite = GetIcon(true);
                SetIconSize(selectedImageSize);
                SetClickImageActive(true);
                if (!isMaterialEnough)
                {
                    normalStateObject.gameObject.SetActive(false);
                    notEnoughStateObject.gameObject.SetActive(true);
                }
                else
                {
                    normalStateObject.gameObject.SetActive(true);
                    notEnoughStateObject.gameObject.SetActive(false);
                }
            }
            else
            {
                itemImage.sprite = GetIcon(false);
                SetIconSize(normalSize);
                SetClickImageActive(false);
                normalStateObject.gameObject.SetActive(true);
                notEnoughStateObject.gameObject.SetActive(false);

                if (!isMaterialEnough)
                {
                    normalStateObject.SetTextColor(false);
                }
                else
                {
                    normalStateObject.SetTextColor(true);
                }
            }
        }
    }
}
