/*
 * Hosts the stealing inventory. OpenInventory builds a StealInventoryController from the inventory
 * data and the per-item probabilities. It then connects the controller's tip, probability and
 * result events to this form and to the caller's callbacks, and attaches the inventory view before
 * entering input state 1. Show pushes the form onto the game input stack in UI mode, and Close
 * undoes both the event wiring and that push. OpenInventory must run before Close or the Cancel
 * key, since both use controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Fenratro.Data;

namespace Fenratro.UI
{
    public class UISteal : UIForm
    {
        [SerializeField] WgInventory inventory;

        [SerializeField] WgInventoryTip tip;

        [SerializeField] GameObject text;

        [SerializeField] GameObject probability;
        [SerializeField] UnityEngine.UI.Text probabilityValue;

        private StealInventoryController controller;

        protected override void Awake()
        {
            base.Awake();
        }

        public void OpenInventory(Inventory data, List<int> itemProbabilitys, Action<int> successSteal, Action failSteal, Action exitSteal)
        {
            controller = new StealInventoryController(data, itemProbabilitys);

            controller.HideTip += tip.Hide;
            controller.ShowTip += tip.ShowTip;
            controller.ShowProbability += ShowProbability;
            controller.HideProbability += HideProbability;
            // The caller's callbacks are added with +=, but Close clears these three events by
            // assigning null, which drops every handler on them.
            controller.SuccessSteal += successSteal;
            controller.FailSteal += failSteal;
            controller.ExitSteal += exitSteal;
            controller.Close += Close;

            controller.AddView(inventory);
            SetInput(1, inventory.InputSelectable);
            EnterState(1);
        }

        private void ShowProbability(int value)
        {
            // A value of 35 shows as "35%".
            probabilityValue.text = value.ToString() + "%";
        }

        private void HideProbability()
        {
            // Hiding the probability shows 0% rather than clearing the label.
            probabilityValue.text = "0%";
        }


        public override void Show()
        {
            Game.Input.Push(this);
            Game.Input.UIMode = true;
            base.Show();
        }

        public override void Close()
        {
            controller.HideTip -= tip.Hide;
            controller.ShowTip -= tip.ShowTip;
            controller.ShowProbability -= ShowProbability;
            controller.HideProbability -= HideProbability;
            
            controller.SuccessSteal = null;
            controller.FailSteal = null;
            controller.ExitSteal = null;
            controller.Close -= Close;

            controller.RemoveView(inventory);

            // This Pop and the UI-mode reset match the Push and UI-mode set in Show.
            Game.Input.Pop(this);
            Game.Input.UIMode = false;
            base.Close();
        }

        public override void OnKeyDown(Controller.InputEventArgs e)
        {
            var key = e.Key;
            if (key == Controller.Key.Cancel)
            {
                // Cancel sends the exit to the caller's callback before closing. ExitSteal may
                // already be null, so it is invoked conditionally.
                controller.ExitSteal?.Invoke();
                Close();
            }

            base.OnKeyDown(e);
        }


    }
}
