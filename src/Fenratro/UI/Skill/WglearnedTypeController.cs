/*
 * Builds the list of selectable learned skills for one character. For the NeiGong type it lists
 * the first skill of each learned neigong book; for Martial it lists the learned nodes that count
 * as counter skills. Clicking a cell makes that skill current, either as the character's neigong
 * or as their counter skill in Game.PlayData.SkillCounter, and reports its icon, label and colour
 * through OnCellCkick. Two character references are kept: the base Model, used for display, and
 * the character field, written by the apply methods. The constructor and ChangeCharacter keep them
 * in step.
 */
using System;
using Fenratro.Data;
using Fenratro.Data.Graph;
using Fenratro.Utility;

namespace Fenratro.UI.Skill
{
    public class WglearnedTypeController : WgLearnedSkillController
    {
        /// <summary>
        /// Chooses which nodes UpdateTree collects; any other type yields an empty list.
        /// </summary>
        private CellType type;
        /// <summary>
        /// The character the apply methods write to; it stays null after the parameterless
        /// constructor until ChangeCharacter is called.
        /// </summary>
        private Character character;

        public Action<UnityEngine.Sprite, string, UnityEngine.Color> OnCellCkick;
        public Action<UnityEngine.RectTransform, SkillNodeItem> OnCellSelect;
        public Action OnCellDeselect;

        public WglearnedTypeController () : base (null) 
        {
        }
        public WglearnedTypeController (Character model, CellType cellType) : base (model) 
        {
            character = model;
            type = cellType;
        }

        /// <summary>
        /// A null model leaves the current list untouched.
        /// </summary>
        protected override void UpdateTree (Character model)
        {
            if (model == null)
            {
                return;
            }

            // Cleared first so that repeated rebuilds do not duplicate entries.
            treeList.Clear ();
            foreach (var learnedSkill in model.SkillTree.LearnedSkill)
            {
                SkillTreeItem skillTree = Game.Data.Get<SkillTreeItem> (learnedSkill.Key);
                // A learned tree Id with no data entry is logged and skipped.
                if (skillTree == null)
                {
                    Logger.LogError ($"找不到ID={learnedSkill.Key}的技能樹");
                    continue;
                }
                switch (type)
                {
                    case CellType.NeiGong:
                        if (skillTree.Type == InventoryType.Neigong_Book)
                        {
                            SkillNodeItem firstSkill = skillTree.FirstSkill; //內功第一個技能
                            // Added only if the book's first skill itself is learned; the node is
                            // the version returned by GetNodeAfterLua for this model.
                            if (model.SkillTree.HasSkill (firstSkill.Id))
                            {
                                SkillNodeItem node = firstSkill.GetNodeAfterLua (model);
                                treeList.Add (node);
                            }
                        }
                        break;
                    case CellType.Martial:
                        foreach (var martialSkill in skillTree.GetNodes ())
                        {
                            if (model.SkillTree.HasSkill (martialSkill.Id))
                            {
                                SkillNodeItem node = martialSkill.GetNodeAfterLua (model);
                                // Only nodes flagged as counters after GetNodeAfterLua are listed.
                                if (node.IsCounter)
                                {
                                    treeList.Add (node);
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        public override void UpdateModelView ()
        {
            if (Model == null)
            {
                return;
            }

            UpdateTree (Model);
            // The count lets the view size its scroll; the cells are filled later through
            // UpdateCell.
            UpdateView?.Invoke (treeList.Count);
        }

        public override void ClickCell (int index)
        {
            if (treeList[index] is SkillNodeItem skillNode)
            {
                // The cell is skipped if the skill is no longer learned.
                if (!Model.SkillTree.HasSkill (skillNode.Id))
                {
                    return;
                }

                IDataProvider dp = Game.Data;
                if (type == CellType.NeiGong)
                {
                    // Neigong is applied by the parent tree Id, while a counter skill is stored by
                    // node Id. WgChangeBook reads both back in the same forms.
                    ApplyNeigong (skillNode.Parent.Id);
                    string property = dp.GetString ("CharacterProperty309");
                    var icon = skillNode.Icon;
                    var iconColor = skillNode.YinYangColor;
                    OnCellCkick?.Invoke (icon, property, iconColor);
                }
                else if (type == CellType.Martial)
                {
                    ApplyCounterSkill (skillNode.Id);
                    string property = dp.GetString ("CharacterProperty199");
                    var icon = skillNode.Icon;
                    var iconColor = skillNode.YinYangColor;
                    OnCellCkick?.Invoke (icon, property, iconColor);
                }
            }


        }

        public override void SelectCell (UIScrollCellBase cell, int idx)
        {
            if (treeList[idx] is SkillNodeItem skillNode)
            {
                // The cell's RectTransform is passed along so listeners can place a tip next to
                // it.
                OnCellSelect?.Invoke (cell.GetComponent<UnityEngine.RectTransform> (), skillNode);
            }
        }

        public override void DeselectCell()
        {
            OnCellDeselect?.Invoke ();
        }

        public void ApplyNeigong(string id)
        {
            character.CurrentNeiGongID = id;
        }

        public void ApplyCounterSkill(string Skillid)
        {
            // Each character holds one counter skill; storing a new Id replaces the previous one.
            if (!Game.PlayData.SkillCounter.ContainsKey(character.Id))
            {
                Game.PlayData.SkillCounter.Add(character.Id, string.Empty);
            }

            Game.PlayData.SkillCounter[character.Id] = Skillid;
        }

        public override void UpdateCell (UIScrollCellBase cell, int index)
        {
            Item item = treeList[index];
            if (item == null)
            {
                return;
            }

            UnityEngine.Sprite cellBg = null;
            UnityEngine.Sprite cellIcon = null;

            string name = string.Empty;
            bool activation = false;
            bool isApplied = false;
            bool isNeigong = false;
            bool isExprted = false;
            UnityEngine.Color yinAndYangColor = UnityEngine.Color.clear;

            if (item is SkillNodeItem skillNode)
            {
                // The background follows the parent tree's type; anything that is not a neigong or
                // qinggong book uses the Martial sprite.
                InventoryType inventoryType = skillNode.Parent.Type;
                if (inventoryType == InventoryType.Neigong_Book)
                {
                    cellBg = sprites[CellType.NeiGong];
                }
                else if (inventoryType == InventoryType.Qinggong_Book)
                {
                    cellBg = sprites[CellType.QingGong];
                }
                else
                {
                    cellBg = sprites[CellType.Martial];
                }
                cellIcon = skillNode.Icon;
                name = skillNode.Name;
                // isApplied marks the character's stored counter skill, and isNeigong marks the
                // tree that is the current neigong.
                isApplied = IsCounterSkillEquipping (skillNode.Id);
                isNeigong = (Model.CurrentNeiGongID == skillNode.Parent.Id);

                // The expert flag is only read for trees in LearnedSkill; otherwise an error is
                // logged and the flag stays false.
                if (Model.SkillTree.LearnedSkill.ContainsKey(skillNode.Parent.Id))
                {
                    isExprted = Model.SkillTree[skillNode.Parent.Id].IsExpert;
                }
                else
                {
                    Logger.LogError($"技能點{skillNode.Id }的技能樹ID = {skillNode.Parent.Id}沒學，所以不會顯示精通");
                }
                yinAndYangColor = skillNode.YinYangColor;
            }

            if (cell is WgLearnNode learnNode)
            {
                // Labels come from string table items and are null when an item is missing.
                learnNode.SetLearningText(Game.Data.Get<StringTableItem>("UISkillTreeNodeState3")?.StringValue);
                learnNode.SetWorkingText(Game.Data.Get<StringTableItem>("UISkillTreeNodeState2")?.StringValue);
            }

            // The order of this array is what SetCellView reads: activation (always false here),
            // name, background, icon, applied, neigong, expert, colour.
            object[] cellView = new object[]
            {
                activation,
                name,
                cellBg,
                cellIcon,
                isApplied,
                isNeigong,
                isExprted,
                yinAndYangColor
            };

            cell.SetCellView (cellView);

            // Navigation is refreshed after every cell is filled.
            RefreshNavigation?.Invoke();
        }

        private bool IsCounterSkillEquipping(string skillId)
        {
            // A character with no stored counter skill has none equipped.
            if (!Game.PlayData.SkillCounter.ContainsKey(Model.Id))
            {
                return false;
            }
            return Game.PlayData.SkillCounter[Model.Id] == skillId;
        }

        public void ChangeCharacter(Character character, CellType type)
        {
            // The new type and character are stored before RemoveEvent and ChangeModel, so any
            // rebuild that follows already uses them.
            this.character = character;
            this.type = type;
            RemoveEvent();
            ChangeModel (character);
        }
    }
}
