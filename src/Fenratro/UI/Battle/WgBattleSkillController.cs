/*
 * Drives scrolling skill lists for a battle unit. The base controller loads one frame sprite per
 * CellType and rebuilds treeList through the subclass's UpdateTree when UpdateModelView runs. It
 * reports the list count through UpdateView and fills cells on demand by index. Subclasses decide
 * which of the unit's skills are listed and what a click does. The operative list sets the unit's
 * neigong and charges AP, the counter list records the chosen counter skill in the unit and in
 * Game.PlayData.SkillCounter, and the active lists only report the click.
 */
using System.Collections.Generic;
using Fenratro.Battle;
using Fenratro.Utility;

using Fenratro.Data;

using System;
using Fenratro.Data.Graph;
using UnityEngine;
using Fenratro.UI.Skill;
using static Fenratro.UI.Skill.WgLearnedSkillController;

namespace Fenratro.UI.Battle
{
    public abstract class WgBattleSkillController : NotifyPropertyChangedController<BattleUnit>
    {
        public Action<int> UpdateView;

        public Action<RectTransform, SkillNodeItem, eSkillNodeType, int> OnSelectEvent;

        public Action OnDeselectEvent;

        public Action<SkillNodeItem> OnClicked;

        public Action RefreshNavigation;

        public string TitleName { get; protected set; }

        /// <summary>
        /// Items currently listed, rebuilt by UpdateTree. Cell indexes refer to positions in this
        /// list.
        /// </summary>
        protected List<Item> treeList = new List<Item>();

        protected Dictionary<CellType, Sprite> sprites = new Dictionary<CellType, Sprite>();

        public WgBattleSkillController(BattleUnit model)
                : base(model)
        {
            foreach (CellType cellType in Enum.GetValues(typeof(CellType)))
            {
                // The sprite path is built from each CellType member's name, giving one entry per
                // member.
                var sprite = Game.Resource.Load<Sprite>($"UI/Sprite/SkillTree/Btn_Skill_{cellType.ToString()}.png");
                sprites.Add(cellType, sprite);
            }
        }

        ~WgBattleSkillController()
        {
            RemoveEvent();
        }

        protected void RemoveEvent()
        {
        }

        protected abstract void UpdateTree(BattleUnit model);

        /// <summary>
        /// Without a unit nothing is rebuilt or reported. Otherwise the view learns the new item
        /// count.
        /// </summary>
        public virtual void UpdateModelView()
        {
            if (Model == null)
            {
                return;
            }
            UpdateTree(Model);
            int count = treeList.Count;
            UpdateView?.Invoke(count);
        }

        /// <summary>
        /// 內容的更新,index對應list內的資料index.
        /// </summary>
        public virtual void UpdateCell(UIScrollCellBase cell, int index)
        {
            // Indexes past the list leave the cell unchanged.
            if (treeList.Count <= index)
            {
                return;
            }

            Item item = treeList[index];
            Sprite frame = null;
            Sprite icon = null;
            string title = string.Empty;

            bool setSide = false;
            bool setResident = false;
            bool setSpecial = false;
            Color yinyang = Color.clear;

            if (item is SkillNodeItem node)
            {
                title = node.Name;
                icon = node.Icon;
                yinyang = node.YinYangColor;

                // A node without a parent is logged and still drawn with the martial frame.
                if (node.Parent == null)
                {
                    Logger.LogError($"{node.Id} parent ?? ");
                    frame = sprites[CellType.Martial];
                }
                else if ((int)node.Parent.Type >= 301 && (int)node.Parent.Type < 307)
                {
                    frame = sprites[CellType.Martial];
                }
                else if (node.Parent.Type == InventoryType.Neigong_Book)
                {
                    frame = sprites[CellType.NeiGong];
                }
                else if (node.Parent.Type == InventoryType.Qinggong_Book)
                {
                    frame = sprites[CellType.QingGong];
                }
            }

            cell.SetCellView(false, title, frame, icon, setSide, setResident, setSpecial, yinyang);
            RefreshNavigation?.Invoke();
        }

        public virtual void ClickCell(int index)
        {
        }

        public virtual void OnBeginDragItem(int index)
        {
        }

        public virtual void OnDragItem(int index)
        {
        }

        public virtual void OnEndDragItem(int index)
        {
        }

        public virtual void OnSelectCell(UIScrollCellBase cell, int index)
        {
            // Non-skill items arrive as null, and index must be within treeList.
            OnSelectEvent?.Invoke(cell.GetComponent<RectTransform>(), treeList[index] as SkillNodeItem, eSkillNodeType.Clicked, 0);
        }

        public virtual void OnDeselect()
        {
            OnDeselectEvent?.Invoke();
        }

        /// <summary>
        /// Replaces the unit and rebuilds the list at once.
        /// </summary>
        public virtual void ChangeModel(BattleUnit model)
        {
            RemoveEvent();
            Model = model;
            UpdateModelView();
        }
    }

    public class WgUnitSkillController : WgActiveSkillController
    {
        public WgUnitSkillController(BattleUnit battleUnit) : base(battleUnit)
        {
        }

        /// <summary>
        /// Lists every skill except operative ones.
        /// </summary>
        protected override bool ListCondition(SkillNodeItem item)
        {
            return item.Type != SkillNodeType.Operative;
        }
    }

    public class WgOperativeSkillController : WgBattleSkillController
    {
        public WgOperativeSkillController(BattleUnit battleUnit) : base(battleUnit)
        {
            TitleName = Game.Data.GetString("CharacterProperty309");
        }

        protected override void UpdateTree(BattleUnit model)
        {
            treeList.Clear();
            foreach (var item in model.Skills)
            {
                if (item.Type == SkillNodeType.Operative)
                {
                    treeList.Add(item);
                }
            }
        }

        /// <summary>
        /// Does nothing when the unit cannot change neigong. Otherwise it sets the neigong, reports
        /// the click, and then deducts ChangeNeigongAP.
        /// </summary>
        public override void ClickCell(int index)
        {
            if (Model.CanChangeNeigong == false)
            {
                return;
            }

            var node = treeList[index] as SkillNodeItem;
            Model.CurrentNeiGong = node;
            OnClicked?.Invoke(node);
            Model.AP -= Model.ChangeNeigongAP;
        }
    }

    public class WgActiveSkillController : WgBattleSkillController
    {
        public WgActiveSkillController(BattleUnit battleUnit) : base(battleUnit)
        {
            TitleName = Game.Data.GetString("UIMainTabSkill");
        }

        protected override void UpdateTree(BattleUnit model)
        {
            treeList.Clear();
            foreach (var item in model.Skills)
            {
                if (ListCondition(item))
                {
                    treeList.Add(item);
                }
            }
        }

        public override void ClickCell(int index)
        {
            var node = treeList[index] as SkillNodeItem;
            OnClicked?.Invoke(node);
        }

        /// <summary>
        /// The default filter admits every skill. Subclasses narrow it.
        /// </summary>
        protected virtual bool ListCondition(SkillNodeItem item)
        {
            return true;
        }
    }

    public class WgCounterSkillController : WgActiveSkillController
    {
        public WgCounterSkillController(BattleUnit battleUnit) : base(battleUnit)
        {
            TitleName = Game.Data.GetString("CharacterProperty199");
        }

        /// <summary>
        /// Lists only skills flagged as counters.
        /// </summary>
        protected override bool ListCondition(SkillNodeItem item)
        {
            return item.IsCounter;
        }

        /// <summary>
        /// Stores the choice under the unit's Id, overwriting any earlier choice, so the selection
        /// is kept in play data as well as on the unit.
        /// </summary>
        public override void ClickCell(int index)
        {
            var node = treeList[index] as SkillNodeItem;
            Model.CounterAttackSkill = node;
            var dic = Game.PlayData.SkillCounter;
            if (dic.ContainsKey(Model.Id))
            {
                dic[Model.Id] = node.Id;
            }
            else
            {
                dic.Add(Model.Id, node.Id);
            }
            OnClicked?.Invoke(node);
        }
    }
}
