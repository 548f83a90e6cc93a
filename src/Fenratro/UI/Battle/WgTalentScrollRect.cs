/*
 * Shows a unit's clicked talent nodes as icons in a looping vertical scroll list. The nested
 * TalentScrollController builds a list of TalentItem entries from the unit's data and raises
 * UpdateView with the count. The widget answers by setting the scroll's total count and refreshing
 * it, and the scroll then calls the controller's UpdateCell for each cell it draws. Controller
 * must be assigned before UpdateData runs, or no view hears the count.
 */
using System;
using System.Collections.Generic;
using Fenratro.Battle;
using Fenratro.Data;
using Logger = Fenratro.Logger;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    public class WgTalentScrollRect : UIWidget
    {
        [SerializeField]
        UILoopVerticalScrollRect scroll;

        TalentScrollController controller;
        /// <summary>
        /// Assigning a new controller first detaches the old one from both the view event and the
        /// scroll's cell callback, so the two controllers do not feed the same scroll.
        /// </summary>
        public TalentScrollController Controller
        {
            get => controller;
            set
            {
                if(controller!=null)
                {
                    controller.UpdateView -= UpdateView;
                    scroll.OnUpdateCell -= controller.UpdateCell;
                }
                if(value!=null)
                {
                    controller = value;
                    controller.UpdateView += UpdateView;
                    scroll.OnUpdateCell += controller.UpdateCell;
                }
            }
        }

        void UpdateView(int count)
        {
            scroll.totalCount = count;
            scroll.RefreshCells();
        }


        public class TalentScrollController
        {
            public event Action<int> UpdateView;
            public void UpdateData(BattleUnit unit)
            {
                
                list.Clear();
               
                // Node ids with no matching TalentItem are skipped, so the count sent to the view
                // can be lower than the number of clicked nodes.
                foreach (string columnId in unit.Character.TalentData.ClickedNodes)
                {
                    var item = Game.Data.Get<TalentItem>(columnId);
                    if (item != null)
                        list.Add(item);
                }

                UpdateView?.Invoke(list.Count);
            }
            List<TalentItem> list = new List<TalentItem>();
            public virtual void UpdateCell(UIScrollCellBase cell, int index)
            {
                // An index past the list leaves the cell's current sprite in place.
                if (list.Count <= index) return;
                var item = list[index];
                Sprite v = null;
                try
                {
                    v = item?.Icon;
                }
                catch (Exception e)
                {
                    Logger.LogError($"LearnSKill 找不到圖" + e);
                    v = null;
                }
                
                cell.GetComponent<Image>().overrideSprite = v;
            }
        }
    }
}
