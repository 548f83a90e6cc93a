/*
 * Shows a character's nicknames as a scrolling list next to a details pane, and closes on Cancel.
 * Start builds a NicknameController for the assigned Character. It routes the controller's events
 * to the details widget, the scroll list and this form, and routes scroll-cell events back into
 * the controller. The details widget reads its labels through this form's StringTableController.
 * Input is pushed in Start and popped in Close, where the controller is also finalized before
 * CloseOverlay fires.
 */
using Fenratro.Controller;
using Fenratro.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class UINickname : UIForm
    {
        private enum State
        {
            None,
            List,
        }

        [SerializeField]
        private UIBlock wgList = null;
        [SerializeField]
        private UILoopVerticalScrollRect scrollRect = null;
        [SerializeField]
        private Text listTitleText = null;
        [SerializeField]
        private WgNicknameDetails wgDetails = null;
        [SerializeField]
        private Text detailTitleText = null;
        [SerializeField]
        private Text effectTitleText = null;

        /// <summary>
        /// Must be assigned before Start runs, because the controller is built from it there and
        /// only there.
        /// </summary>
        private Character _character = null;
        public Character Character { get { return _character; } 
            set { _character = value; }
        }

        /// <summary>
        /// Invoked through the controller when a nickname changes. The += in Start copies this
        /// delegate's value at that moment, so handlers assigned after Start are not reached.
        /// </summary>
        public Action<string> UpdateNickName;
        public Action CloseOverlay;

        private NicknameController controller;
        private StringTableController StringTable;

        protected override void Awake()
        {
            base.Awake();
            StringTable = new StringTableController();
        }

        protected override void Start()
        {
            base.Start();
            Game.Input.Push(this);

            controller = new NicknameController(_character);
            controller.UpdateDetails += wgDetails.SetData;
            controller.UpdateNickName += UpdateNickName;
            controller.OnUpdateView += UpdateView;

            wgDetails.StringTable += StringTable.GetValue;
            wgDetails.UpdateTitle += (title) => { detailTitleText.text = title; };
            wgDetails.SetEffectTitleActive += (active) => { effectTitleText.gameObject.SetActive(active); };

            // Both controller.UpdateCell and OnUpdateCell subscribe to OnUpdateCell, in that
            // order, so each refreshed cell is handled by the controller before it is registered
            // for input.
            scrollRect.OnSelectCell += controller.SelectCell;
            scrollRect.OnUpdateCell += controller.UpdateCell;
            scrollRect.OnClickCell += controller.CellClick;
            scrollRect.OnUpdateCell += OnUpdateCell;

            wgList.EnterBlock += () => { EnterState((int)State.List); };
            SetInput((int)State.List, wgList.InputSelectable);

            listTitleText.text = StringTable["UINicknameTitle1"];
            detailTitleText.text = StringTable["UINicknameTitle2"];
            effectTitleText.text = StringTable["UINicknameTitle3"];

            // The list is loaded first, then a default entry is selected, and only then is the
            // List state entered.
            controller.GetNicknameList();
            controller.SetDefaultSelected();

            EnterState((int)State.List);
        }

        public override void Close()
        {
            // Finalize runs before the input pop and before CloseOverlay, while the controller is
            // still wired to this form.
            controller.Finalize();

            Game.Input.Pop(this);

            CloseOverlay?.Invoke();
            base.Close();
        }

        protected override void OnDestroy()
        {
            controller.UpdateDetails -= wgDetails.SetData;
            controller.UpdateNickName -= UpdateNickName;
            controller.OnUpdateView -= UpdateView;

            wgDetails.StringTable -= StringTable.GetValue;
            wgDetails.UpdateTitle -= (title) => { detailTitleText.text = title; };
            wgDetails.SetEffectTitleActive -= (active) => { effectTitleText.gameObject.SetActive(active); };

            scrollRect.OnSelectCell -= controller.SelectCell;
            scrollRect.OnUpdateCell -= controller.UpdateCell;
            scrollRect.OnClickCell -= controller.CellClick;
            scrollRect.OnUpdateCell -= OnUpdateCell;

            base.OnDestroy();
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            // Cancel closes the form and never reaches base.OnKeyDown; every other key falls
            // through to the base handler.
            if (e.Key == Key.Cancel)
            {
                Close();
                return;
            }
            base.OnKeyDown(e);
        }

        private void UpdateView(int count)
        {
            // The count must be set before RefillCells, which rebuilds the visible cells starting
            // from index 0.
            scrollRect.totalCount = count;
            scrollRect.RefillCells(0);
        }

        private void OnUpdateCell(UIScrollCellBase cell, int index)
        {
            // Skipped while wgList has no input selectable, so cells refreshed before input is set
            // up are not registered.
            if (wgList.InputSelectable != null)
            {
                wgList.InputSelectable.SetInputButton(cell.gameObject);
            }
        }
    }
}
