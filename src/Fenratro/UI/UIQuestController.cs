/*
 * Backs the quest list view over a QuestData model. A tab click fills a list with the quest items
 * for the quest state matching the tab index, skipping side quests, and tells the view how many
 * cells to draw. Cell updates, hover and click then look items up by cell index in that list, and
 * a click sets the tracked quest.
 */
using System;
using System.Collections.Generic;
using Fenratro.Data;
using Fenratro.Utility;

namespace Fenratro.UI 
{
    public class UIQuestController: NotifyPropertyChangedController<QuestData>
    {
        #region Events
        /// <summary>
        /// 刷新格子数量
        /// </summary>
        public Action<int> RefreshCells;
        /// <summary>
        /// 更新任务CELL
        /// </summary>
        public Action<UnityEngine.GameObject, string> UpdateCell;
        /// <summary>
        /// 更新任务提示
        /// </summary>
        public Action<string[], List<QuestItem>> UpdateTip;
        /// <summary>
        /// 隐藏任务提示
        /// </summary>
        public Action HideTip;
        /// <summary>
        /// 默认选计状态
        /// </summary>
        public Action<bool> DefNav;
        #endregion

        #region Fileds
        private int tabIndex;
        /// <summary>
        /// Filled by TabClick. Before the first TabClick it is empty, so every lookup returns null.
        /// </summary>
        private List<QuestItem> list = new List<QuestItem>();
        #endregion

        public UIQuestController(QuestData model): base(model){}

        public void TabClick(int idx)
        {
            list.Clear();
            tabIndex = idx;

            // The tab index maps directly to a QuestState value.
            QuestState state = (QuestState)idx;
            foreach(var id in Model[state])
            {
                var item = Game.Data.Get<QuestItem>(id);
                if (item.Type == QuestType.Side)
                    continue;

                list.Add(item);
            }

            bool isEmpty = list.Count == 0;
            // An empty list still asks for one cell, which UpdateItem fills with an empty name
            // because GetItem(0) returns null. For example, 0 quests gives 1 blank cell and 3
            // quests give 3 cells.
            RefreshCells?.Invoke(isEmpty ? 1 : list.Count);

            DefNav?.Invoke(isEmpty);

            HideTip?.Invoke();
        }      

        public void UpdateItem(UIScrollCellBase cell, int index)
        {
            QuestItem item = GetItem(index);
            string name = item != null ? item.Name : string.Empty;

            cell.SetCellView(name);
        }

        public void OnEnter(UIScrollCellBase cell, int idx)
        {
            QuestItem item = GetItem(idx);
            if (item == null)
                return;

            //当前支线消息
            string desc = Model.QuestCurrentMessage.ContainsKey(item.Id) ? item.SideQuests[Model.QuestCurrentMessage[item.Id]]?.Desc : item.Desc;

            string[] str = new string[] { item.Name, desc };
            UpdateTip?.Invoke(str, item.SideQuests);
        }

        public void CellClick(int idx)
        {
            QuestItem item = GetItem(idx);
            // Clicking the blank placeholder cell clears the tracked quest.
            Model.TrackedQuestID = item != null ? item.Id : string.Empty;
        }

        private QuestItem GetItem(int index)
        {
            // Any index past the end, such as the placeholder cell, returns null.
            if (index >= list.Count)
                return null;
            else
                return list[index];
        }
    }
}
