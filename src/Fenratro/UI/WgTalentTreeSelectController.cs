/*
 * Drives the selection mode of a talent tree view: it loads a tree graph for each talent type,
 * caches it, and pushes node and edge states out through delegate callbacks. A click first passes
 * through CheckCondition and CheckNodeCondition. It then deducts points from talentPoint and
 * records the node in tempClickNodes, and AdjacentUpdata recomputes the neighbouring nodes through
 * CheckNodeType. Clicking a pending node again undoes it, and ConfirmClick commits every pending
 * node to Model.TalentData. UpdateCurrentTree rebuilds a cached tree's states from the model's
 * saved clicks, so LoadTalentTree must have run for a type before that type can be refreshed or
 * reopened by OpenNextNode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using Fenratro.Data.Converter;
using Fenratro.Data.Graph;
using Fenratro.Utility;
using UnityEngine;
using MessagePack;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// 技能樹選擇模式控制器
    /// </summary>
    public class WgTalentTreeSelectController : WgTreeController<TalentNode>
    {
        /// <summary>
        /// 創造節點
        /// </summary>
        public Action<TalentType, TalentNode, Sprite, bool> CreateNode;

        /// <summary>
        /// 創造連線
        /// </summary>
        public Action<TalentType, string, KeyValuePair<Vector3, Vector3>, bool> CreateEdge;  //key 值是原始端點與目的端點  value是 目的端點條件是否為AllInOK

        /// <summary>
        /// 增加/減少 天賦點數
        /// </summary>
        public Action<int> OnTalentPointChanged;

        /// <summary>
        /// Raised by UpdateTip with the RectTransform it receives.
        /// </summary>
        public Action<RectTransform> UpdateTipPos;

        /// <summary>
        /// Raised by OpenTree with the requested type and the current Model.
        /// </summary>
        public Action<TalentType, Character> OpenTreeView;

        /// <summary>
        /// 更新角色屬性
        /// </summary>
        public Action<List<string>> UpdateInfo;

        /// <summary>
        /// 剩餘天賦點數
        /// </summary>
        public int talentPoint = 0;

        /// <summary>
        /// 天賦表
        /// </summary>
        /// <typeparam name="TalentType">一個天賦類型 </typeparam>
        /// <typeparam name="List">一個天賦類型 所屬節點</typeparam>
        private EnumArray<TalentType, GameBidirectionalTree<TalentNode>> GraphDictionary = new EnumArray<TalentType, GameBidirectionalTree<TalentNode>>();

        /// <summary>
        /// 已使用天賦點數
        /// </summary>
        private int usedNodePoint = 0;

        /// <summary>
        /// 暫存clicked節點
        /// </summary>
        private List<TalentNode> tempClickNodes;

        /// <summary>
        /// 起始節點(主要是要判定條件是None的節點)
        /// </summary>
        private List<TalentNode> startNodes;

        /// <summary>
        /// 目前開啓樹的類型
        /// </summary>
        private TalentType currentType;

        /// <summary>
        /// The character becomes Model through the base constructor, and both lists start empty so
        /// later calls can clear and fill them without null checks.
        /// </summary>
        public WgTalentTreeSelectController(Character model) : base(model)
        {
            tempClickNodes = new List<TalentNode>();
            startNodes = new List<TalentNode>();
        }


        public void UpdateTip(RectTransform pos)
        {
            UpdateTipPos?.Invoke(pos);
        }

        public void OpenTree(TalentType type)
        {
            OpenTreeView?.Invoke(type, Model);
        }

        /// <summary>
        /// 讀取天賦樹檔案
        /// </summary>
        /// <param name="type"></param>
        public void LoadTalentTree(TalentType type)
        {
            // Builds the resource path from the enum name, so a type named X loads
            // "Talent/X_TalentTree".
            string path = $"{"Talent/"}{type}{"_TalentTree"}";

            TalentTreeSerializerSettings settings = new TalentTreeSerializerSettings(Game.Data); ;
            Graph = GameBidirectionalTree<TalentNode>.Load(path,settings);


            // currentType must be set before Initialize, because Initialize passes it to every
            // CreateNode and CreateEdge call.
            currentType = type;
            // Pending clicks belong to the previously shown tree, so they are dropped before the
            // new graph is drawn.
            tempClickNodes.Clear();
            Initialize();

            //缓存天赋树数据
            GameBidirectionalTree<TalentNode> tree = Graph;
            // Caches the loaded graph per type, so UpdateCurrentTree can later switch Graph to it
            // without reading the file again.
            if (!GraphDictionary.ContainsKey(type))
            {
                GraphDictionary.Add(type, new GameBidirectionalTree<TalentNode>());
            }
            GraphDictionary[type] = tree;
        }

        /// <summary>
        /// 初始化技能樹
        /// </summary>
        public override void Initialize()
        {
            // With no graph loaded there is nothing to draw, and no callbacks are raised.
            if (Graph == null) { return; }
            foreach (var vertex in Graph.Vertices)
            {
                Sprite icon = null;
                // A failure while reading the icon is only logged, and the node still gets the
                // fallback sprite below.
                try
                {
                    icon = vertex.Item?.Icon;
                }
                catch
                {
                    Logger.Log(vertex.Id + vertex?.Item + "  " + vertex?.Item?.IconName);
                }

                if (icon == null)
                {
                    icon = Game.Resource.Load<Sprite>("UI/Sprite/TalentTree/Node/TalenIcon_7001.png");
                }

                // The flag is false whenever the icon name contains the fallback sprite's numeric
                // token, so it marks nodes drawn with the fallback icon.
                bool type = !(icon.name.Contains("7001"));
                // The view creates each node before IniNode reports its state through NodeClicked.
                CreateNode?.Invoke(currentType, vertex, icon, type);
                IniNode(vertex);
            }

            foreach (var item in Graph.Edges)
            {
                // The edge is flagged when its target needs all of its incoming sources clicked
                // (AllInOK).
                bool target = (item.Target.eConditonType == SkillConditionType.AllInOK);
                var position = new KeyValuePair<Vector3, Vector3>(item.Source.Postion, item.Target.Postion);
                CreateEdge?.Invoke(currentType, item.Id, position, target);
                // UpdateEdge runs only after CreateEdge has handed the edge id to the view.
                UpdateEdge(item);
            }

            if (Graph == null) { return; }

            // A second pass sets every vertex's state again after all edges exist.
            Graph.Vertices.ForEach(vertex => IniNode(vertex));
        }


        /// <summary>
        /// 設置起始節點跟其他節點的初始狀態
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private void IniNode(TalentNode node)
        {
            // A start node is forced to CanClick with condition None first, because CheckCondition
            // rejects any node that is not already CanClick. It then stays CanClick only if the
            // points and learning conditions allow it. For example, with talentPoint 0 it drops to
            // None.
            if (node.IsStart)
            {
                //生成 基礎狀態
                node.CurrentState = eSkillNodeType.CanClick;
                node.eConditonType = SkillConditionType.None;
                node.CurrentState = CheckCondition(node) ? eSkillNodeType.CanClick : eSkillNodeType.None;
            }
            else
            {
                node.CurrentState = eSkillNodeType.None;
            }

            NodeClicked?.Invoke(node.Id, node.CurrentState);
        }

        /// <summary>
        /// Runs only when a different character is passed in. It rebuilds every cached tree for
        /// that character and discards unconfirmed clicks, so points deducted for them on the old
        /// character are not carried over.
        /// </summary>
        internal void ChangeData(Character characterData)
        {
            if (Model != characterData)
            {
                Model = characterData;

                UpdateAllStartNodes();

                ShowConfirmButton?.Invoke(false);
                tempClickNodes.Clear();
            }
        }

        /// <summary>
        /// Rebuilds the states of one cached tree from the saved ids in
        /// characterData.TalentData.ClickedNodes, and makes that tree the active Graph. It returns
        /// silently when there is no character or when the type was never loaded.
        /// </summary>
        public void UpdateCurrentTree(Character characterData, TalentType treeType)
        {
            if (characterData == null)
            {
                return;
            }

            if (!GraphDictionary.ContainsKey(treeType))
            {
                return;
            }

            GameBidirectionalTree<TalentNode> tree = GraphDictionary[treeType];
            Graph = tree;
            // The remaining points come from the controller's Model, not from the characterData
            // argument.
            talentPoint = Model.TalentData.NewPoint;
            // Resets every node before the saved clicks are replayed, so states left over from an
            // earlier display cannot survive.
            Graph.Vertices.ForEach(vertex => IniNode(vertex));
            // startNodes is rebuilt in the same loop that replays clicks, so it always matches the
            // tree being refreshed.
            startNodes.Clear();
            foreach (var node in Graph.Vertices)//更新節點狀態
            {
                if (node.IsStart)
                {
                    startNodes.Add(node);
                }

                // Saved ids are matched against the node's Item.Id. A match is marked Clicked
                // through NodeClickEvent, which skips the point deduction in NodeClick.
                if (characterData.TalentData.ClickedNodes.Exists(id => id == node.Item.Id))
                {
                    NodeClickEvent(node);
                    NodeClicked?.Invoke(node.Item.Id, node.CurrentState);
                }
            }


            Graph.Edges.ForEach(edge => { UpdateEdge(edge); });
            UpdateCurrentExp?.Invoke(Model.TalentData.NewPoint);


            // With no points left, nodes that were opened as CanClick are checked again and will
            // fall back to None.
            if (talentPoint == 0)
            {
                UpdateCanClicked();
            }

            UpdateInfomation();
        }

        /// <summary>
        /// 更新所有Tree類型的StartNode
        /// </summary>
        public void UpdateAllStartNodes()
        {
            // Every other cached tree is refreshed first and the current one last.
            // UpdateCurrentTree replaces Graph, so this order leaves Graph on the tree being
            // shown.
            foreach (var type in GraphDictionary)
            {
                if (type.Value != null && type.Key != currentType) UpdateCurrentTree(Model, type.Key);
            }
            if (GraphDictionary[currentType] != null) UpdateCurrentTree(Model, currentType);
        }

        public void UpdateInfomation()
        {
            //更新屬性
            List<string> result = new List<string>();

            // Each stat name is looked up with a key built from the enum's integer value. For
            // example, key 2 reads "TalentType2", and the line becomes "name<tab>value".
            foreach (var item in Model.TalentData.Values)
            {
                string str = Game.Data.Get<StringTableItem>($"{"TalentType"}{(int)item.Key}")?.StringValue;
                int value = item.Value;
                result.Add($"{str}{"\t"}{value}");
            }

            UpdateInfo?.Invoke(result);

        }

        /// <summary>
        /// 當節點被點擊時，執行。
        /// </summary>
        /// <param name="node"></param>
        private void NodeClickEvent(TalentNode node)
        {
            // A node is marked Clicked before its neighbours are updated, because their conditions
            // read this state.
            node.CurrentState = eSkillNodeType.Clicked;
            AdjacentUpdata(node);
        }

        /// <summary>
        /// 被點擊的技能樹方法
        /// </summary>
        /// <param name="talentNode"></param>
        public override void NodeClick(TalentNode talentNode)
        {
            //如果這個節點符合條件就執行以下行動
            if (CheckCondition(talentNode))
            {
                //這個節點尚無學習則執行
                if (!Model.TalentData.ClickedNodes.Contains(talentNode.Id))
                {
                    // Points are held back locally and only taken from the model on ConfirmClick.
                    // For example, talentPoint 3 and a node needing 2 leave 1.
                    talentPoint -= talentNode.NeedPoints;
                    UpdateCurrentExp?.Invoke(talentPoint);
                    NodeClickEvent(talentNode);
                    NodeClicked?.Invoke(talentNode.Id, talentNode.CurrentState);
                    // Once the points reach zero, every node still CanClick is switched to None so
                    // no further selection is possible.
                    if (talentPoint == 0)//剩下的節點禁用
                    {
                        foreach (var item in Graph.Vertices.Where(x => x.CurrentState == eSkillNodeType.CanClick))
                        {
                            item.CurrentState = eSkillNodeType.None;
                            NodeClicked?.Invoke(item.Id, item.CurrentState);
                        }
                    }
                    tempClickNodes.Add(talentNode);
                }
            }
            //沒符合條件且尚未紀錄就執行以下行動(取消選取)
            else if (tempClickNodes.Exists(x => x.Id == talentNode.Id))
            {
                List<TreeEdge<TalentNode>> outEdges = GetOutEdges(talentNode);
                //判斷連接的下個節點有無點過
                foreach (var item in outEdges)
                {
                    // A pending node can be undone only if none of its outgoing targets has been
                    // clicked. Otherwise the whole call returns without changing anything,
                    // including the confirm button.
                    if (item.Target.CurrentState == eSkillNodeType.Clicked)
                    {
                        return;
                    }
                }

                // The targets this node had opened are closed again, and so are the edges leading
                // to them.
                foreach (var item in outEdges)//沒有就將外向邊設置成none
                {
                    item.Target.CurrentState = eSkillNodeType.None;
                    NodeClicked?.Invoke(item.Target.Item.Id, item.Target.CurrentState);
                    EdgeChangeOpen?.Invoke(item.Id, false);
                }


                if (talentNode.IsStart)
                {
                    //判斷有無點擊其他Start結點(是否有除了自己原始節點外的節點)
                    if (startNodes.Where(x => x.CurrentState == eSkillNodeType.Clicked).ToList().Count > 0)
                    {
                        talentNode.CurrentState = eSkillNodeType.None;
                    }
                    else
                    {
                        talentNode.CurrentState = eSkillNodeType.CanClick;
                    }
                    NodeClicked?.Invoke(talentNode.Id, talentNode.CurrentState);
                }
                else
                {
                    talentNode.CurrentState = eSkillNodeType.CanClick;
                    NodeClicked?.Invoke(talentNode.Id, talentNode.CurrentState);
                }

                // The undone node's points are returned. For example, 1 remaining plus a node
                // needing 2 gives 3 again.
                talentPoint += talentNode.NeedPoints;
                UpdateCurrentExp?.Invoke(talentPoint);


                //InEdge都取消
                List<TreeEdge<TalentNode>> inEdges = GetInEdges(talentNode);
                foreach (var item in inEdges)
                {
                    EdgeChangeOpen?.Invoke(item.Id, false);
                }

                tempClickNodes.Remove(talentNode);
                // Nodes that may have been closed when the points hit zero are reopened from the
                // pending and learned nodes.
                ShowCanClick();
            }

            //Show確認按鈕
            if (tempClickNodes.Count > 0)
            {
                ShowConfirmButton?.Invoke(true);
            }
            else
            {
                ShowConfirmButton?.Invoke(false);
            }

        }


        /// <summary>
        /// 確定被點擊
        /// </summary>
        public void ConfirmClick()
        {
            if (tempClickNodes.Count > 0)
            {
                // Each pending node is recorded as learned and its values and properties are
                // applied. Its points are summed so the model is charged once: for example, nodes
                // needing 1 and 2 take 3 from NewPoint 5, leaving 2.
                foreach (var item in tempClickNodes)
                {
                    Model.TalentData.ClickedNodes.Add(item.Id);
                    usedNodePoint += item.NeedPoints;
                    Model.TalentData.AddValues(item.Item.Values);
                    NodeAction(item.Item);
                    if (item.Item != null && item.Item.PropertyValues != null)
                    {
                        Model.PropertiesAdd(item.Item.PropertyValues, false);
                    }
                    Logger.Log("學會天賦" + item.Item.Id + ". " + item.Item.Name);
                }
                Model.TalentData.NewPoint -= usedNodePoint;
                Logger.Log("扣除天賦點數" + usedNodePoint + "點");
                tempClickNodes.Clear();
                // The sum is reset so the next confirmation starts counting from zero.
                usedNodePoint = 0;
                ShowConfirmButton?.Invoke(false);
                OnTalentPointChanged?.Invoke(Model.TalentData.NewPoint);

            }
            else
            {
                Logger.Log("沒學任何天賦");
            }
        }


        /// <summary>
        /// 判斷點選此技能所需的條件
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected override bool CheckCondition(TalentNode node)
        {
            //當現在不是可以點擊的狀態 false
            if (node.CurrentState != eSkillNodeType.CanClick) { return false; }

            if (node.NeedPoints > talentPoint)
            {
                return false;
            }

            return CheckNodeCondition(node);//一樣寫在NodeCondition裡面

        }


        private TalentNode GetTalent(string id)
        {
            // First throws when no vertex has the id, so callers must pass an id that exists in
            // the active Graph.
            return Graph.Vertices.Where(x => x.Id == id).First();
        }

        /// <summary>
        /// 處理各自類型對節點注入不同效果
        /// </summary>
        /// <param name="node"></param>
        private void NodeAction(TalentItem node)
        {
        }

        /// <summary>
        /// 處理更新相連接節點狀態
        /// </summary>
        /// <param name="node"></param>
        protected override void AdjacentUpdata(TalentNode node)
        {

            // The condition type decides which neighbours are recomputed after a click. Start
            // nodes (None) also lower the other start nodes, and AllInOK nodes refresh only their
            // outgoing neighbours and their incoming edges.
            switch (node.eConditonType)
            {
                case SkillConditionType.None:
                    //更新條件是None者(起始節點)
                    InEvent(node);
                    StartNodeEvent(node);
                    OutEvent(node);
                    break;
                case SkillConditionType.AllInOK:
                    //處理條件是全取才能啓動的技能節點
                    //只能更新連接他的連線跟他自己
                    OutEvent(node);
                    GetInEdges(node).ForEach(item =>
                    {
                        UpdateEdge(item);
                    });
                    break;
                case SkillConditionType.Whatever:
                    //更新條件是whatever者
                    InEvent(node);
                    OutEvent(node);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 檢測是否自己為起始節點
        /// </summary>
        /// <param name="node"></param>
        private void StartNodeEvent(TalentNode node)
        {
            // After one start node is clicked, every other start node becomes Whatever. It then
            // opens only when an adjacent node is Clicked, so a second start point cannot be
            // picked freely.
            if (!node.IsStart) { return; }

            foreach (var vertex in startNodes)
            {
                if (!vertex.Equals(node))
                {
                    vertex.eConditonType = SkillConditionType.Whatever;
                    vertex.CurrentState = CheckNodeType(vertex);
                    NodeClicked?.Invoke(vertex.Id, vertex.CurrentState);
                }
            }
        }

        /// <summary>
        /// 處理被點擊的點的連接點
        /// </summary>
        /// <param name="node"></param>
        private void OutEvent(TalentNode node)
        {

            foreach (var vertex in GetOutEdges(node))//外向連結點
            {
                // Each outgoing target gets its state from CheckNodeType, so targets already
                // Clicked stay Clicked.
                vertex.Target.CurrentState = CheckNodeType(vertex.Target);
                UpdateEdge(vertex);
                NodeClicked?.Invoke(vertex.Target.Id, vertex.Target.CurrentState);
            }
        }


        /// <summary>
        /// 判斷節點是否符合條件
        /// </summary>
        /// <param name="talentNode"></param>
        /// <returns></returns>
        protected override bool CheckNodeCondition(TalentNode talentNode)
        {
            bool open = true;
            // Any node is closed once no points remain, whatever its condition type.
            if (talentPoint < 1)
            {
                return false;
            }

            switch (talentNode.eConditonType)
            {
                case SkillConditionType.AllInOK:
                    //所有進入點都走過才行
                    open = CheckSourceOpen(talentNode);
                    break;
                case SkillConditionType.None:
                    //當是開始的時候就是true
                    open = true;
                    break;
                case SkillConditionType.Whatever:
                    //當其中的條件被符合就可以開啓條件設定成ture
                    open = CheckWhateverOpen(talentNode);
                    break;
                default:
                    break;
            }

            //判斷ClickedNode冇為0
            //判斷talentNodeConditions有冇為NULL
            if (Model.TalentData.ClickedNodes.Count > 0 && talentNode.Item.LearningCondition != null && talentNode.Item.LearningCondition.Count > 0)
            {
                open = open && talentNode.Item.LearningCondition.All(cond => cond.CheckCondition(Model));
            }


            return open;
        }

        /// <summary>
        /// 檢視連接點中，至少一個被click才會回傳true
        /// </summary>
        /// <param name="talentNode"></param>
        /// <returns></returns>
        private bool CheckWhateverOpen(TalentNode talentNode)
        {
            // Opens when any neighbour in either direction is Clicked. For example, a node whose
            // only clicked neighbour is one of its targets still opens.
            if (GetInEdges(talentNode).Exists(x => x.Source.CurrentState == eSkillNodeType.Clicked))
            {
                return true;
            }
            else if (GetOutEdges(talentNode).Exists(x => x.Target.CurrentState == eSkillNodeType.Clicked))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 檢查傳進來點入來源是不是都被clicked
        /// </summary>
        /// <param name="talentNode"></param>
        /// <returns></returns>
        private bool CheckSourceOpen(TalentNode talentNode)
        {
            // Every incoming source must be Clicked. A node with no incoming edges passes.
            foreach (var edge in GetInEdges(talentNode))
            {
                if (edge.Source.CurrentState != eSkillNodeType.Clicked)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// 根據條件 來得出有無跑的可能性 或者已經跑過
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected override eSkillNodeType CheckNodeType(TalentNode node)
        {
            // Clicked always stays Clicked. Other nodes become CanClick or None from
            // CheckNodeCondition.
            if (node.CurrentState == eSkillNodeType.Clicked)
            {
                return eSkillNodeType.Clicked;
            }

            if (CheckNodeCondition(node))
            {
                return eSkillNodeType.CanClick;
            }

            return eSkillNodeType.None;
        }

        /// <summary>
        /// 顯示那些點可以點
        /// </summary>
        private void ShowCanClick()
        {
            // Nothing is reopened while talentPoint is zero or negative.
            if (talentPoint > 0)
            {
                List<string> clickedNodes;
                clickedNodes = Model.TalentData.ClickedNodes;
                //當所有未點擊且未學習的話，則亮起起始點
                if (tempClickNodes.Count == 0 && clickedNodes.Count == 0)
                {
                    startNodes.ForEach(node =>
                    {
                        node.CurrentState = eSkillNodeType.CanClick;
                        node.eConditonType = SkillConditionType.None;
                        NodeClicked?.Invoke(node.Id, node.CurrentState);
                    });
                }

                //當有剩餘點數時，會開啓所有連接的下個點
                foreach (var item in tempClickNodes)
                {
                    foreach (var edge in GetOutEdges(item))
                    {
                        if (edge.Target.CurrentState != eSkillNodeType.Clicked)
                        {
                            edge.Target.CurrentState = CheckNodeType(edge.Target);
                            NodeClicked?.Invoke(edge.Target.Item.Id, edge.Target.CurrentState);
                        }
                    }
                }

                foreach (var nodeId in clickedNodes) //被學過的狀態
                {
                    // Learned ids that do not belong to this graph give null and are skipped.
                    TalentNode talentNode = Graph.Vertices.Where(x => x.Item.Id == nodeId).FirstOrDefault();
                    if (talentNode == null)
                    {
                        continue;
                    }

                    foreach (var edge in GetOutEdges(talentNode))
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

        /// <summary>
        /// 更新暫存點至點或者所有可以啓動的點
        /// </summary>
        private void UpdateCanClicked()
        {

            // The matching nodes are copied to a list first, because the loop changes the very
            // state the filter tests.
            foreach (var node in Graph.Vertices.Where(n => n.CurrentState == eSkillNodeType.CanClick).ToList<TalentNode>())
            {
                node.CurrentState = CheckNodeType(node);
                NodeClicked?.Invoke(node.Id, node.CurrentState);
            }
        }

        /// <summary>
        /// 獲取已學會天賦最多的類型
        /// 如果沒有學習則回傳null
        /// </summary>
        /// <returns></returns>
        public TalentType? GetMostLearnedTree()
        {
            // Falls back to the game's player when no model is set.
            if (Model == null)
            {
                Model = Game.PlayData.Player;
            }

            EnumArray<TalentType, int> TempLearnedTree = new EnumArray<TalentType, int>();

            if (Model.TalentData.ClickedNodes != null && Model.TalentData.ClickedNodes.Count > 0)
            {
                foreach (var talentNodeId in Model.TalentData.ClickedNodes)
                {
                    int number;
                    // The tree type comes from the first character of each learned id. If that
                    // character is not a digit, TryParse leaves 0 and the id counts toward type 0.
                    int.TryParse(talentNodeId.Substring(0, 1), out number);
                    TalentType learnedType = (TalentType)number;
                    if (!TempLearnedTree.ContainsKey(learnedType))
                    {
                        TempLearnedTree.Add(learnedType, 0);
                    }
                    TempLearnedTree[learnedType]++;
                }
            }

            // Returns null when no nodes have been learned.
            if (TempLearnedTree.Count == 0)
            {
                return null;
            }

            //求出哪個類型數量學得最多(大於0)
            var typeDic = TempLearnedTree.OrderByDescending(x => x.Value).FirstOrDefault();
            return typeDic.Key;


        }

        /// <summary>
        /// 讀檔時自動開啓連線跟連接的下個節點
        /// </summary>
        public void OpenNextNode(string nodeID)
        {
            try
            {
                // int.Parse throws when the id does not start with a digit, and that exception is
                // caught and logged below.
                TalentType type = (TalentType)int.Parse(nodeID.Substring(0, 1));

                TalentNode node = GraphDictionary[type].Vertices.Where(n => n.Item.Id == nodeID).FirstOrDefault();
                if (node == null)
                {
                    return;
                }

                // Applies a saved node to the model directly, without spending points, then
                // redraws that type's tree from the updated ClickedNodes.
                Model.TalentData.ClickedNodes.Add(node.Item.Id);
                if (node.Item.Values != null)
                {
                    Model.TalentData.AddValues(node.Item.Values);
                }
                if (node.Item != null && node.Item.PropertyValues != null)
                {
                    // The second argument is true here, while ConfirmClick passes false.
                    Model.PropertiesAdd(node.Item.PropertyValues, true);
                }
                Model.TalentData.TalentLearned?.Invoke(nodeID);
                UpdateCurrentTree(Model, type);
            }
            catch (Exception ex)
            {

                // Any failure in the steps above, including a failed parse or lookup, is only
                // logged, and nothing already applied to the model is undone.
                Logger.LogError("天賦點連接的點ID轉類型失敗！\n" + ex.Message);
            }

        }
    }
}
