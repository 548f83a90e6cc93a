/*
 * Main in-game HUD with tabs. It creates a UIMainController and subscribes to its events for
 * money, time, new-tab hints, tab enabling, time-label visibility and key-hint refresh. It then
 * initializes the controller and has it build the key-hint cells under tipParent. The same
 * controller is stored as the base class's controller, and OnDestroy unsubscribes through that
 * field. Each Show blocks input for half a second with an empty controller.
 */
using DG.Tweening;
using Fenratro.Controller;
using Fenratro.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class UIMain : UIBaseTabs
    {
        [SerializeField]
        private Text money;

        [SerializeField]
        private Text time;

        [SerializeField]
        private Image labelTime;

        [SerializeField]
        private Button btnHelp;

        [SerializeField]
        private Transform tipParent;

        [SerializeField]
        private WgTipCell tipPrefab;
        [SerializeField]
        private WgTipCell tipPrefab2;

        private UIMainController mainController;

        protected override void Awake()
        {
            base.Awake();
            mainController = new UIMainController();
            // Handlers are attached before Initialization, so values the controller pushes during
            // setup already reach the text fields.
            mainController.SetMoney += SetMoney;
            mainController.SetTime += SetTime;
            mainController.ShowNewHint += SetNewHint;
            mainController.SetEnabledTab += SetEnableTab;
            mainController.SetTimeEnable += SetTimeEnable;
            mainController.RefreshKeyHint += RefreshKeyHint;
            mainController.Initialization();

            mainController.GetKeyHint(tipParent, tipPrefab, tipPrefab2);

            controller = mainController;

            btnHelp?.onClick.AddListener(() => { mainController.OpenHelp(); });
        }

        protected override void Start()
        {
            base.Start();
            // Called after base.Start, so the controller hears the tabs are shown only once the
            // base tab setup has run.
            mainController.OnTabsShown();
        }

        protected override void OnDestroy()
        {
            UIMainController mainController = controller as UIMainController;
            mainController.SetMoney -= SetMoney;
            mainController.SetTime -= SetTime;
            mainController.ShowNewHint -= SetNewHint;
            mainController.SetEnabledTab -= SetEnableTab;
            mainController.SetTimeEnable -= SetTimeEnable;
            mainController.RefreshKeyHint -= RefreshKeyHint;

            btnHelp?.onClick.RemoveListener(() => { mainController.OpenHelp(); });
            base.OnDestroy();
        }

        private void SetTime(string value)
        {
            time.text = value;
        }

        public override async void Show()
        {
            base.Show();

            // inputmaping => ui
            var ctrl = new EmptyController();
            // An empty controller on top of the input stack takes input for 0.5 seconds after
            // showing and is then popped, so a key press still in flight does not reach the
            // freshly shown tabs.
            Game.Input.Push(ctrl);
            await 0.5f;
            Game.Input.Pop(ctrl);
        }

        private void SetMoney(string value)
        {
            money.text = value;
        }

        private void SetNewHint(int index, bool enabled, string text)
        {
            (tabs as WgMainTabs)?.SetNewHint(index, enabled, text);
        }

        private void SetEnableTab(int index, bool enabled)
        {
            tabs.SetTabEnable(index, enabled);
        }

        private void SetTimeEnable(bool enabled)
        {
            if (labelTime)
            {
                labelTime.gameObject.SetActive(enabled);
            }
        }

        private void RefreshKeyHint()
        {
            // 停止排列
            tipParent.GetComponent<HorizontalLayoutGroup>().enabled = false;

            // Layout is switched off now and back on at the end of the frame by DoNextFrame, so
            // the HorizontalLayoutGroup lays out the refreshed key hints again once they have
            // changed.
            StartCoroutine(DoNextFrame());
        }

        IEnumerator DoNextFrame()
        {
            // 等到畫面結束
            yield return new WaitForEndOfFrame();

            // 恢復
            tipParent.GetComponent<HorizontalLayoutGroup>().enabled = true;
        }
    }

}
