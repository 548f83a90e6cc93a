/*
 * Builds the ordered list of a character's learned skill trees and fills scroll cells from it;
 * subclasses can override the empty virtual hooks for clicks, selection and dragging. ChangeModel
 * swaps the character and moves the learned-skill event handlers to it. UpdateModelView then
 * rebuilds treeList and reports the learned count through UpdateView. UpdateCell reads treeList by
 * index and hands the cell a positional argument array, then raises RefreshNavigation.
 */
using Fenratro.Data;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;

// <color=#8844ff>技能樹-學習練功左側列表</color>
namespace Fenratro.UI.Skill
{
    public abstract class WgLearnedSkillController : NotifyPropertyChangedController<Character>
    {
        public enum CellType
        {
            Ability,
            Martial,
            NeiGong,
            QingGong
        }

        public Action<int> UpdateView;

        public Action RefreshNavigation;

        protected List<Item> treeList = new List<Item>();

        protected Dictionary<CellType, Sprite> sprites = new Dictionary<CellType, Sprite>();

        /// <summary>
        /// Loads one frame sprite per CellType from a path built from the enum name, such as
        /// Btn_Skill_Martial.png.
        /// </summary>
        public WgLearnedSkillController(Character model) : base(model)
        {
            foreach (CellType type in Enum.GetValues(typeof(CellType)))
            {
                var sprite = Game.Resource.Load<Sprite>(string.Format("UI/Sprite/SkillTree/Btn_Skill_{0}.png", type.ToString()));
                sprites.Add(type, sprite);
            }
        }

        /// <summary>
        /// The finalizer detaches the handlers from whatever model is current.
        /// </summary>
        ~WgLearnedSkillController()
        {
            RemoveEvent();
        }

        protected void RemoveEvent()
        {
            if (Model != null)
            {
                Model.SkillTree.LearnedSkill.ItemAdded -= ItemAdd;
                Model.SkillTree.LearnedSkill.ItemRemove -= ItemRemove;
            }
        }

        /// <summary>
        /// With no model, nothing is rebuilt and UpdateView is not raised. The reported count is
        /// the learned skill count, which can exceed treeList when an id has no SkillTreeItem data.
        /// </summary>
        public virtual void UpdateModelView()
        {
            if (Model == null)
            {
                return;
            }
            UpdateTree(Model);
            int count = 0;
            if (Model.SkillTree.LearnedSkill.HasData())
            {
                count = Model.SkillTree.LearnedSkill.Count;
            }
            UpdateView?.Invoke(count);
        }

        /// <summary>
        /// The order is the current neigong, then the equipped book if it is a different item, then
        /// the remaining neigong books, the martial entries and the qinggong books. Learned A
        /// (current neigong), B (equipped), C (neigong book), D (qinggong book) and E (other) give
        /// A, B, C, E, D. Ids with no SkillTreeItem data are dropped.
        /// </summary>
        protected virtual void UpdateTree(Character model)
        {
            Item nei = null;
            Item wuXue = null;
            List<Item> martial = new List<Item>();
            List<Item> neigong = new List<Item>();
            List<Item> qinggong = new List<Item>();
            treeList.Clear();
            //排序應為 內功 武學 輕功
            foreach (var pair in model?.SkillTree?.LearnedSkill)
            {
                var skillTreeData = Game.Data.Get<SkillTreeItem>(pair.Key);
                if (skillTreeData == null)
                {
                    continue;
                }
                if (model.CurrentNeiGongID == skillTreeData.Id)
                {
                    nei = skillTreeData;
                }
                else if (model.Equip[EquipType.Book]?.ItemId == skillTreeData.Id)
                {
                    wuXue = skillTreeData;
                }
                else
                {
                    // Any type other than the neigong and qinggong books falls into the martial
                    // group.
                    switch (skillTreeData.Type)
                    {
                        case InventoryType.Neigong_Book:
                            neigong.Add(skillTreeData);
                            break;

                        case InventoryType.Qinggong_Book:
                            qinggong.Add(skillTreeData);
                            break;

                        default:
                            martial.Add(skillTreeData);
                            break;
                    }
                }
            }
            if (nei != null)
            {
                treeList.Add(nei);
            }
            if (wuXue != null && (nei != wuXue || nei == null))
            {
                treeList.Add(wuXue);
            }
            treeList.AddRange(neigong);
            treeList.AddRange(martial);
            treeList.AddRange(qinggong);
        }

        public virtual void UpdateCell(UIScrollCellBase cell, int index)
        {
            // An index past the end of the list leaves the cell untouched.
            if (treeList.Count <= index)
            {
                return;
            }
            Item item = treeList[index];
            Sprite sprite = null;
            Sprite icon = null;
            string text = string.Empty;
            bool isWorking = false;
            bool isCurrentNeigong = false;
            bool isInfinity = false;
            Color color = Color.clear;
            if (item is SkillTreeItem learnedItem)
            {
                if (learnedItem.SkillTree != null)
                {
                    text = learnedItem.Name;
                    // If any lookup throws, the error is logged and the icon is cleared, while
                    // values assigned before the failure are kept.
                    try
                    {
                        icon = learnedItem.FirstSkill?.Icon;
                        isWorking = learnedItem.Id == Model.SkillTree.CurrentSkillTreeId;
                        isCurrentNeigong = learnedItem.Id == Model.CurrentNeiGongID;
                        isInfinity = Model.SkillTree[learnedItem.Id].IsExpert;
                        color = learnedItem.YinYangColor;
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("LearnSKill 找不到圖" + e);
                        icon = null;
                    }
                }
                // The frame sprite depends only on the book type and is chosen even when SkillTree
                // is null.
                if (learnedItem.Type == InventoryType.Neigong_Book)
                {
                    sprite = sprites[CellType.NeiGong];
                }
                else if (learnedItem.Type == InventoryType.Qinggong_Book)
                {
                    sprite = sprites[CellType.QingGong];
                }
                else
                {
                    sprite = sprites[CellType.Martial];
                }
            }
            // Learn nodes also receive their two state labels from the string table.
            if (cell is WgLearnNode node)
            {
                node.SetLearningText(Game.Data.Get<StringTableItem>("UISkillTreeNodeState1").StringValue);
                node.SetWorkingText(Game.Data.Get<StringTableItem>("UISkillTreeNodeState2").StringValue);
            }

            // Values are passed by position, so reordering this array changes what each cell
            // receives.
            object[] args = new object[] { false, text, sprite, icon, isWorking, isCurrentNeigong, isInfinity, color };

            cell.SetCellView(args);
            RefreshNavigation?.Invoke();
        }
        /// <summary>
        /// Any add or remove in the learned skills rebuilds the whole list.
        /// </summary>
        protected virtual void ItemAdd(string id, LearnSkill data)
        {
            UpdateModelView();
        }
        protected virtual void ItemRemove(string id)
        {
            UpdateModelView();
        }

        public virtual void ClickCell(int index)
        {
        }

        public virtual void SelectCell(UIScrollCellBase cell, int idx)
        {
        }

        public virtual void DeselectCell()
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
        /// <summary>
        /// Handlers come off the old model before the new one is assigned, so events from the
        /// previous character stop reaching this controller.
        /// </summary>
        public virtual void ChangeModel(Character model)
        {
            RemoveEvent();
            Model = model;
            if (Model != null)
            {
                Model.SkillTree.LearnedSkill.ItemAdded += ItemAdd;
                Model.SkillTree.LearnedSkill.ItemRemove += ItemRemove;
            }
            UpdateModelView();
        }
    }
}
