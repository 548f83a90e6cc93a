/*
 * Provides the generic inventory grid controller and the filtered, padded copy of the inventory
 * that the grid displays. InventoryController listens to the model's add, remove and count-change
 * events and rebuilds its FilterInventory on each one, then reports the new slot count through
 * UpdateView. The view calls UpdateCell, SelectCell and the other cell hooks with indexes into
 * that filtered copy. Subclasses narrow what is shown by overriding Filter, and OnClose detaches
 * the controller from the model's events.
 */
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// Holds the items that pass Filter plus trailing null slots, so the grid shows whole pages or
    /// whole lines.
    /// </summary>
    public class FilterInventory : Inventory
    {
        public System.Func<InventoryEx, bool> Filter;

        /// <summary>
        /// Filter is invoked without a null check, so it must be set before this runs. Matching
        /// items are added with their own counts, and the padding comes last.
        /// </summary>
        public void DoFilter(Inventory source, int onePageCount, int oneLineCount)
        {
            Clear();
            source.ForEach(itemEx =>
            {
                if (Filter.Invoke(itemEx))
                {
                    Add(itemEx, itemEx.Count);
                }
            });
            SupplementNull(onePageCount, oneLineCount);
        }

        /// <summary>
        /// Below one page, nulls are added until the page is full: 7 items with 20 per page gets 13
        /// nulls. Otherwise nulls complete the last line: 23 items with 5 per line gives remain 3,
        /// so 2 nulls make 25. An exact multiple such as 25 still gets a full line of 5 nulls,
        /// giving 30. In this branch oneLineCount must be non-zero.
        /// </summary>
        public void SupplementNull(int onePageCount, int oneLineCount)
        {
            int num;
            //補資料到一頁的數量
            if (Count < onePageCount)
            {
                num = onePageCount - Count;
                for (int i = 0; i < num; i++)
                {
                    Add(null, 1);
                }
            }
            else
            {
                var remain = Count % oneLineCount;
                num = oneLineCount - remain;
                for (int i = 0; i < num; i++)
                {
                    Add(null, 1);
                }
            }
        }
    }

    /// <summary>
    /// 庫存Controller(用於通用)
    /// </summary>
    public class InventoryController : NotifyPropertyChangedController<Inventory>
    {
        /// <summary>
        /// 刷新View
        /// </summary>
        public System.Action<int> UpdateView;

        /// <summary>
        /// 顯示Tip
        /// </summary>
        public System.Action<RectTransform, InventoryEx> ShowTip;

        /// <summary>
        /// 取消Tip
        /// </summary>
        public System.Action HideTip;

        /// <summary>
        /// 每頁個數
        /// </summary>
        public System.Func<int> OnePageCount;

        /// <summary>
        /// 每行個數
        /// </summary>
        public System.Func<int> OneLineCount;

        /// <summary>
        /// 強制刷新滾動軸
        /// </summary>
        public System.Action ResetScroll;

        protected FilterInventory filterInventory = new FilterInventory();

        
        /// <summary>
        /// ItemAdded and ItemRemoved go through an adapter with the list-event signature.
        /// ItemCountChanged calls UpdateInventoryView directly with its id and value arguments,
        /// which the base version ignores.
        /// </summary>
        public InventoryController(Inventory model, params IView<Inventory>[] view) : base(model, view)
        {
            model.ItemAdded += Model_OmModelChange;
            model.ItemRemoved += Model_OmModelChange;
            model.ItemCountChanged += UpdateInventoryView;

            // The method group binds to the virtual Filter, so a subclass override decides what
            // filterInventory keeps.
            filterInventory.Filter += Filter;
        }

        /// <summary>
        /// Removes the handlers added in the constructor; until this runs, the model keeps calling
        /// this controller.
        /// </summary>
        public virtual void OnClose()
        {
            Model.ItemAdded -= Model_OmModelChange;
            Model.ItemRemoved -= Model_OmModelChange;
            Model.ItemCountChanged -= UpdateInventoryView;
            filterInventory.Filter -= Filter;
        }

        /// <summary>
        /// OnePageCount and OneLineCount are invoked without null checks, so the view must assign
        /// them first. UpdateView receives the padded count, which includes empty slots.
        /// </summary>
        public virtual void UpdateInventoryView(string id = "", int lastValue = 0, int value = 0)
        {
            filterInventory.DoFilter(Model, OnePageCount.Invoke(), OneLineCount.Invoke());

            UpdateView?.Invoke(filterInventory.Count);
        }

        private void Model_OmModelChange(object sender, EventBasedList<InventoryEx>.ItemChangeEventArgs e)
        {
            UpdateInventoryView();
        }

        protected virtual bool Filter(InventoryEx itemEx)
        {
            return true;
        }

        #region Cell Action

        /// <summary>
        /// index refers to filterInventory, so a padding slot produces a cell with no sprite, count
        /// or name. IsFavorite is still computed for it.
        /// </summary>
        public virtual void UpdateCell(UIScrollCellBase cell, int index)
        {
            var itemEx = filterInventory[index];
            Sprite itemIconSprite = null;
            string count = string.Empty;
            string name = string.Empty;
            bool isNew = false;
            if (itemEx != null)
            {
                itemIconSprite = GetItemSprite(index);
                count = itemEx.Count.ToString();
                name = itemEx.Item.Name;
                isNew = itemEx.IsNew;
            }

            var data = new InventoryCell
            {
                Sprite = itemIconSprite,
                Count = count,
                Name = name,
                IsNew = isNew,
                IsFavorite = IsFavoriteItem(index)
            };

            cell.SetCellView(data);
        }

        /// <summary>
        /// The tip receives the slot's entry, which is null for a padding slot.
        /// </summary>
        public virtual void SelectCell(UIScrollCellBase cell, int index)
        {
            var itemEx = filterInventory[index];
            var rect = cell.transform as RectTransform;
            ShowTip?.Invoke(rect, itemEx);
        }

        protected virtual bool IsFavoriteItem(int idx) { return true; }

        protected virtual bool IsFavoriteItem(InventoryEx item) { return true; }

        public virtual void ClickCell(int index)
        {
        }

        public virtual void DeselectCell()
        {
            HideTip?.Invoke();
        }

        /// <summary>
        /// Returns null for padding slots and logs an error for items without an image name;
        /// otherwise the image name fills the icon path format.
        /// </summary>
        protected virtual Sprite GetItemSprite(int index)
        {
            var itemEx = filterInventory[index];
            if (itemEx == null) return null;

            if (string.IsNullOrEmpty(itemEx.Item.ImageName))
            {
                Logger.LogError($"{itemEx.Item.Name}沒有Icon資料，請檢查txt檔。");
                return null;
            }

            string path = string.Format(GameConfig.IconPath, itemEx.Item.ImageName);

            return Game.Resource.Load<Sprite>(path);
        }

        #endregion

        #region Event Action

        public virtual void BeginDragItem(int index) { }

        public virtual void DragItem(int index) { }

        public virtual void EndDragItem(int index) { }

        #endregion
    }
}
