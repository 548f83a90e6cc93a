/*
 * A hint panel, hidden on Awake, whose Show and Hide toggle the object and then fire onShow or
 * onHide; UIHotkey uses these to enter and leave its ChangeKey state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgHotKeyHint : UIBlock
    {
        [SerializeField]
        private Text text;

        public Action onShow;
        public Action onHide;

        protected override void Awake()
        {
            base.Awake();
            gameObject.SetActive(false);
        }

        public void SetText(string text)
        {
            this.text.text = text;
        }

        public override void Show()
        {
            gameObject.SetActive(true);
            onShow?.Invoke();
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
            onHide?.Invoke();
        }
    }
}
