/*
 * Splits the inventory into six tabs, keeps the grid showing only the selected tab, and tells the
 * view which tabs hold new items or any items. The overridden Filter reads the tab index in
 * currentType, and MatchNewType maps each item to a tab index. Every refresh first runs the filter
 * once per tab into a temporary FilterInventory to count new items and detect content. It then
 * restores the selected tab and rebuilds the displayed grid through the base class. Closing the
 * controller clears the new flag on all items.
 */
using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using Fenratro.Utility;

namespace Fenratro.UI
{


    public abstract class TypeInventoryController : InventoryController
    {
        #region Action
        /// <summary>
        /// 設定這個Tap要顯示NEW
        /// </summary>
        public System.Action<int, int> SetNewIconState;
        /// <summary>
        /// 設定這個Tap已經沒有東西了
        /// </summary>
        public System.Action<int, bool> SetTabState;
        /// <summary>
        /// 設定Inventory名稱
        /// </summary>
        public System.Action<string> SetTabName;
        #endregion

        #region 道具類別

        /// <summary>
        /// A tab index from OnTabChanged or MatchNewType is a position in this array, which the
        /// constructor fills with six groups.
        /// </summary>
        private InventoryType[] inventoryType;

        protected virtual InventoryType[] InventoryTypeArray
        {
            get { return inventoryType; }
            set { inventoryType = value; }
        }

        #endregion


        /// <summary>
        /// While true, UpdateInventoryView does not send new-item counts to SetNewIconState.
        /// </summary>
        private bool isTabClick = false;

        /// <summary>
        /// The array position of the tab being shown. The constructor starts it at -100, which
        /// MatchNewType never returns, so no item passes the filter until a tab is chosen.
        /// </summary>
        protected int currentType;

        private List<int> newCount = new List<int>();


        public TypeInventoryController(Inventory model, params IView<Inventory>[] view)
            : base(model, view)
        {
            inventoryType = new InventoryType[]
            {
                InventoryType.Weapon, InventoryType.Armor, InventoryType.Medicine_Food,
                InventoryType.Poison_Forge, InventoryType.Book, InventoryType.QuestStuff,
            };
            currentType = -100;
        }

        /// <summary>
        /// Choosing the tab already shown returns early without a refresh. Otherwise the tab name
        /// is looked up in the string table under InventoryType plus the numeric type and may be
        /// null. currentType is set before UpdateInventoryView so the refresh filters for the new
        /// tab, and the scroll is reset after it.
        /// </summary>
        public void OnTabChanged(int type)
        {
            isTabClick = true;

            if (currentType == type)
                return;

            var groupName = Game.Data.Get<StringTableItem>($"InventoryType{(int)inventoryType[type]}")?.StringValue;
            SetTabName?.Invoke(groupName);

            ChangeItemNewState();

            currentType = type;

            UpdateInventoryView();

            ResetScroll?.Invoke();

            isTabClick = false;
        }




        /// <summary>
        /// Items whose data record is missing are logged and hidden; the rest pass only when their
        /// tab index equals currentType.
        /// </summary>
        protected override bool Filter(InventoryEx itemEx)
        {
            var itemData = itemEx.Item;
            if (itemData == null)
            {
                Logger.LogError($"Inventory沒有Item : {itemEx.ItemId}(被砍掉了啦！)");
                return false;
            }
            if (currentType == MatchNewType(itemData))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Filter reads currentType, so the loop sets it to each tab index in turn and the
        /// temporary filter collects that tab's items. The cached value is restored before the base
        /// call rebuilds the visible grid. The temporary list includes padding: null slots are
        /// skipped when counting new items but are passed to IsFavoriteItem when deciding whether
        /// the tab has data.
        /// </summary>
        public override void UpdateInventoryView(string id = "", int lastValue = 0, int value = 0)
        {
            var cacheType = currentType;
            var tempFilter = new FilterInventory();
            // Uses the same delegate as filterInventory, so the per-tab pass follows any Filter
            // override.
            tempFilter.Filter += filterInventory.Filter;
            for (int i = 0; i < inventoryType.Length; i++)
            {
                currentType = i;

                tempFilter.DoFilter(Model, OnePageCount.Invoke(), OneLineCount.Invoke());

                int c = 0;
                for (int j = 0; j < tempFilter.Count; j++)
                {
                    if (tempFilter[j] != null && tempFilter[j].IsNew)
                    {
                        c++;
                    }
                }
                if (!isTabClick)
                {
                    SetNewIconState?.Invoke(currentType, c);
                }

                bool hasData = false;
                for (int j = 0; j < tempFilter.Count; j++)
                {
                    if (IsFavoriteItem(tempFilter[j]))
                    {
                        hasData = true;
                        break;
                    }
                }
                SetTabState?.Invoke(currentType, hasData);
            }
            currentType = cacheType;

            base.UpdateInventoryView();
        }




        /// <summary>
        /// 只把當前分頁視為已看過
        /// </summary>
        private void ChangeItemNewState()
        {
            if (isTabClick)
                return;

            foreach (var item in Model)
            {
                if (filterInventory.Filter.Invoke(item))
                {
                    item.IsNew = false;
                }
            }
        }

        private void ChangeAllItemNewState()
        {
            Model.Where(item => item.IsNew)
                .ForEach(item => item.IsNew = false);
        }

        /// <summary>
        /// Clears every new flag before the base class detaches the model's events.
        /// </summary>
        public override void OnClose()
        {
            ChangeAllItemNewState();
            base.OnClose();
        }

        #region 

        /// <summary>
        /// 分類
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected virtual int MatchNewType(InventoryItem item)
        {
            // The item type divided by 100 gives its group, so 305 gives group 3, which is cast to
            // InventoryType and mapped to a tab index. Medicine and Food share tab 2, and Poison
            // and Forge share tab 3. Any other group keeps the initial 0 and so appears under the
            // first tab.
            int i = 0;
            switch ((InventoryType)((int)item.Type / 100))
            {
                case InventoryType.Weapon:
                    i = 0;
                    break;
                case InventoryType.Armor:
                    i = 1;
                    break;
                case InventoryType.Medicine:
                case InventoryType.Food:
                    i = 2;
                    break;
                case InventoryType.Poison:
                case InventoryType.Forge:
                    i = 3;
                    break;
                case InventoryType.Book:
                    i = 4;
                    break;
                case InventoryType.Stuff:
                    i = 5;
                    break;
                default:
                    break;
            }
            return i;
        }

        #endregion
    }
}
