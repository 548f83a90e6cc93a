/*
 * A top-level category tab built on WgButton. Start hooks confirm, select and deselect, and
 * confirm passes the tab itself through onClick. Selecting a tab enlarges its icon to 1.33 over
 * half a second. On deselect it asks the owner through currentTab whether it is the active tab,
 * and shrinks the icon back to 1 only when it isn't, so the chosen tab keeps its enlarged icon.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgAlchemyTab : WgButton
    {
        [SerializeField]
        public int tabIndex;

        [SerializeField]
        private Image iconImage;

        [SerializeField]
        private Image selectImage;

        [SerializeField]
        private Text tabText;

        [SerializeField]
        private Image newHintImage;

        public Action<WgAlchemyTab> onClick;

        /// <summary>
        /// Returns whether the given tab is the owner's current tab. OnDeselect invokes it without
        /// a null check, so it must be set before the first deselect.
        /// </summary>
        public Func<WgAlchemyTab,bool> currentTab;


        protected override void Start()
        {
            base.Start();
            this.Confrim.DownEvent.AddListener(this.OnClick);
            this.SelectEvent.AddListener(this.OnSelecte);
            this.DeselectEvent.AddListener(this.OnDeselect);
        }

        private void OnSelecte()
        {
            iconImage.transform.DOScale(1.33f, .5f);
        }

        private void OnDeselect()
        {
            if (!this.currentTab.Invoke(this))
            {
                SetImageScale(1f);
            }
        }

        private void OnClick()
        {
            this.onClick?.Invoke(this);
        }

        public void SetTabText(string text)
        {
            this.tabText.text = text;
        }

        public void SetSelectImageActive(bool active)
        {
            selectImage.gameObject.SetActive(active);
        }

        public void SetActive(bool enabled)
        {
            this.gameObject.SetActive(enabled);
        }

        public void SetTextVisible(bool visible)
        {
            tabText.gameObject.SetActive(visible);
        }

        public void SetImageScale(float size)
        {
            iconImage.transform.DOScale(size, .5f);
        }

        public void SetNewHintVisible(bool enabled)
        {
            this.newHintImage.gameObject.SetActive(enabled);
        }
    }
}
