/*
 * Pops up a single sprite, either full screen or in a normal-size frame. In manual mode (autoClose
 * false), Start pushes the form onto the input stack and tells the main state machine a UI is
 * open. Any confirm, cancel or left click then closes it, popping input and sending FINISHED. In
 * auto-close mode, key presses are ignored and no input is pushed or popped. OnClosed fires on
 * every close.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using BehaviourMachine;
using Fenratro.Utility;
using Fenratro.Controller;

namespace Fenratro.UI
{
    public class UIImage : UIForm
    {
        [SerializeField]
        private Image fullScreenImage;

        [SerializeField]
        private Image normalImage;

        public Action OnClosed;

        private bool isAutoClose;

        public void SetImage(Sprite sprite, bool fullScreen, bool autoClose)
        {
            // Stored before any early return because Start and Close both read it to decide
            // whether input is pushed and popped. SetImage must run before Start for that choice
            // to take effect.
            isAutoClose = autoClose;
            if (sprite == null)
            {
                Logger.LogError("找不到要顯示的圖片，所以不顯示。");
                Close();
                return;
            }

            if (fullScreenImage == null || normalImage == null)
            {
                Logger.LogError("UIImage上的元件設定掉了，聯絡程式");
                return;
            }

            if (fullScreen)
            {
                fullScreenImage.sprite = sprite;
                fullScreenImage.gameObject.SetActive(true);
                normalImage.gameObject.SetActive(false);
            }
            else
            {
                normalImage.sprite = sprite;
                normalImage.gameObject.SetActive(true);
                fullScreenImage.gameObject.SetActive(false);
            }
        }

        protected override void Start()
        {
            base.Start();

            if (!isAutoClose)
            {
                Game.Input.Push(this);
                Game.FSM.SendEvent(FSM.Main.MainStateMachine.UIOPEN);
            }
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            if (isAutoClose)
            {
                return;
            }

            if (e.Key == Key.Confrim || e.Key == Key.Cancel
                || e.Key == Key.MouseLeft)
            {
                Close();
            }
        }

        public override void Close()
        {
            if (!isAutoClose)
            {
                Game.Input.Pop(this);
                Game.FSM.SendEvent(GlobalBlackboard.FINISHED);
            }
            OnClosed?.Invoke();
            base.Close();
        }

    }
}
