/*
 * Hosts the keyboard and joystick binding panels and shows one of them for the requested control
 * type. Its onKeyClick is forwarded to that panel. Each cell selection is checked against
 * screen-height thresholds to step the panel's ScrollRect. UpdateKey refreshes one binding on a
 * panel already filled by SetData.
 */
using Fenratro.Controller;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgKeyGroup : UIBlock
    {
        [SerializeField]
        private WgKeySettings keyboard = null;
        [SerializeField]
        private ScrollRect keyboardScroll = null;
        private float scrollValue1 = 0.3f;
        [SerializeField]
        private WgKeySettings joystick = null;
        [SerializeField]
        private ScrollRect joystickScroll = null;
        private float scrollValue2 = 1f;

        private float screenRatio;
        private float maxHeight;
        private float minHeight;

        public Action<string> onKeyClick;

        protected override void Awake()
        {
            base.Awake();
            // The thresholds scale with screen height against a 1080-pixel reference. On a
            // 720-pixel screen the ratio is about 0.667, which gives 600 and about 167.
            screenRatio = Screen.height / 1080f;
            maxHeight = 900 * screenRatio;
            minHeight = 250 * screenRatio;
        }

        public void SetData(string type, List<InputEventArgs> args)
        {
            if (type == "KeyboardControl")
            {
                joystick.gameObject.SetActive(false);

                // Callbacks are assigned before SetKeys because each cell subscribes the delegate
                // held at that moment.
                keyboard.onKeyClick = onKeyClick;
                keyboard.onKeySelect = (t) =>
                {
                    NeedScroll(keyboardScroll, t, scrollValue1);
                };

                keyboard.SetKeys(args);

                keyboard.gameObject.SetActive(true);
            }
            else if (type == "JoystickControl")
            {
                keyboard.gameObject.SetActive(false);

                joystick.onKeyClick = onKeyClick;
                joystick.onKeySelect = (t) =>
                {
                    NeedScroll(joystickScroll, t, scrollValue2);
                };

                joystick.SetKeys(args);

                joystick.gameObject.SetActive(true);
            }

            // This runs for any type string, even one that matches neither panel.
            InputSelectable.ResetInputNavations();
        }

        public void UpdateKey(string type, InputEventArgs arg)
        {
            if (arg == null)
            {
                // A null arg is logged with the type and then ignored.
                Logger.LogError("更換按鍵：傳入的arg = null  => " + type);
                return;
            }

            if (type == "KeyboardControl")
            {
                keyboard.SetKey(arg);
            }
            else if (type == "JoystickControl")
            {
                joystick.SetKey(arg);
            }
        }

        private void NeedScroll(ScrollRect scrollRect, RectTransform transform, float scrollValue)
        {
            Vector3 pos = transform.position;
            // Selection through the mouse never moves the list; only other input types scroll it.
            if (Game.Input.CurrentInput.InputType == InputType.Mouse)
            {
                //不需要滾動
                return;
            }

            // Example: a cell at y 950 on a 1080 screen, with the list at 0.8, adds 0.3. The clamp
            // then keeps the value at 1, the top.
            if (pos.y >= maxHeight)
            {
                scrollRect.verticalNormalizedPosition += scrollValue;
            }

            if (pos.y <= minHeight)
            {
                scrollRect.verticalNormalizedPosition -= scrollValue;
            }
            scrollRect.verticalNormalizedPosition = Mathf.Clamp(scrollRect.verticalNormalizedPosition, 0, 1);
        }
    }
}
