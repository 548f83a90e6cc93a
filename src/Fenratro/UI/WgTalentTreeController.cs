/*
 * Drives a talent tree screen over a Character's talent data. It loads a bidirectional graph of
 * TalentNode vertices, raises actions so the view can build node and edge widgets, and keeps each
 * node's state (None, CanClick, Clicked) in step with the points left and the learned ids.
 * Initialize builds the widgets, resets every vertex and then replays the ids in ClickedNodes, so
 * learned nodes and their neighbours get their states back. A click opens a confirm dialog. On
 * confirm the node becomes Clicked, its cost is charged, and AdjacentUpdata re-evaluates its
 * neighbours through CheckNodeType and CheckNodeCondition.
 */
using Fenratro.Audio;
using Fenratro.Data;
using Fenratro.Data.Converter;
using Fenratro.Data.Graph;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace Fenratro.UI
{
    public class WgTalentTreeController : WgTreeController<TalentNode>
    {
        #region action

        /// <summary>
        /// Raised once per vertex in Initialize with the node, its icon and a flag computed from
        /// the icon name.
        /// </summary>
        public Action<TalentNode, Sprite, bool> CreateNode;

        /// <summary>
        /// Raised once per edge in Initialize; the last flag is true when the edge's target uses
        /// the AllInOK condition type.
        /// </summary>
        public Action<string, Vector3, Vector3, bool> CreateEdge;// Id sPos tPos isOR

        /// <summary>
        /// Receives Model.TalentData.NewPoint after a single learn or a confirmed batch lowers it.
        /// </summary>
        public Action<int> OnTalentPointChanged;

        /// <summary>
        /// Receives the tip anchor, the node, the points left and the count of learned ids, as
        /// gathered in OnSelectNode.
        /// </summary>
        public Action<RectTransform, TalentNode, int, int> ShowTalentTip;

        public Action<RectTransform> UpdateTipPos;

        /// <summary>
        /// Raised after a start node is learned. The controller itself also turns the other start
        /// nodes to Whatever in StartNodeEvent.
        /// </summary>
        public Action CloseOtherStartNodes;

        /// <summary>
        /// Receives Item.OpenNextId of a just-learned node, only when that id is non-empty.
        /// </summary>
        public Action<string> OpenNextNode;

        public Action<string> LearnNode;

        #endregion

        #region field

        /// <summary>
        /// Running total of NeedPoints across tempClickNodes while ConfirmClick commits them; it is
        /// set back to zero afterwards.
        /// </summary>
        private int usedNodePoint;
        /// <summary>
        /// Working copy of Model.TalentData.NewPoint, copied in Initialize and ChangeData and
        /// lowered together with it in NodeClick. Every condition check reads this copy, not the
        /// model.
        /// </summary>
        public int talentPoint;
        /// <summary>
        /// Nodes waiting for ConfirmClick to write them into the model in one batch.
        /// </summary>
        private List<TalentNode> tempClickNodes;
        /// <summary>
        /// Start vertices collected by IniNode; cleared at the top of Initialize.
        /// </summary>
        private List<TalentNode> startNodes;
        #endregion

        #region constructor
        public WgTalentTreeController(Character model) : base(model)
        {
            tempClickNodes = new List<TalentNode>();
            startNodes = new List<TalentNode>();
        }
        #endregion

        #region method

        public void UpdateTip(RectTransform pos)
        {
            UpdateTipPos?.Invoke(pos);
        }

        public override void OnSelectNode(RectTransform transform, TalentNode node)
        {
            int point = Model.TalentData.NewPoint;
            // The spent figure is the number of learned ids, not a sum of their point costs.
            int pointSpend = Model.TalentData.ClickedNodes.Count;
            ShowTalentTip?.Invoke(transform, node, point, pointSpend);
        }

        public void LoadTalentTree(TalentType type)
        {
            // The TalentType name is joined into the resource path, so each type loads its own
            // tree asset.
            string path = "Talent/" + type + "_TalentTree";
            TalentTreeSerializerSettings settings = new TalentTreeSerializerSettings(Game.Data);
            Graph = GameBidirectionalTree<TalentNode>.Load(path, settings);
            // Pending batch picks refer to the old graph, so they are dropped before the new tree
            // is set up.
            tempClickNodes.Clear();
            Initialize();
        }

        override public void Initialize()
        {
            startNodes.Clear();
            talentPoint = Model.TalentData.NewPoint;
            //CreateNode
            if (Graph == null) return;
            // CreateNode is raised before IniNode, so each node's first NodeClicked update follows
            // the creation of its widget.
            foreach (var node in Graph.Vertices)
            {
                Sprite icon = node.Item.Icon;
                bool isLineUsePic = node.Item?.IconName.Contains("7001") == false;
                CreateNode?.Invoke(node, icon, isLineUsePic);
                IniNode(node);
            }
            //CreateEdge
            foreach (var edge in Graph.Edges)
            {
                bool isOR = edge.Target.eConditonType == SkillConditionType.AllInOK;
                CreateEdge?.Invoke(edge.Id, edge.Source.Postion, edge.Target.Postion, isOR);
                UpdateEdge(edge);
            }

            if (Graph == null) return;
            // Second pass: every vertex is reset, then the learned ids are replayed in stored
            // order. Each replayed node is marked Clicked and its neighbours are re-evaluated, and
            // only then are all edges redrawn with the final states.
            Graph.Vertices.ForEach(vertex => { IniNode(vertex); });
            Model.TalentData.ClickedNodes.ForEach(id =>
            {
                // Stored ids with no matching vertex are skipped.
                var node = GetNode(id);
                if (node != null)
                {
                    NodeClickEvent(node);
                    NodeClicked?.Invoke(id, node.CurrentState);
                }
            });
            Graph.Edges.ForEach(edge => { UpdateEdge(edge); });
            UpdateCurrentExp?.Invoke(Model.TalentData.NewPoint);
        }

        private void IniNode(TalentNode node)
        {
            // A start node is forced to CanClick first because CheckCondition rejects any node
            // that is not already CanClick. With type None, a start node stays clickable when
            // talentPoint is at least 1 and at least NeedPoints and its learning conditions pass.
            if (node.IsStart)
            {
                node.CurrentState = eSkillNodeType.CanClick;
                node.eConditonType = SkillConditionType.None;
                node.CurrentState = CheckCondition(node) ? eSkillNodeType.CanClick : eSkillNodeType.None;
                startNodes.Add(node);
            }
            else
            {
                // Non-start nodes begin closed and open only when AdjacentUpdata re-evaluates them
                // after a neighbour is learned.
                node.CurrentState = eSkillNodeType.None;
            }
            NodeClicked?.Invoke(node.Id, node.CurrentState);
        }

        internal void ChangeData(Character characterData)
        {
            // Passing the current character does nothing. Another character gets the same
            // reset-and-replay as Initialize without rebuilding widgets, the confirm button is
            // hidden and pending picks are dropped.
            if (Model != characterData)
            {
                Model = characterData;
                if (Graph == null) return;
                talentPoint = Model.TalentData.NewPoint;
                Graph.Vertices.ForEach(vertex => { IniNode(vertex); });
                Model.TalentData.ClickedNodes.ForEach(id =>
                {
                    TalentNode node = GetNode(id);
                    if (node != null)
                    {
                        NodeClickEvent(node);
                        NodeClicked?.Invoke(id, node.CurrentState);
                    }
                });
                Graph.Edges.ForEach(edge => { UpdateEdge(edge); });
                UpdateCurrentExp?.Invoke(Model.TalentData.NewPoint);
                ShowConfirmButton?.Invoke(false);
                tempClickNodes.Clear();
            }
        }

        private void NodeClickEvent(TalentNode node)
        {
            // Used only when replaying stored ids: no points are charged and no dialog is shown.
            node.CurrentState = eSkillNodeType.Clicked;
            AdjacentUpdata(node);
        }

        public override void NodeClick(TalentNode talentNode)
        {
            // Learned nodes ignore further clicks.
            if (talentNode.CurrentState == eSkillNodeType.Clicked) return;
            bool case1 = CheckCondition(talentNode);
            // The cost is NeedPoints when the condition passes and five times NeedPoints
            // otherwise. With NeedPoints 2 that is 2 or 10, and the dialog opens if the condition
            // passes or talentPoint covers the larger cost.
            int spend = case1 ? 1 : 5;
            if (case1 || talentPoint >= talentNode.NeedPoints * spend)
            {
                var dialogText = Game.Data.Get<StringTableItem>("UITalentNodeClickDialog")?.StringValue;
                // The dialog string takes the talent name as {0} and the computed cost as {1}.
                dialogText = string.Format(dialogText, talentNode.Item.Name, talentNode.NeedPoints * spend);
                Action<bool> Success = confirm =>
                {
                    // Cancelling leaves all state untouched.
                    if (confirm)
                    {
                        talentNode.CurrentState = eSkillNodeType.Clicked;
                        // Storing the id lets Initialize and ChangeData replay this node later.
                        Model.TalentData.ClickedNodes.Add(talentNode.Item.Id);
                        if (talentNode?.Item?.Values != null)
                        {
                            Model.TalentData.AddValues(talentNode.Item.Values);
                        }
                        if (talentNode.Item != null && talentNode.Item.PropertyValues != null)
                        {
                            Model.PropertiesAdd(talentNode.Item.PropertyValues, true);
                        }
                        Model.TalentData.TalentLearned?.Invoke(talentNode.Item.Id);
                        // Both counters drop by the same cost. For example, NeedPoints 2 with a
                        // failing condition takes 10 from each.
                        talentPoint -= talentNode.NeedPoints * spend;
                        UpdateCurrentExp?.Invoke(talentPoint);
                        Model.TalentData.NewPoint -= talentNode.NeedPoints * spend;
                        AdjacentUpdata(talentNode);
                        LearnNode?.Invoke(talentNode.Id);
                        OnTalentPointChanged?.Invoke(Model.TalentData.NewPoint);
                        if (talentNode.IsStart)
                        {
                            CloseOtherStartNodes?.Invoke();
                        }
                        // At exactly zero points every CanClick node is re-checked.
                        // CheckNodeCondition fails below one point, so they all drop to None.
                        if (talentPoint == 0)
                        {
                            UpdateCanClicked();
                        }
                        if (!talentNode.Item.OpenNextId.IsNullOrEmpty())
                        {
                            OpenNextNode?.Invoke(talentNode.Item.OpenNextId);
                        }
                        new SoundEffect("LearnTalent").PlayOnce();
                        Logger.Log("學會天賦" + talentNode.Item.Id + ". " + talentNode.Item.Name);
                    }
                };
                var dialog = Game.UI.ShowDialog(string.Empty, dialogText, Success, false);
                // The confirm button gets the mute sound, so confirming plays no button sound; the
                // LearnTalent effect is played in the callback instead.
                dialog.buttonConfirm.ConfrimSoundEffect = new SoundEffect(GameConfig.MuteSoundID);
            }
        }

        public void ConfirmClick()
        {
            // An empty batch only logs and returns, so NewPoint is untouched.
            if (tempClickNodes.Count <= 0)
            {
                Logger.Log("沒學任何天賦");
                return;
            }
            tempClickNodes.ForEach(node =>
            {
                Model.TalentData.ClickedNodes.Add(node.Id);
                usedNodePoint += node.NeedPoints;
                Model.TalentData.AddValues(node.Item.Values);
                NodeAction(node.Item);
                if (node.Item != null && node.Item.PropertyValues != null)
                {
                    Model.PropertiesAdd(node.Item.PropertyValues, false);
                }
                Logger.Log("學會天賦" + node.Item.Id + ". " + node.Item.Name);
            });
            // The whole batch is charged from NewPoint at once; talentPoint is not changed here.
            Model.TalentData.NewPoint -= usedNodePoint;
            Logger.Log("扣除天賦點數" + usedNodePoint + "點");
            tempClickNodes.Clear();
            usedNodePoint = 0;
            ShowConfirmButton?.Invoke(false);
            OnTalentPointChanged?.Invoke(Model.TalentData.NewPoint);
        }

        override protected bool CheckCondition(TalentNode node)
        {
            // Only nodes already marked CanClick can pass; after that the cost must fit in
            // talentPoint before the graph rules are checked.
            if (node.CurrentState != eSkillNodeType.CanClick)
            {
                return false;
            }
            if (node.NeedPoints > talentPoint)
            {
                return false;
            }
            return CheckNodeCondition(node);
        }

        private TalentNode GetTalent(string id)
        {
            // First throws InvalidOperationException when no vertex has the id.
            return Graph.Vertices.Where(x => x.Id == id).First();
        }

        private void NodeAction(TalentItem node)
        {
        }

        override protected void AdjacentUpdata(TalentNode node)
        {
            // Which neighbours are refreshed depends on the learned node's own condition type.
            // Types not listed refresh nothing.
            switch (node.eConditonType)
            {
                case SkillConditionType.AllInOK:

                    OutEvent(node);
                    // After targets are re-evaluated, incoming edges are redrawn so an AllInOK
                    // node's joined edges show the new state.
                    GetInEdges(node).ForEach(item => { UpdateEdge(item); });
                    break;
                case SkillConditionType.None:
                    InEvent(node);
                    // For type None, the other start nodes are reworked between InEvent and
                    // OutEvent.
                    StartNodeEvent(node);
                    OutEvent(node);
                    break;
                case SkillConditionType.Whatever:
                    InEvent(node);
                    OutEvent(node);
                    break;
                default:
                    break;
            }
        }

        private void StartNodeEvent(TalentNode node)
        {
            // Non-start nodes return at once.
            if (!node.IsStart) return;
            foreach (var stratNode in startNodes)
            {
                if (!stratNode.Equals(node))
                {
                    // Other start nodes become Whatever, so from now on they open only when a
                    // neighbour is Clicked (see CheckWhateverOpen).
                    stratNode.eConditonType = SkillConditionType.Whatever;
                    stratNode.CurrentState = CheckNodeType(stratNode);
                    NodeClicked?.Invoke(stratNode.Id, stratNode.CurrentState);
                }
            }
        }

        private void OutEvent(TalentNode node)
        {
            foreach (var edge in GetOutEdges(node))
            {
                // CheckNodeType keeps Clicked targets as they are, so only unlearned targets can
                // change here.
                edge.Target.CurrentState = CheckNodeType(edge.Target);
                UpdateEdge(edge);
                NodeClicked?.Invoke(edge.Target.Id, edge.Target.CurrentState);
            }
        }

        override protected bool CheckNodeCondition(TalentNode talentNode)
        {
            bool isOK = true;
            // Learning conditions are skipped while no id is learned, so the first pick is judged
            // on graph type and points only.
            if (Model.TalentData.ClickedNodes.Count > 0 && talentNode.Item.LearningCondition != null && talentNode.Item.LearningCondition.Count > 0)
            {
                foreach (Condition item in talentNode.Item.LearningCondition)
                {
                    // Each condition is evaluated against Model before its IsOK is read; the All
                    // below relies on these fresh results.
                    item.CheckCondition(Model);
                }
                isOK = talentNode.Item.LearningCondition.All(cond => cond.IsOK);
            }
            if (!isOK)
            {
                // Condition 不過
                return false;
            }
            // An unlisted type leaves isOK true from the learning-condition step.
            switch (talentNode.eConditonType)
            {
                case SkillConditionType.AllInOK:
                    isOK = CheckSourceOpen(talentNode);
                    break;
                case SkillConditionType.None:
                    isOK = true;
                    break;
                case SkillConditionType.Whatever:
                    isOK = CheckWhateverOpen(talentNode);
                    break;                
                default:
                    break;
            }
            // Below one point the answer is false whatever the graph rules said.
            if (talentPoint < 1)
            {
                return false;// 點數不夠
            }
            return isOK;
        }

        private bool CheckWhateverOpen(TalentNode talentNode)
        {
            // A Whatever node opens when any incoming source or any outgoing target is Clicked. A
            // node whose only Clicked neighbour lies after it still opens.
            bool isOK = GetInEdges(talentNode).Exists(x => x.Source.CurrentState == eSkillNodeType.Clicked);
            if (!isOK)
            {
                isOK = GetOutEdges(talentNode).Exists(x => x.Target.CurrentState == eSkillNodeType.Clicked);
            }
            return isOK;
        }

        private bool CheckSourceOpen(TalentNode talentNode)
        {
            //True -- 全YES
            //False - -一個NO 就NO
            foreach (var edge in GetInEdges(talentNode))
            {
                if (edge.Source.CurrentState != eSkillNodeType.Clicked)
                {
                    return false;
                }
            }
            return true;
        }

        override protected eSkillNodeType CheckNodeType(TalentNode node)
        {
            // Learned nodes never fall back; every other node is CanClick or None by
            // CheckNodeCondition.
            if (node.CurrentState == eSkillNodeType.Clicked)
            {
                return eSkillNodeType.Clicked;
            }
            return CheckNodeCondition(node) ? eSkillNodeType.CanClick : eSkillNodeType.None;
        }

        private void ShowCanClick()
        {
            // 剩餘點數不足
            if (talentPoint <= 0)
            {
                return;
            }
            List<string> connectedNodes = Model.TalentData.ClickedNodes;
            // With nothing learned or pending, every start node is reopened with type None.
            if (tempClickNodes.Count == 0 && connectedNodes.Count == 0)
            {
                //初始狀態
                startNodes.ForEach(node =>
                {
                    node.CurrentState = eSkillNodeType.CanClick;
                    node.eConditonType = SkillConditionType.None;
                    NodeClicked?.Invoke(node.Id, node.CurrentState);
                });
            }
            foreach (var node in tempClickNodes)
            {
                foreach (var edge in GetOutEdges(node))
                {
                    if (edge.Target.CurrentState != eSkillNodeType.Clicked)
                    {
                        edge.Target.CurrentState = CheckNodeType(edge.Target);
                        NodeClicked?.Invoke(edge.Target.Item.Id, edge.Target.CurrentState);
                    }
                }
            }
            foreach (string nodeId in connectedNodes)
            {
                // Looks up by Item.Id and skips ids with no matching vertex.
                TalentNode node = Graph.Vertices.Where(x => x.Item.Id == nodeId).FirstOrDefault();
                if (node != null)
                {
                    foreach (var edge in GetOutEdges(node))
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

        private void UpdateCanClicked()
        {
            // ToList takes a snapshot before states change, so the filter is not re-run during the
            // loop.
            foreach (var node in Graph.Vertices.Where(n => n.CurrentState == eSkillNodeType.CanClick).ToList())
            {
                node.CurrentState = CheckNodeType(node);
                NodeClicked?.Invoke(node.Id, node.CurrentState);
            }
        }

        #endregion

    }
}
