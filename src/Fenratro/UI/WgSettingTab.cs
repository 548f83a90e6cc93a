/*
 * A settings tab strip that turns a WgButton's label red and scales it up on select, sets it back
 * to white at the default scale on deselect using a DOTween animation, and forwards both events
 * through onSelect and onDeselect. Start fills the five group labels from StringTable, so
 * StringTable must be assigned before Start or the labels get null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgSettingTab : UITabs
    {
        [SerializeField] private Text screenText = null;
        [SerializeField] private Text audioText = null;
        [SerializeField] private Text operationText = null;
        [SerializeField] private Text gameText = null;
        [SerializeField] private Text vision3DText = null;
        [SerializeField] private List<WgButton> buttons = null;
        [SerializeField] private float defaultScale = 1f;
        [SerializeField] private float EnterScale = 1.1f;
        [SerializeField] private float EffectTime = 0.5f;
        public Action<WgButton> onSelect;
        public Action<WgButton> onDeselect;
        public Func<string, string> StringTable = null;

        protected override void Start()
        {
            base.Start();
            // Replaces the serialized list with the active child buttons found at run time.
            buttons = GetComponentsInChildren<WgButton>().ToList();
            foreach (var item in buttons)
            {
                // Each foreach iteration has its own item variable, so every listener is bound to
                // its own button.
                item.SelectEvent.AddListener(() => OnSelect(item));
                item.DeselectEvent.AddListener(() => OnDeselect(item));
            }
            // The keys SettingGroup0 to SettingGroup4 fill the labels in their fixed order.
            screenText.text = StringTable?.Invoke("SettingGroup0");
            audioText.text = StringTable?.Invoke("SettingGroup1");
            operationText.text = StringTable?.Invoke("SettingGroup2");
            gameText.text = StringTable?.Invoke("SettingGroup3");
            vision3DText.text = StringTable?.Invoke("SettingGroup4");
        }

        private void OnSelect(WgButton btn)
        {
            var dTab = Tabs[0];
            btn.GetComponentInChildren<Text>().color = Color.red;
            // Scales up to EnterScale over EffectTime, and OnDeselect returns to defaultScale over
            // the same time.
            btn.transform.DOScale(EnterScale, EffectTime);
            onSelect?.Invoke(btn);
        }

        private void OnDeselect(WgButton btn)
        {
            btn.GetComponentInChildren<Text>().color = Color.white;
            btn.transform.DOScale(defaultScale, EffectTime);
            onDeselect?.Invoke(btn);
        }
    }
}
