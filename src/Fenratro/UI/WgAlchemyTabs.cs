/*
 * Drives the alchemy panel's category tabs and its item list. Start labels each tab through
 * getStringTable, shows new-hints, wires the click and current-tab callbacks, hides the tabs the
 * mode excludes and opens the first tab. Switching tabs destroys the active list cells and
 * sub-tabs, then raises tabClick so the owner can refill the list through CreateSubTabs and the
 * two CreateItems overloads. Plain items go straight under cellParent; blueprint items go under
 * their matching sub-tab. Cell clicks keep a single highlighted cell and forward it through
 * cellClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.UI
{
    public class WgAlchemyTabs : UIBlock
    {
        [SerializeField]
        private Transform cellParent;

        [SerializeField]
        private WgAlchemyListCell cellPrefab;

        [SerializeField]
        private Transform subTabParent;

        [SerializeField]
        private WgAlchemySubTab subTabPrefab;

        [SerializeField]
        List<Sprite> subTabSprites;

        [SerializeField]
        List<WgAlchemyTab> tabsList;

        [SerializeField]
        List<WgAlchemyListCell> cellsList = new List<WgAlchemyListCell>();

        [SerializeField]
        List<WgAlchemySubTab> subTabsList;

        public bool IsUICook;

        public bool IsForgeActive;

        public Action<int> tabClick;

        public Action<WgAlchemyListCell> cellClick;

        public Action subTabClick;

        public Action<Vector3> needScroll;

        public Func<string, string> getStringTable;

        public Func<int, bool> haveNewLearnedItem;

        public Func<string, AlchemyType, bool> isCellNewLearned;

        private WgAlchemyTab currentTab;

        private WgAlchemyListCell currentCell;

        public WgAlchemyListCell CurrentCell { get { return currentCell; } }

        /// <summary>
        /// Valid only after Start has run TabClick; before that currentTab is null and reading this
        /// throws.
        /// </summary>
        public int CurrentTabIndex { get { return currentTab.tabIndex; } }

        protected override void Start()
        {
            base.Start();
            // Only active children are found. tabsList[2] and tabsList[3] below are list
            // positions, not tabIndex values, so the hierarchy order has to line up with tabIndex
            // 0 to 3.
            tabsList = GetComponentsInChildren<WgAlchemyTab>().ToList();

            foreach (var tab in tabsList)
            {
                var str = string.Empty;
                switch (tab.tabIndex)
                {
                    case 0:
                        str = getStringTable?.Invoke("UIAlchemyTabDrug");
                        break;
                    case 1:
                        str = getStringTable?.Invoke("UIAlchemyTabPoison");
                        break;
                    case 2:
                        str = getStringTable?.Invoke("UIAlchemyTabCook");
                        break;
                    case 3:
                        str = getStringTable?.Invoke("UIAlchemyTabForge");
                        break;
                }
                tab.SetTabText(str);

                // haveNewLearnedItem is invoked without a null check, so it must be assigned
                // before Start.
                var hasNewLearned = haveNewLearnedItem.Invoke(tab.tabIndex);
                tab.SetNewHintVisible(hasNewLearned);

                tab.onClick += TabClick;
                tab.currentTab += GetCurrentTab;

                // Cook mode hides every tab except tabIndex 2 and opens the tab at position 2.
                // Otherwise position 0 opens.
                if (IsUICook)
                {
                    if (tab.tabIndex != 2)
                    {
                        tab.SetActive(false);
                    }
                }
            }

            if (IsUICook)
            {
                TabClick(tabsList[2]);
            }
            else
            {
                TabClick(tabsList[0]);
            }

            // The forge tab is hidden after the opening tab is chosen. In cook mode the loop has
            // already hidden it.
            if (!IsForgeActive)
            {
                tabsList[3].SetActive(false);
            }
        }

        private bool GetCurrentTab(WgAlchemyTab tab)
        {
            return tab == currentTab;
        }

        public void SetTabDisabled(int tabIndex)
        {
            // An index with no tab is ignored, and only the first tab with that index is hidden.
            var tab = tabsList.Where(x => x.tabIndex == tabIndex).FirstOrDefault();
            if (tab != null)
            {
                tab.SetActive(false);
            }
        }

        public void CreateItems(string id, string name, AlchemyType type, bool enough)
        {
            // A plain item cell sits directly under cellParent. Its hint text comes from the
            // string table, and isCellNewLearned, called without a null check, decides its new
            // marker.
            var cell = Instantiate(cellPrefab, cellParent);

            var hint = getStringTable?.Invoke("UIAlchemyNotEnough");
            cell.SetCell(id, name, type, enough, hint);
            cell.SetCellActive(true);

            var isNewLearned = isCellNewLearned.Invoke(id, type);
            cell.ShowNewHint(isNewLearned);

            cell.onClick += CellClick;
            // += captures the current value of needScroll, so reassigning needScroll later does
            // not reach cells already created.
            cell.onSelect += needScroll;

            cellsList.Add(cell);
        }

        public void CreateSubTabs(string name, BluePrintType type)
        {
            var tab = Instantiate(subTabPrefab, subTabParent);
            // Enum values map to list slots by subtracting one. For example, a type with int value
            // 1 gets subTabSprites[0] and TabID 0; a value of 0 would give index -1 and the list
            // indexer throws.
            int index = (int)type - 1;
            Sprite sprite = subTabSprites[index];
            tab.SetData(sprite, index, name);
            tab.SetTabActive(true);

            tab.onSubTabClick += subTabClick;
            tab.onSubTabSelect += needScroll;

            subTabsList.Add(tab);
        }

        public void CreateItems(string id, string name, BluePrintType type, bool enough)
        {
            // Uses the same type - 1 mapping as CreateSubTabs. If no sub-tab for this type exists
            // yet, the item is skipped, so sub-tabs must be created first.
            var tab = subTabsList.Find(x => x.TabID.Equals((int)type - 1));
            if (tab != null)
            {
                var cell = Instantiate(cellPrefab, tab.cellParent);

                var hint = getStringTable?.Invoke("UIAlchemyNotEnough");
                cell.SetCell(id, name, type, enough, hint);
                cell.SetCellActive(true);

                // Blueprint items are always looked up as AlchemyType.Forge. A new item also
                // lights its sub-tab's hint, which is only ever switched on here.
                var isNewLearned = isCellNewLearned.Invoke(id, AlchemyType.Forge);
                cell.ShowNewHint(isNewLearned);
                if(isNewLearned)
                {
                    var subTab = subTabsList.Find(x => x.TabID == (int)type - 1);
                    subTab.ShowNewHint(isNewLearned);
                }

                cell.onClick += CellClick;
                cell.onSelect += needScroll;

                cellsList.Add(cell);
            }
        }

        private void TabClick(WgAlchemyTab tab)
        {
            // Clicking the current tab again returns without rebuilding. The first call from Start
            // skips cleanup because currentTab is still null.
            if (currentTab != null)
            {
                if (currentTab.tabIndex == tab.tabIndex)
                {
                    return;
                }
                else
                {
                    currentTab.SetSelectImageActive(false);
                    currentTab.SetTextVisible(true);
                    currentTab.SetImageScale(1);

                    // Without includeInactive, only active cells under cellParent are collected
                    // for destruction.
                    var cellParents = cellParent.GetComponentsInChildren<WgAlchemyListCell>();

                    foreach (var cell in cellParents)
                    {
                        // Destroy takes effect at the end of the frame, so the old objects still
                        // exist during the tabClick callback below, while both lists are emptied
                        // immediately.
                        Destroy(cell.gameObject);
                    }

                    cellsList.Clear();

                    var tabParents = subTabParent.GetComponentsInChildren<WgAlchemySubTab>();

                    foreach (var cell in tabParents)
                    {
                        Destroy(cell.gameObject);
                    }

                    subTabsList.Clear();
                }
            }

            tab.SetSelectImageActive(true);
            tab.SetTextVisible(false);
            // tabClick fires before currentTab is updated, so inside the callback CurrentTabIndex
            // still reports the previous tab, and on the first call it throws.
            this.tabClick?.Invoke(tab.tabIndex);

            currentTab = tab;
        }

        private void CellClick(WgAlchemyListCell cell)
        {
            if (currentCell != null)
            {
                // Cells are compared by ItemID, so a different cell with the same id counts as
                // already selected and is ignored.
                if (currentCell.ItemID == cell.ItemID)
                {
                    return;
                }
                else
                {
                    currentCell.SetState(false);
                }
            }

            cell.SetState(true);
            this.cellClick?.Invoke(cell);

            currentCell = cell;
        }
    }
}
