/*
 * Holds the Default, Save and Cancel buttons of the hotkey screen. Each button's confirm event is
 * forwarded to the matching Action, and the labels are read through the StringTable delegate.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgHotkeyButtons : UIBlock
    {
        [SerializeField]
        private WgButton btn_Default;
        [SerializeField]
        private WgButton btn_Save;
        [SerializeField]
        private WgButton btn_Cancel;

        public Func<string, string> StringTable;

        public Action onDefaultClick;
        public Action onSaveClick;
        public Action onCancelClick;

        /// <summary>
        /// Labels are looked up when Start runs; if StringTable has not been assigned by then, each
        /// label is set to null.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            btn_Default.Confrim.DownEvent.AddListener(DefaultClick);
            btn_Save.Confrim.DownEvent.AddListener(SaveClick);
            btn_Cancel.Confrim.DownEvent.AddListener(CancelClick);

            (btn_Default.GetComponentInChildren<Text>()).text = StringTable?.Invoke("UIHotkeyDefault");
            (btn_Save.GetComponentInChildren<Text>()).text = StringTable?.Invoke("UIHotkeySave");
            (btn_Cancel.GetComponentInChildren<Text>()).text = StringTable?.Invoke("Cancel");
        }

        /// <summary>
        /// Removes the same listeners that Start added.
        /// </summary>
        protected override void OnDestroy()
        {
            btn_Default.Confrim.DownEvent.RemoveListener(DefaultClick);
            btn_Save.Confrim.DownEvent.RemoveListener(SaveClick);
            btn_Cancel.Confrim.DownEvent.RemoveListener(CancelClick);
            base.OnDestroy();
        }

        /// <summary>
        /// Each click handler is a null-safe forward to its Action, so a button with no subscriber
        /// does nothing.
        /// </summary>
        private void DefaultClick()
        {
            onDefaultClick?.Invoke();
        }

        private void SaveClick()
        {
            onSaveClick?.Invoke();
        }

        private void CancelClick()
        {
            onCancelClick?.Invoke();
        }
    }
}
