/*
 * Shows a target's items with a success chance per slot and resolves a steal attempt when one is
 * clicked. probabilitys is indexed in step with filterInventory, so entry i is the chance in
 * percent for cell i.
 */
using System;
using System.Collections.Generic;
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;
using static Fenratro.Utility.Extensions;

namespace Fenratro.UI
{
    public class StealInventoryController : InventoryController
    {
        private List<int> probabilitys = new List<int>();
        public Action<int> ShowProbability;
        public Action HideProbability;
        public Action<int> SuccessSteal;
        public Action FailSteal;
        public Action ExitSteal;
        public Action Close;
        public StealInventoryController(Inventory model,List<int> itemProbabilitys, params IView<Inventory>[] view)
            : base(model, view)
        {
            probabilitys = itemProbabilitys;
        }

        public override void SelectCell(UIScrollCellBase cell, int index)
        {
            InventoryEx item = filterInventory[index];
            var rt = (cell.transform) as RectTransform;
            if (item == null) return;

            // Details are shown only for chances of 50 or more; the chance itself is always
            // reported.
            if (probabilitys[index] >= 50)
            {
                ShowTip?.Invoke(rt, item);
            }
            ShowProbability?.Invoke(probabilitys[index]);
        }

        public override void ClickCell(int index)
        {
            if(filterInventory[index] == null)
            {
                return;
            }
            var prob = probabilitys[index];
            UnityEngine.Random.InitState(Guid.NewGuid().GetHashCode());
            // Range(0, 100) yields 0 to 99, so a chance of 30 succeeds on 30 of the 100 values,
            // and a chance of 100 always succeeds.
            if(UnityEngine.Random.Range(0, 100) < prob)
            {
                SuccessSteal?.Invoke(index);
            }
            else
            {
                FailSteal?.Invoke();
            }
            // The window closes after either outcome.
            Close?.Invoke();
        }

        public override void DeselectCell()
        {
            base.DeselectCell();
            HideProbability?.Invoke();
        }

        protected override Sprite GetItemSprite(int index)
        {
            // Cells beyond the chance list show no icon, and cells with a chance below 50 show the
            // unknown-item icon.
            if(index > probabilitys.Count - 1)
            {
                return null;
            }
            if(probabilitys[index] < 50)
            {
                return Game.Resource.Load<Sprite>("UI/Sprite/Steal/Icon_item_unknown.png");
            }
            return base.GetItemSprite(index);
        }
    }
}
