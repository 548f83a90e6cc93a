/*
 * Lets the player review and rebind hotkeys. A HotkeysController built in Awake loads the bindings
 * and pushes them into the key panel; the tab, panel, hint and button widgets each map to an input
 * State. Rebinding runs in steps: a panel key click goes to the controller, whose ShowHint event
 * opens the hint widget. Showing the hint enters ChangeKey and locks the cursor, and after a 0.1 s
 * delay waitForInputMode makes Update scan for the next key press. The controller's answer either
 * flashes a message for 0.5 s or closes the hint at once, and hiding the hint returns to the Panel
 * state.
 */
using Fenratro.Controller;
using Fenratro.Utility;
using Ninject;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class UIHotkey : UIForm
    {
        private enum State
        {
            None,
            Tab,
            Panel,
            ChangeKey,
            Buttons
        }

        [SerializeField]
        private Text TitleText;
        [SerializeField]
        private WgInputSelect wgTab;
        [SerializeField]
        private WgKeyGroup wgPanel;
        [SerializeField]
        private WgHotKeyHint wgHotkeyHint;
        [SerializeField]
        private WgHotkeyButtons wgButtons;

        [Inject]
        public UIManager UIManager { private get; set; }

        private StringTableController StringTable;
        private HotkeysController hotkeyController;

        protected override void Awake()
        {
            base.Awake();

            // The same string table is shared with the controller and, through
            // wgButtons.StringTable, with the button labels.
            StringTable = new StringTableController();
            hotkeyController = new HotkeysController(StringTable);
            hotkeyController.UpdateKeyGroup += wgPanel.SetData;
            hotkeyController.UpdateKey += wgPanel.UpdateKey;
            hotkeyController.ShowHint += ShowChangeKeyHint;
            // The bindings are loaded after the update handlers are attached, so the panel
            // receives the first data.
            hotkeyController.GetHotkeysData();
        }

        protected override void Start()
        {
            base.Start();
            Game.Input.Push(this);

            wgTab.EnterBlock += () => EnterState((int)State.Tab);
            wgPanel.EnterBlock += () => EnterState((int)State.Panel);
            wgHotkeyHint.EnterBlock += () => EnterState((int)State.ChangeKey);
            wgButtons.EnterBlock += () => EnterState((int)State.Buttons);

            SetInput((int)State.Tab, wgTab.InputSelectable);
            SetInput((int)State.Panel, wgPanel.InputSelectable);
            SetInput((int)State.ChangeKey, wgHotkeyHint.InputSelectable);
            SetInput((int)State.Buttons, wgButtons.InputSelectable);

            wgTab.ConfrimDownEvent += hotkeyController.TabClick;
            wgPanel.onKeyClick += hotkeyController.OnKeyClick;
            wgHotkeyHint.onShow += EnterChangeKey;
            wgHotkeyHint.onHide += ExitChangeKey;

            wgButtons.StringTable += StringTable.GetValue;
            wgButtons.onDefaultClick += BackToDefault;
            wgButtons.onSaveClick += SaveHotkeys;
            wgButtons.onCancelClick += Close;

            EnterState((int)State.Tab);
        }

        /// <summary>
        /// Pops the form from Game.Input before closing, and leaves the cursor confined to the
        /// window.
        /// </summary>
        public override void Close()
        {
            Game.Input.Pop(this);
            Cursor.lockState = CursorLockMode.Confined;
            base.Close();
        }

        protected override void OnDestroy()
        {
            if (hotkeyController != null)
            {
                hotkeyController.UpdateKeyGroup -= wgPanel.SetData;
                hotkeyController.UpdateKey -= wgPanel.UpdateKey;
                hotkeyController.ShowHint -= ShowChangeKeyHint;
            }
            wgTab.ConfrimDownEvent -= hotkeyController.TabClick;
            wgPanel.onKeyClick -= hotkeyController.OnKeyClick;
            wgHotkeyHint.onShow -= EnterChangeKey;
            wgHotkeyHint.onHide -= ExitChangeKey;

            wgButtons.StringTable -= StringTable.GetValue;
            wgButtons.onDefaultClick -= BackToDefault;
            wgButtons.onSaveClick -= SaveHotkeys;
            wgButtons.onCancelClick -= Close;
            base.OnDestroy();
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            // While a new key is awaited, every key event is dropped, so even Cancel cannot close
            // the form and the press is left to the scan in ChangeKey.
            if (NowState == (int)State.ChangeKey)
            {
                return;
            }

            if (e.Key == Key.Cancel)
            {
                Close();
                return;
            }
            base.OnKeyDown(e);
        }

        private void ShowChangeKeyHint()
        {
            string text = StringTable.GetValue("UIHotkeyHintText");
            wgHotkeyHint.SetText(text);
            wgHotkeyHint.Show();
            // The delay lets the current frame pass, since GetKeyDown is true only in the frame of
            // a press, so a key already going down now is not taken as the new binding.
            StartCoroutine(OpenWaitInput());
        }

        private IEnumerator OpenWaitInput()
        {
            yield return new WaitForSeconds(0.1f);
            hotkeyController.waitForInputMode = true;
        }

        /// <summary>
        /// While waitForInputMode is set, a scan is started each frame; a scan that finds no key
        /// going down ends at once.
        /// </summary>
        private void Update()
        {
            if (hotkeyController.waitForInputMode)
            {
                StartCoroutine(ChangeKey());
            }
        }

        /// <summary>
        /// Checks every KeyCode value in enum order and acts on the first one reported down this
        /// frame. After the end of the frame, the key goes to the controller and wait mode is
        /// cleared. A non-empty result is shown in the hint for 0.5 s before the hint closes; an
        /// empty result closes the hint at once. Hiding the hint calls ExitChangeKey, and the
        /// cursor is unlocked either way.
        /// </summary>
        private IEnumerator ChangeKey()
        {
            var keyCodes = (KeyCode[])Enum.GetValues(typeof(KeyCode));
            foreach (KeyCode kcode in keyCodes)
            {
                if (Input.GetKeyDown(kcode))
                {
                    yield return new WaitForEndOfFrame();
                    string check = hotkeyController.ChangeKey(kcode);
                    CloseWaitInput();
                    if (!check.IsNullOrEmpty())
                    {
                        wgHotkeyHint.SetText(check);
                        StartCoroutine(CloseChangeKeyHint());
                        break;
                    }
                    else
                    {
                        wgHotkeyHint.Hide();
                        Cursor.lockState = CursorLockMode.None;
                        break;
                    }
                }
            }
        }

        private void CloseWaitInput()
        {
            hotkeyController.waitForInputMode = false;
        }

        private IEnumerator CloseChangeKeyHint()
        {
            yield return new WaitForSeconds(0.5f);
            wgHotkeyHint.Hide();
            Cursor.lockState = CursorLockMode.None;
        }

        /// <summary>
        /// Shows a confirmation dialog; only a confirmed answer loads the default bindings and then
        /// saves them, so the defaults are stored at once.
        /// </summary>
        private void BackToDefault()
        {
            string msg = StringTable["UIHotkeyMsg2"];
            Action<bool> action = (bool confirm) =>
            {
                if (confirm)
                {
                    hotkeyController.LoadDefaultSettings();
                    hotkeyController.SaveHotkeysToData();
                }
            };
            UIManager.ShowDialog(string.Empty, msg, action, false);
        }

        /// <summary>
        /// Saves the current bindings only after the player confirms the dialog.
        /// </summary>
        private void SaveHotkeys()
        {
            string msg = StringTable["UIHotkeyMsg1"];
            Action<bool> action = (bool confirm) =>
            {
                if (confirm)
                {
                    hotkeyController.SaveHotkeysToData();
                }
            };
            UIManager.ShowDialog(string.Empty, msg, action, false);
        }

        /// <summary>
        /// Called from the hint's onShow, so showing the hint moves input to the ChangeKey state
        /// and locks the cursor.
        /// </summary>
        private void EnterChangeKey()
        {
            EnterState((int)State.ChangeKey);
            Cursor.lockState = CursorLockMode.Locked;
        }

        /// <summary>
        /// Called from the hint's onHide, so navigation returns to the key panel and the cursor is
        /// freed.
        /// </summary>
        private void ExitChangeKey()
        {
            EnterState((int)State.Panel);
            Cursor.lockState = CursorLockMode.None;
        }
    }
}
