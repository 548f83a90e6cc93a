/*
 * Shows one entry in the key-binding list: an action name and its bound key. It reports its id
 * when confirmed and scales up with DOTween while selected. Listeners on the inherited button
 * events are added in Awake and removed in OnDestroy, so they do not outlive the cell.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Fenratro.Controller;

namespace Fenratro.UI
{
    public class WgKeyCell : WgButton
    {
        [SerializeField]
        private string keyId;
        [SerializeField]
        private Key key;
        [SerializeField]
        private KeyCode keyCode;
        [SerializeField]
        private Text keyText;
        [SerializeField]
        private Text keyCodeText;

        public string Id => keyId;

        /// <summary>
        /// Both are set by WgKeySettings.SetKey. onSelect receives this cell's RectTransform so the
        /// owner can scroll it into view.
        /// </summary>
        public Action<string> onClick;
        public Action<RectTransform> onSelect;

        protected override void Awake()
        {
            base.Awake();
            Confrim.DownEvent.AddListener(OnClick);
            SelectEvent.AddListener(OnSelected);
            DeselectEvent.AddListener(OnDeslected);
        }

        protected override void OnDestroy()
        {
            Confrim.DownEvent.RemoveListener(OnClick);
            SelectEvent.RemoveListener(OnSelected);
            DeselectEvent.RemoveListener(OnDeslected);
            base.OnDestroy();
        }

        public void Init(string id, Key key, string keyText, KeyCode keycode, string keycodeText)
        {
            // The display texts arrive already resolved, and the Key and KeyCode values are stored
            // alongside them.
            keyId = id;
            SetKey(key, keyText);
            SetKeyCode(keycode, keycodeText);
        }

        private void SetKey(Key key, string keyDesc)
        {
            this.key = key;
            this.keyText.text = keyDesc;
        }

        public void SetKeyCode(KeyCode keycode, string keyName)
        {
            this.keyCode = keycode;
            this.keyCodeText.text = keyName;
        }

        private void OnClick()
        {
            onClick?.Invoke(keyId);
        }

        private void OnSelected()
        {
            transform.DOScale(EnterScale, EffectTime);
            this.onSelect?.Invoke(GetComponent<RectTransform>());
        }

        private void OnDeslected()
        {
            // The scale tweens over EffectTime seconds between defaultScale and EnterScale.
            transform.DOScale(defaultScale, EffectTime);
        }

        [SerializeField]
        private float defaultScale = 1f;
        [SerializeField]
        private float EnterScale = 1.1f;
        [SerializeField]
        private float EffectTime = 0.5f;
    }
}
