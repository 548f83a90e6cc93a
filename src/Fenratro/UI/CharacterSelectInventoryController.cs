/*
 * Abstract base for a trade-screen selection list: it accepts every item and passes its contents
 * to the opposite side through delegates, either on Transaction or when it closes.
 */
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.UI
{
    public abstract class CharacterSelectInvnetoryController : StoreInventoryController
    {
        public System.Action<InventoryEx,int> AddToOtherSide;
        public CharacterSelectInvnetoryController(Inventory model, params IView<Inventory>[] view) : base(model, view)
        {
        }

        #region Methods

        protected override bool Filter(InventoryEx itemEx)
        {
            return true;
        }

        /// <summary>
        /// Changes to the selection are added to Money as signed deltas.
        /// </summary>
        protected override void ChangSelectMoney(int value)
        {
            Money += value;
        }

        public bool CheckCount()
        {
            if(Model.Count > 0)
            {
                return true;
            }
            return false;
        }
        public override void OnClose()
        {
            for (int i = 0; i < Model.Count; i++)
            {
                AddItemToOpposite?.Invoke(Model[i], Model[i].Count);
            }
            base.OnClose();
        }

        /// <summary>
        /// Model is emptied only after the loop, because the loop reads Model by position; Money
        /// and the view are then reset for the next trade.
        /// </summary>
        public virtual void Transaction()
        {
            for (int i = 0; i < Model.Count; i++)
            {
                Model[i].IsNew = false;
                AddToOtherSide?.Invoke(Model[i], Model[i].Count);
            }
            Model.Clear();
            Money = 0;
            UpdateInventoryView(string.Empty, 0, 0);
        }
        #endregion
    }
}
