/*
 * Runs a skill-tree screen for one character and reports every change to the view through the
 * public Action delegates. ChangeTree selects a book, subscribes to that book's LearnSkill, and
 * calls Initialize. Initialize gives each node a state and sends every node and edge to the view.
 * Clicking a node checks its learning conditions and prerequisite edges, then shows up to two
 * confirmation dialogs. On acceptance it deducts points and items, records the node, and
 * recomputes the states of the remaining nodes. The field skillPoint mirrors the book's CurrentExp
 * and is the budget the conditions test against. ChangeTree must run before node clicks, tips or
 * transfers, because those read bookId and skillTree.
 */
using Fenratro.Audio;
using Fenratro.Data;
using Fenratro.Data.Graph;
using Fenratro.Flow;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

namespace Fenratro.UI
{
    public class WgSkillTreeController : WgTreeController<SkillNode>
    {
        #region Action

        /// <summary>
        /// Receives { node, icon sprite, [NeedExp text, bookId], state, node type, blunt }, built
        /// in Initialize; every delegate here is invoked with ?. so one the view has not assigned
        /// is simply skipped.
        /// </summary>
        public Action<object[]> CreateNode;

        /// <summary>
        /// Receives { edge id, source position, target position, finish, cross } for each edge of
        /// the graph.
        /// </summary>
        public Action<object[]> CreateEdge;

        /// <summary>
        /// Receives the anchor, the node item after GetNodeAfterLua, the recomputed state and the
        /// current skillPoint.
        /// </summary>
        public Action<RectTransform, SkillNodeItem, eSkillNodeType, int> ShowSkillTip;

        public Action<RectTransform, string, SkillNodeItem> UpdateTip;

        public Action UpdateTree;

        public Action ClearNode;

        public Action<string> UpdateTitle;

        public Action<int> OnSkillPointChanged;

        public Action<bool> ShowUseNeigongButton;

        public Action<bool, bool> SetUseNiegongButtonState;

        public Action<bool> ShowBookExpertText;

        public Action ShowLearnedEffect;

        public Action<string, List<SkillNodeItem>> PlayAffectedEffect;
        #endregion Action

        /// <summary>
        /// Id of the displayed SkillTreeItem, used as the key into Model.SkillTree.
        /// </summary>
        private string bookId;

        /// <summary>
        /// Running total of costs summed by ConfirmClick; reset to 0 once deducted.
        /// </summary>
        private int usedNodeExp;

        /// <summary>
        /// Local copy of the book's CurrentExp, taken in Initialize, lowered on each learn and
        /// zeroed on transfer together with the model value, so cost checks see the same figure the
        /// view shows.
        /// </summary>
        private int skillPoint;

        /// <summary>
        /// Pending nodes that ConfirmClick spends; CheckNodeCondition treats a node in this list as
        /// already taken. Cleared on each tree change and after confirming.
        /// </summary>
        private readonly List<SkillNode> tempClickNodes;

        /// <summary>
        /// LearnSkill of the current book whose PropertyChanged this controller listens to; kept so
        /// the handler can be detached when the book changes.
        /// </summary>
        private LearnSkill skillTree;

        public WgSkillTreeController(Character model) : base(model)
        {
            tempClickNodes = new List<SkillNode>();
        }

        /// <summary>
        /// Detaches the handler when the object is finalized, if a book was ever selected.
        /// </summary>
        ~WgSkillTreeController()
        {
            if (skillTree != null) skillTree.PropertyChanged -= LearnSkillPropertyChange;
        }

        public void Remove()
        {
            Model.SkillTree[bookId].PropertyChanged -= LearnSkillPropertyChange;
        }

        /// <summary>
        /// Title and clear run before the null check, so the view is reset in both cases. With a
        /// null item it falls back to the first key of LearnedSkill and recurses once with that
        /// book; if nothing is learned or the lookup fails, the view stays empty.
        /// </summary>
        public void ChangeTree(SkillTreeItem item)
        {
            UpdateTitle?.Invoke(item?.Name);
            ClearNode?.Invoke();
            if (item == null)
            {
                if (Model.SkillTree.LearnedSkill.HasData())
                {
                    string id = Model.SkillTree.LearnedSkill.First().Key;
                    SkillTreeItem skillTree = Game.Data.Get<SkillTreeItem>(id);
                    if (skillTree != null)
                    {
                        ChangeTree(skillTree);
                    }
                }
                return;
            }
            // Detaching the previous book first stops its CurrentExp changes from recomputing
            // states against this new graph.
            if (skillTree != null)
            {
                skillTree.PropertyChanged -= LearnSkillPropertyChange;
            }
            bookId = item.Id;
            Graph = item.SkillTree;
            skillTree = Model.SkillTree[item.Id];
            skillTree.PropertyChanged += LearnSkillPropertyChange;
            // Refreshes the exp display, hides confirm and drops pending clicks before Initialize
            // rebuilds the nodes.
            UpdateCurrentExp?.Invoke(skillTree.CurrentExp);
            ShowConfirmButton?.Invoke(false);
            tempClickNodes.Clear();
            Initialize();
        }

        /// <summary>
        /// Reacts only to CurrentExp: recomputes CanClick or None for every node not yet Clicked,
        /// since prerequisites are unchanged but affordability may differ; Clicked nodes keep their
        /// state.
        /// </summary>
        private void LearnSkillPropertyChange(object sender, PropertyChangedEventArgs e)
        {
            LearnSkill learnSkill = sender as LearnSkill;
            if (e.PropertyName == "CurrentExp")
            {
                UpdateCurrentExp?.Invoke(learnSkill.CurrentExp);
                foreach (SkillNode item in Graph.Vertices)
                {
                    if (item.CurrentState != eSkillNodeType.Clicked)
                    {
                        item.CurrentState = CheckNodeCondition(item) ? eSkillNodeType.CanClick : eSkillNodeType.None;
                        NodeClicked?.Invoke(item.Id, item.CurrentState);
                    }
                }
            }
        }

        public void SetData(Character data, SkillTreeItem item)
        {
            Model = data;
            ChangeTree(item);
        }

        /// <summary>
        /// Returns early, leaving the view empty, when no graph is set or the character has no
        /// learned books at all.
        /// </summary>
        public override void Initialize()
        {
            if (Graph == null)
            {
                return;
            }
            if (Model.SkillTree.LearnedSkill.Count == 0)
            {
                return;
            }
            LearnSkill nowSkill = Model.SkillTree[bookId];
            // This first pass sets Clicked or None for every node from ClickedNodes, because
            // CheckNodeCondition in the second pass reads the states of predecessor nodes.
            Graph.Vertices.ForEach(node =>
            {
                node.CurrentState = nowSkill.ClickedNodes.Contains(node.Id) ? eSkillNodeType.Clicked : eSkillNodeType.None;
            });
            // Set before the second pass, since CheckNodeCondition compares each cost with
            // skillPoint.
            skillPoint = Model.SkillTree[bookId].CurrentExp;
            foreach (SkillNode node in Graph.Vertices)
            {
                // A node without its own icon falls back to the shared default node sprite.
                Sprite icon = node.Item.Icon ?? Game.Resource.Load<Sprite>("UI/Sprite/SkillTree/Node/SkillNode01.png");
                int needExp = node.Item.NeedExp;
                if (!nowSkill.ClickedNodes.Contains(node.Id))
                {
                    node.CurrentState = CheckNodeType(node);
                }
                // True only for nodes with no incoming edges; if GetInEdges returns null, the
                // lifted comparison null <= 0 yields false.
                bool blunt = GetInEdges(node)?.Count <= 0;
                object[] info = new object[] { node, icon, new string[] { node.Item.NeedExp.ToString(), bookId }, node.CurrentState, node.Item.Type, blunt };
                CreateNode?.Invoke(info);
            }
            foreach (TreeEdge<SkillNode> item in Graph.Edges)
            {
                // Finished when both ends are Clicked.
                bool finish = item.Target.CurrentState == eSkillNodeType.Clicked && item.Source.CurrentState == eSkillNodeType.Clicked;
                // True when another edge ends at the same target, so edges A→C and B→C are both
                // marked cross, while a lone A→D is not.
                bool cross
                    = Graph.Edges.Where(edge => edge.Id != item.Id && edge.Target.Id == item.Target.Id).Count() > 0;
                object[] edgeInfo = new object[] { item.Id, item.Source.Postion, item.Target.Postion, finish, cross };
                CreateEdge?.Invoke(edgeInfo);
            }
        }

        /// <summary>
        /// The state shown is rebuilt from ClickedNodes and CheckNodeType rather than taken from
        /// the eType argument.
        /// </summary>
        public void OnSelectNode(RectTransform transform, SkillNode node, eSkillNodeType eType)
        {
            SkillNodeItem itemAfter = node.Item.GetNodeAfterLua(Model);
            eType = skillTree.ClickedNodes.Exists(id => id == node.Id) ? eSkillNodeType.Clicked : CheckNodeType(node);
            ShowSkillTip?.Invoke(transform, itemAfter, eType, skillPoint);
        }

        /// <summary>
        /// The first check is CheckNodeCondition. If the node has an Ask condition, its Value1 and
        /// Value2 are string keys for the title and message of an awaited dialog, and declining
        /// stops there. A second dialog then shows the cost, and all changes happen in its
        /// callback.
        /// </summary>
        public async override void NodeClick(SkillNode node)
        {
            bool confirm = CheckNodeCondition(node);
            if (confirm)
            {
                Condition condition = null;
                if (node.Item.LearningCondition.HasData())
                {
                    condition = node.Item.LearningCondition.Find(x =>
                    x.Type == ConditionType.Ask
                    );
                }
                if (condition != null)
                {
                    string title = Game.Data.GetString(condition.Value1);
                    string message = Game.Data.GetString(condition.Value2);
                    confirm &= await Game.UI.ShowDialogAsync(title, message);

                    await 0;
                }
            }
            if (confirm)
            {
                string message = Game.Data.GetString("UISkillNodeClickDialog");
                // The format gets {0} the node name and {1} NeedExpRepeat for this character.
                message = string.Format(message, node.Item.Name, node.Item.NeedExpRepeat(Model));
                Action<bool> callback = isConfirm =>
                {
                    // The cost is NeedExpRepeat for level-adjustable nodes and NeedExp otherwise,
                    // the same figures CheckNodeCondition tested against skillPoint.
                    if (isConfirm)
                    {
                        //技能点消耗减少
                        int cost = node.Item.CanAdjustLevel() ? node.Item.NeedExpRepeat(Model) : node.Item.NeedExp;
                        node.CurrentState = eSkillNodeType.Clicked;
                        // Both the local skillPoint and the model's CurrentExp drop by the same
                        // cost; the model change raises PropertyChanged, which recomputes the
                        // other nodes.
                        skillPoint -= cost;
                        //如果有條件要求道具則減少
                        List<Condition> conditions = node?.Item?.LearningCondition?.FindAll(c => c.Type == ConditionType.InventoryItem);
                        if (conditions != null && conditions.Count > 0)
                        {
                            foreach (var item in conditions)
                            {
                                // A failed parse or "0" leaves count at 0, which is treated as 1:
                                // a Value2 of "3" removes three items, an empty value removes one.
                                int.TryParse(item.Value2, out int count);
                                new InventoryAction()
                                {
                                    inventoryId = item.Value1,
                                    count = count == 0 ? 1 : count,
                                    state = SetFlagAction.Method.Sub,
                                }.GetValue();
                            }
                        }
                        UpdateCurrentExp?.Invoke(skillPoint);
                        //技能学习开启
                        Model.SkillTree[bookId].CurrentExp -= cost;
                        AdjacentUpdata(node);
                        NodeClicked?.Invoke(node.Id, node.CurrentState);
                        Model.SkillTree.LearnSkill(bookId, node.Item.Id);
                        //如果技能树节点是運功類，則提示顯示運功按鈕
                        if (node.Item.Type == SkillNodeType.Operative)
                        {
                            SetUseNiegongButtonState?.Invoke(true, true);
                        }
                        // IsExpert compares counts only: a book with 12 nodes and 12 clicked ids
                        // becomes expert.
                        int totalNodeCount = node.Item.Parent.GetNodes().Count();
                        int clickNodeCount = Model.SkillTree[bookId].ClickedNodes.Count();
                        Model.SkillTree[bookId].IsExpert = totalNodeCount == clickNodeCount;
                        ShowBookExpertText?.Invoke(Model.SkillTree[bookId].IsExpert);
                        ShowLearnedEffect?.Invoke();
                        OnSkillPointChanged?.Invoke(Model.SkillTree.CheckActiveNode(bookId));
                        // Run after learning because the new Clicked node can unlock successors,
                        // and consumed items can fail conditions on other nodes.
                        UpdateLearningCondition();
                        new SoundEffect("LearnSkill").PlayOnce();
                        if (node.Item.Type == SkillNodeType.Passive)
                        {
                            if (node.Item.affectedSkill != null && node.Item.affectedSkill.Count > 0)
                            {
                                PlayAffectedEffect?.Invoke(node.Item.Id, node.Item.affectedSkill);
                            }
                        }
                    }
                };
                UICommonDialog dialog = Game.UI.ShowDialog(string.Empty, message, callback);
                // The confirm button is muted because the LearnSkill sound plays once the learn
                // succeeds.
                dialog.buttonConfirm.ConfrimSoundEffect = new SoundEffect(GameConfig.MuteSoundID);
            }
        }

        /// <summary>
        /// Recomputes CanClick or None for every unclicked node and notifies the view with the item
        /// id.
        /// </summary>
        private void UpdateLearningCondition()
        {
            if (Graph == null) return;
            foreach (SkillNode item in Graph.Vertices)
            {
                if (item.CurrentState != eSkillNodeType.Clicked)
                {
                    item.CurrentState = CheckNodeType(item);
                    NodeClicked?.Invoke(item.Item.Id, item.CurrentState);
                }
            }
        }

        /// <summary>
        /// Spends the pending list. It adds each node's NeedExpRepeat to usedNodeExp, raises that
        /// skill's level and records it, then deducts the total once; two nodes costing 3 and 5
        /// deduct 8. An empty list only logs and returns.
        /// </summary>
        public void ConfirmClick()
        {
            if (tempClickNodes.Count <= 0)
            {
                Logger.Log("沒學任何技能");
                return;
            }
            foreach (SkillNode node in tempClickNodes)
            {
                usedNodeExp += node.Item.NeedExpRepeat(Model);

                //技能等級增加
                Model.SkillTree.LearnSkillLevel(node.Item, Model);
                
                Model.SkillTree.LearnSkill(bookId, node.Item.Id);
                Logger.Log("學會技能" + node.Item.Id + ". " + node.Item.Name);
            }
            //學習技能需消耗經驗點數
            Model.SkillTree[bookId].CurrentExp -= usedNodeExp;
            Logger.Log("扣除技能點數" + usedNodeExp + "點");
            tempClickNodes.Clear();
            usedNodeExp = 0;
            ShowConfirmButton?.Invoke(false);
            OnSkillPointChanged?.Invoke(Model.SkillTree.CheckActiveNode(bookId));
        }

        /// <summary>
        /// Each condition is evaluated against Model before IsOK is read, and a null condition list
        /// counts as passed. Any incoming edge whose source is not Clicked fails at once.
        /// Adjustable nodes then need a level below max and skillPoint ≥ NeedExpRepeat. Other nodes
        /// need to be neither learned nor pending and need skillPoint ≥ NeedExp; with skillPoint 4
        /// and NeedExp 5 the result is false.
        /// </summary>
        protected override bool CheckNodeCondition(SkillNode node)
        {
            bool result = true;
            if (node.Item.LearningCondition != null)
            {
                foreach (Condition condition in node.Item.LearningCondition)
                {
                    condition.CheckCondition(Model);
                }
                result = node.Item.LearningCondition.All(cond => cond.IsOK);
            }
            IEnumerable<TreeEdge<SkillNode>> inEdges = GetInEdges(node);
            foreach (TreeEdge<SkillNode> edge in inEdges)
            {
                if (edge.Source.CurrentState != eSkillNodeType.Clicked)
                {
                    return false;
                }
            }
            //可以調整技能等級
            if (node.Item.CanAdjustLevel())
            {
                bool levelRst = node.Item.GetSkillLevel(Model) < node.Item.GetSkillLevelMax(Model);
                bool skillPointRst = skillPoint >= node.Item.NeedExpRepeat(Model);
                return levelRst && skillPointRst && result;
            }
            else
            {
                bool skillListRst = !Model.SkillTree[bookId].ClickedNodes.Contains(node.Item.Id) && !tempClickNodes.Exists(x => x.Item.Id == node.Item.Id);
                bool skillPointRst = skillPoint >= node.Item.NeedExp;
                return skillListRst && skillPointRst && result;
            }
        }

        /// <summary>
        /// Maps the condition check onto the two unclicked states, CanClick or None.
        /// </summary>
        protected override eSkillNodeType CheckNodeType(SkillNode node)
        {
            if (!CheckNodeCondition(node))
            {
                return eSkillNodeType.None;
            }
            return eSkillNodeType.CanClick;
        }

        /// <summary>
        /// Makes this book the character's current neigong, but only when the book's FirstSkill
        /// node is learned and the book is not already current; afterwards the button state and
        /// tree are refreshed.
        /// </summary>
        public void UseNeigongClick()
        {
            SkillTreeItem skillItem = Game.Data.Get<SkillTreeItem>(bookId);
            if (skillItem == null)
            {
                return;
            }

            if (!skillTree.ClickedNodes.Exists(id => id == skillItem.FirstSkill.Id))
            {
                return;//沒練入門那裡開啟 沒事
            }

            if (Model.CurrentNeiGongID == bookId)
            {
                return;
            }
            Model.CurrentNeiGongID = bookId;
            SetUseNiegongButtonState?.Invoke(false, true);
            UpdateTree?.Invoke();
        }

        /// <summary>
        /// With no points it shows a notice with the cancel button hidden and a null callback.
        /// Otherwise, on confirm, all remaining skillPoint becomes character exp without a message,
        /// and both the local and the model values drop to 0.
        /// </summary>
        public void TransferExp()
        {
            string message = string.Empty;
            Action<bool> callback = null;
            bool hideCancel = false;
            if (skillPoint <= 0)
            {
                message = Game.Data.GetString("UISkillTransferNoExp");
                hideCancel = true;
            }
            else
            {
                message = Game.Data.GetString("UISkillTransferExp");
                message = string.Format(message, skillPoint);
                hideCancel = false;
                callback = confirm =>
                {
                    //確認轉移
                    if (confirm)
                    {
                        //剩餘經驗點轉移至主角
                        int toPlayerExp = skillPoint;
                        Model.AddExp(toPlayerExp, suppressMessage : true);
                        //歸零
                        skillPoint = 0;
                        UpdateCurrentExp?.Invoke(skillPoint);
                        // Writing the model value raises the CurrentExp handler, which recomputes
                        // node states as well.
                        Model.SkillTree[bookId].CurrentExp = skillPoint;
                        OnSkillPointChanged?.Invoke(Model.SkillTree.CheckActiveNode(bookId));
                        UpdateLearningCondition();//因為轉移會影響條件判斷,所以要更新
                    }
                };
            }
            Game.UI.ShowDialog(string.Empty, message, callback, hideCancel);
        }

        /// <summary>
        /// Recomputes the successors of pending nodes and of learned nodes. It does nothing when no
        /// points remain, since no successor could then be afforded.
        /// </summary>
        private void ShowCanClick()
        {
            if (skillPoint <= 0)
            {
                return;
            }
            foreach (SkillNode node in tempClickNodes)
            {
                foreach (TreeEdge<SkillNode> edge in GetOutEdges(node))
                {
                    if (edge.Target.CurrentState != eSkillNodeType.Clicked)
                    {
                        edge.Target.CurrentState = CheckNodeType(edge.Target);
                        NodeClicked?.Invoke(edge.Target.Item.Id, edge.Target.CurrentState);
                    }
                }
            }
            foreach (string nodeId in Model.SkillTree[bookId].ClickedNodes)
            {
                // ClickedNodes entries are matched against Item.Id here; ids with no matching
                // vertex are skipped.
                SkillNode clickNode = Graph.Vertices.Where(x => x.Item.Id == nodeId).FirstOrDefault();
                if (clickNode != null)
                {
                    foreach (TreeEdge<SkillNode> edge in GetOutEdges(clickNode))
                    {
                        if (edge.Target.CurrentState != eSkillNodeType.Clicked)
                        {
                            edge.Target.CurrentState = CheckNodeType(edge.Target);
                            NodeClicked?.Invoke(edge.Target.Item.Id, edge.Target.CurrentState);
                        }
                    }
                }
            }
        }
    }
}
