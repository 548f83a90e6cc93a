/*
 * An obsolete tab group built from the UIButton children found at Awake. Clicking or selecting a
 * button makes it the current tab: it becomes non-interactable, the others become interactable,
 * OnSelectButton receives its index, and a shared select sprite slides under it with DOTween. A
 * separate held sprite follows hover and deselect, fading in on enter and out on exit. Every
 * button is registered with input navigation, and Show always reselects the first button.
 */
namespace Fenratro.UI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// 分頁功能
    /// </summary>
    [Obsolete]
    public class WgTabs : UISelectableWidget
    {
        #region Field
        [SerializeField]
        private Image heldSprite;
        [SerializeField]
        private Image selectSprite;
        /// <summary>
        /// Replaced in Awake by the UIButton children, so any entries set in the inspector are
        /// discarded.
        /// </summary>
        public List<UIButton> Buttons = new List<UIButton>();

        /// <summary>
        /// Receives the selected button's index, or -1 for a button that is not in Buttons.
        /// </summary>
        public Action<int> OnSelectButton;


        private int previousIndex = -1;
        private int currentIndex = -1;

        public bool SelectFirst;
        #endregion

        #region Method
        protected override void Awake()
        {
            base.Awake();
            this.Buttons = this.GetComponentsInChildren<UIButton>().ToList();

            foreach (var button in Buttons)
            {
                // A click both selects the tab and makes it the current input navigation target,
                // while OnSelectEvent only selects it.
                button.OnClickEvent.AddListener(() => SelectButton(button));
                button.OnClickEvent.AddListener(() => InputSelectable.SetCurrentInputNavigation(button));
                button.OnSelectEvent.AddListener(() => SelectButton(button));
                button.OnDeselectEvent.AddListener(() => PointExitButton(button));
                button.OnPointerEnterEvent.AddListener(() => PointEnterButton(button));
                button.OnPointerExitEvent.AddListener(() => PointExitButton(button));

                InputSelectable.SetInputButton(button);
            }

        }

        protected override void Start()
        {
            // Start honours SelectFirst, but Show selects the first button regardless.
            if (this.SelectFirst)
            {
                DoSelectFirst();
            }
        }

        public override void Show()
        {
            base.Show();
            DoSelectFirst();
        }

        private void DoSelectFirst()
        {
            // An empty group selects nothing.
            if (Buttons.Count > 0)
            {
                SelectButton(Buttons[0]);
            }
        }

        protected override void OnDestroy()
        {
            foreach (var button in Buttons)
            {
                button.OnClickEvent.RemoveListener(() => SelectButton(button));
                button.OnClickEvent.RemoveListener(() => InputSelectable.SetCurrentInputNavigation(button));
                button.OnSelectEvent.RemoveListener(() => SelectButton(button));
                button.OnDeselectEvent.RemoveListener(() => PointExitButton(button));
                button.OnPointerEnterEvent.RemoveListener(() => PointEnterButton(button));
                button.OnPointerExitEvent.RemoveListener(() => PointExitButton(button));
            }
        }

        private void Update()
        {

        }
        public void SelectButton(UIButton selectButton)
        {

            var index = 0;
            var currentIndex = Buttons.IndexOf(selectButton);
            foreach (var tab in Buttons)
            {
                // The selected tab is disabled so it can't be clicked again, and the others are
                // re-enabled.
                var isSelected = tab == selectButton;
                tab.Interactable = !isSelected;
                if (isSelected)
                {
                    this.currentIndex = index;
                }
                index++;
            }

            SelectTween(selectButton);
            OnSelectButton?.Invoke(currentIndex);
            // Moves the held sprite onto the selected tab so the hover mark stays on it after
            // selection.
            PointEnterButton(selectButton);
        }

        protected virtual void SelectTween(UIButton selectButton)
        {
            // Reparenting keeps the sprite's world position, so tweening its local position to
            // zero over 0.2 s slides it from the old tab to the new one.
            SetSpriteTransfrom(selectSprite, selectButton.transform);
            if (selectSprite == null)
            {
                return;
            }
            selectSprite.transform.DOLocalMove(Vector3.zero, 0.2f).OnComplete(delegate ()
            {
            });
        }

        protected virtual void PointEnterButton(UIButton selectTab)
        {
            SetSpriteTransfrom(heldSprite, selectTab.transform);
            PointEnterTween(selectTab);
        }

        protected virtual void PointEnterTween(UIButton selectButton)
        {
            if (heldSprite == null)
            {
                return;
            }
            // The held sprite snaps to the tab with no slide, then fades in over 0.2 s.
            heldSprite.transform.localPosition = Vector3.zero;
            heldSprite.DOFade(1, 0.2f);
        }
        protected virtual void PointExitButton(UIButton selectButton)
        {
            PointExitTween(selectButton);
        }

        protected virtual void PointExitTween(UIButton selectButton)
        {
            if (heldSprite == null)
            {
                return;
            }
            heldSprite.DOFade(0, 0.2f);
        }

        private void SetSpriteTransfrom(Image sprite, Transform parent)
        {
            if (sprite == null)
            {
                return;
            }
            sprite.transform.parent = parent;
            // Making the sprite the first sibling draws it behind the button's own graphics.
            sprite.transform.SetAsFirstSibling();
        }

        public void SetTabState(int index, bool isEffect)
        {
            // The flag is passed unchanged to the button's NoEffect.
            Buttons[index].NoEffect = isEffect;
        }
        #endregion
    }
}
