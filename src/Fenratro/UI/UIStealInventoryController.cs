/*
 * Holds a stealable inventory and a parallel list of per-item success chances matched by index. It
 * reports selection, cell updates and steal outcomes to the view through Action fields, and
 * setting StealInventory tells the view the new item count.
 */
using Fenratro.Data;
using System; 
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.UI 
{
    public class UIStealInventoryController
    {
        #region Events
        public Action<int> OnInventoryChange;
        public Action<int> SuccessSteal;
        public Action FailSteal;
        public Action<int,InventoryEx> SelectItem;
        public Action<string> SetProbability;
        public Action<GameObject,InventoryEx> UpdateItem; 
        #endregion

        Inventory stealInventory = new Inventory();
        public Inventory StealInventory 
        {
            get => stealInventory;
            set 
            {
                stealInventory = value;
                OnInventoryChange?.Invoke(stealInventory.Count);
            }
        }
        /// <summary>
        /// Each inventory index needs a matching entry here, since every handler reads both lists
        /// at the same index.
        /// </summary>
        public List<int> ItemProbabilitys = new List<int>();

        public void OnSelectItem(int index) 
        {
            var item = StealInventory[index];
            var prob = ItemProbabilitys[index];
            SetProbability?.Invoke(prob.ToString());
            SelectItem?.Invoke(index,item);
        } 

        public void OnUpdateItem(GameObject go , int index) 
        {
            var item = StealInventory[index];
            UpdateItem?.Invoke(go, item); 
        }
        public void OnClickItem(int index) 
        {
            var item = StealInventory[index];
            var prob = ItemProbabilitys[index];

            //偷窃成功
            UnityEngine.Random.InitState(Guid.NewGuid().GetHashCode());
            // The integer Range(0,100) returns 0 to 99 and the comparison is inclusive. A chance
            // of 30 succeeds on 31 of 100 rolls, a chance of 0 succeeds only on a roll of 0, and
            // 99 or more always succeeds.
            if (UnityEngine.Random.Range(0,100) <= prob)
            {
                    SuccessSteal?.Invoke(index);
            }
            else 
            {
                FailSteal?.Invoke();
            }
        }

    }
}
