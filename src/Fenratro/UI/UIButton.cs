/*
 * Drives a button from both navigation events (select, deselect, submit) and pointer events,
 * firing the public UnityEvents and restyling its Image. Every visual change goes through
 * DoStateTransition, which tweens the color, swaps the override sprite or toggles a shared overlay
 * image, depending on swapType. Changing Interactable or NoEffect ends in InteractableState, which
 * picks the Disable, Normal or Click look. Holding the chosen mouse button sets isDown, and Update
 * then repeats Press every delay seconds until the button is released or the pointer leaves.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using Fenratro.GameInput;

namespace Fenratro.UI
{
    [Obsolete]
    public class UIButton : UIWidget, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler, ISubmitHandler, IPointerDownHandler, IPointerUpHandler
    {
        protected enum ButtonState
        {
            Normal,
            Select,
            Click,
            Disable
        }

        protected enum SwapType //此按鈕如何轉態
        {
            None,
            Color,
            Sprite,
            Image
        }

        /// <summary>
        /// When true, InteractableState shows the Disable look whatever Interactable says.
        /// </summary>
        private bool noEffect = false;
        /// <summary>
        /// 監聽滑鼠按壓按鈕
        /// </summary>
        [SerializeField]
        private PointerEventData.InputButton mouseInputButton = PointerEventData.InputButton.Left;

        [SerializeField][Space(10)]
        private Image image;
        [SerializeField]
        private SwapType swapType; //此按鈕如何轉態
        /// <summary>
        /// Used as the DOColor duration, in seconds, when swapType is Color.
        /// </summary>
        [SerializeField][Range(0, 1)] //此按鈕轉態所需的時間
        private float swapTime;
        [SerializeField][Space(10)]
        private Sprite normalSprite;
        [SerializeField]
        private Sprite clickSprite;
        [SerializeField]
        private Sprite selectSprite;
        [SerializeField]
        private Sprite disableSprite;
        [SerializeField]
        private bool interactable = true;
        [SerializeField]
        private Color normalColor = Color.white;
        [SerializeField]
        private Color clickColor = Color.white;
        [SerializeField]
        private Color selectColor = Color.white;
        [SerializeField]
        private Color disableColor = Color.white;

        /// <summary>
        /// Shared overlays set through InitSharedImage. When one is shown it is reparented under
        /// this button as its first child, so it draws behind the button's other children.
        /// </summary>
        [Space(10)]
        [SerializeField]
        private Image clickImage = null;
        [SerializeField]
        private Image selectImage = null;

        [HideInInspector]
        public UnityEngine.Events.UnityEvent OnClickEvent;
        [HideInInspector]
        public UnityEngine.Events.UnityEvent OnSelectEvent;
        [HideInInspector]
        public UnityEngine.Events.UnityEvent OnDeselectEvent;
        [HideInInspector]
        public UnityEngine.Events.UnityEvent OnPointerEnterEvent;
        [HideInInspector]
        public UnityEngine.Events.UnityEvent OnPointerExitEvent;
        [HideInInspector]
        public UnityEngine.Events.UnityEvent OnPointerUpEvent;

        /// <summary>
        /// True while a delayed Select call is pending. It blocks OnSelect and OnPointerDown until
        /// Select clears it.
        /// </summary>
        private bool isSelectbale = false;
        /// <summary>
        /// isDown and downTime drive the hold-to-repeat in Update, and delay is the repeat interval
        /// in seconds.
        /// </summary>
        private bool isDown = false;
        private float downTime;
        private float delay = 0.3f;

        public bool Interactable
        {
            get
            {
                return interactable;
            }
            set
            {
                // Returning on an unchanged value avoids rerunning the transition and the overlay
                // reparenting.
                if (value == interactable) { return; }

                interactable = value;
                if (swapType == SwapType.Image && clickImage != null)
                {
                    if (interactable)
                    {
                        clickImage.gameObject.SetActive(false);
                    }
                    else
                    {
                        // A disabled button in Image mode shows the shared click overlay, which is
                        // first moved under this button.
                        clickImage.transform.SetParent(transform, false);
                        clickImage.transform.SetAsFirstSibling();
                        clickImage.gameObject.SetActive(true);
                    }
                }
                InteractableState();
            }
        }

        public bool NoEffect
        {
            get
            {
                return noEffect;
            }
            set
            {
                noEffect = value;
                // Expects an InputNavigation component on this GameObject. Turning raycastTarget
                // off stops the image from receiving pointer events.
                GetComponent<InputNavigation>().enabled = !noEffect;
                image.raycastTarget = !noEffect;
                InteractableState();
            }
        }

        public PointerEventData.InputButton MouseInputButton
        {
            get { return mouseInputButton; }
            set { mouseInputButton = value; }
        }

        protected override void Awake()
        {
            base.Awake();
            // Falls back to the Image on the same GameObject when none is assigned in the
            // Inspector.
            image = image ?? GetComponent<Image>();
            if (image != null)
            {
                image.color = normalColor;
                // Starts with the look InteractableState would give, so a non-interactable button
                // uses the click color and sprite.
                if (interactable)
                {
                    image.color = normalColor;
                    image.overrideSprite = normalSprite;
                }
                else
                {
                    image.color = clickColor;
                    image.overrideSprite = clickSprite;
                }
            }
        }

        /// <summary>
        /// Each button reparents an overlay under itself before showing it, so the same Image
        /// instances can be passed to several buttons.
        /// </summary>
        public void InitSharedImage(Image select, Image click = null)
        {
            this.clickImage = click;
            this.selectImage = select;
        }

        private void Press()
        {
            // Every click path ends here: submit, pointer down and hold repeat. An inactive or
            // non-interactable button therefore fires nothing.
            if (!IsActive() || !Interactable) { return; }
            OnClickEvent?.Invoke();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            Press();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            // Ignored while a delayed select is pending or while the pointer is held down.
            if (isSelectbale || isDown) { return; }
            if (!Interactable)
            {
                isSelectbale = true;
                // For a non-interactable button, OnSelectEvent is delayed by 0.1 s. Invoke finds
                // Select by its name, so renaming that method breaks this call.
                Invoke("Select", 0.1f);
            }
            else
            {
                OnSelectEvent?.Invoke();
            }

            // The Select look is applied in both branches, even when the button is not
            // interactable.
            DoStateTransition(ButtonState.Select);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            if (!IsActive()) { return; }
            OnDeselectEvent?.Invoke();

            // A non-interactable button keeps its current look after deselect.
            if (!Interactable) { return; }
            DoStateTransition(ButtonState.Normal);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Hover is ignored while the cursor is hidden, which leaves selection to navigation
            // input.
            if (!Cursor.visible) { return; }
            OnPointerEnterEvent?.Invoke();
            DoStateTransition(ButtonState.Select);
        }

        public void OnPointerExit(PointerEventData eventData)
        {

            if (!Cursor.visible) { return; }
            // Leaving the button ends any hold-to-repeat.
            isDown = false;
            OnPointerExitEvent?.Invoke();
            InteractableState();
        }

        /// <summary>
        /// 決定按鈕切換態
        /// </summary>
        /// <param name="state"></param>
        private void DoStateTransition(ButtonState state)
        {
            // Without an Image nothing happens. States that match no case keep white and no
            // sprite.
            if (image == null) { return; }
            Color color = Color.white;
            Sprite sprite = null;
            bool showSelect = false;
            switch (state)
            {
                case ButtonState.Normal:
                    color = normalColor;
                    sprite = normalSprite;
                    break;
                case ButtonState.Select:
                    color = selectColor;
                    sprite = selectSprite;
                    showSelect = true;
                    break;
                case ButtonState.Click:
                    color = clickColor;
                    sprite = clickSprite;
                    break;
                case ButtonState.Disable:
                    color = disableColor;
                    sprite = disableSprite;
                    break;
                default:
                    break;
            }

            // An inactive object gets no visual change, so its look only updates on a later event
            // or InteractableState call.
            if (gameObject.activeInHierarchy)
            {
                switch (swapType)
                {
                    case SwapType.Color:
                        image.DOColor(color, swapTime);
                        break;
                    case SwapType.Sprite:
                        // Returns early when the sprite is already set.
                        if (image.overrideSprite == sprite) { return; }
                        image.overrideSprite = sprite;
                        break;
                    case SwapType.Image:
                        // Image mode only uses selectImage here. It is moved under this button and
                        // shown for Select, and hidden for every other state.
                        if (showSelect)
                        {
                            selectImage.transform.SetParent(transform, false);
                            selectImage.transform.SetAsFirstSibling();
                        }
                        selectImage?.gameObject.SetActive(showSelect);
                        break;
                    default:
                        break;
                }
            }
        }

        private void InteractableState()
        {
            // NoEffect takes priority over Interactable.
            if (NoEffect)
            {
                DoStateTransition(ButtonState.Disable);
                return;
            }

            if (Interactable)
            {
                DoStateTransition(ButtonState.Normal);
            }
            else
            {
                // A non-interactable button reuses the Click look.
                DoStateTransition(ButtonState.Click);
            }
        }

        /// <summary>
        /// This is the target of the delayed Invoke in OnSelect. Clearing the flag lets OnSelect
        /// and OnPointerDown run again.
        /// </summary>
        private void Select()
        {
            OnSelectEvent?.Invoke();
            isSelectbale = false;
        }

        public void Update()
        {
            // Example: a press at 2.0 s fires at once, then again on the first frames after 2.3 s,
            // 2.6 s and so on, because downTime moves to the time of each repeat.
            if (isDown && Time.time - downTime > delay)
            {
                downTime = Time.time;
                Press();
            }
        }

        /// <summary>
        /// 滑鼠壓住按鈕
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerDown(PointerEventData eventData)
        {
            // Only the configured mouse button counts.
            if (eventData.button != mouseInputButton || isSelectbale) {  return; }
            isDown = true;
            // Fires immediately on press. downTime is set afterwards, so the first repeat waits a
            // full delay.
            Press();
            downTime = Time.time;
            DoStateTransition(ButtonState.Click);
        }

        /// <summary>
        /// 滑鼠離開按鈕
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerUp(PointerEventData eventData)
        {
            // Releasing stops the repeat and restores the Normal, Click or Disable look from the
            // current flags.
            if (eventData.button != mouseInputButton) { return; }
            isDown = false;
            OnPointerUpEvent?.Invoke();
            InteractableState();
        }
    }
}
