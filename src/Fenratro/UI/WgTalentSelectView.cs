/*
 * Talent tree screen that places one figure per TalentType on a ring of slot transforms and
 * rotates them so the figure in slot 0 is the active tree. The controller's CreateNode and
 * CreateEdge events build widgets into whichever figure's layers are current, stored per type in
 * treeItemList, and NodeClicked and EdgeChangeOpen events find those widgets by id. The controller
 * must be assigned before GetCopperPersons, which loads every tree and starts on Hard. SetData
 * resets node images, then rotates toward the character's most-learned tree one step per wait.
 */
using DG.Tweening;
using Fenratro.Audio;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Data.Graph;
using Fenratro.GameInput;
using Fenratro.Utility;
using MoreLinq.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Fenratro.UI.WgTalentSelectView;

namespace Fenratro.UI
{
    public class WgTalentSelectView : WgTree
    {
        /// <summary>
        /// Left moves each figure to the next slot index, Right to the previous one, both wrapping
        /// around the slot list.
        /// </summary>
        private enum PersonRotateType
        {
            Left = 0,
            Right = 1
        }

        [SerializeField]
        [DisplayName("小的感悟點")]
        private GameObject wgSubPointPrefab;


        [DisplayName("技能樹位置")]
        [SerializeField]
        private List<Transform> TreeParents = new List<Transform>();

        [DisplayName("銅人父物件")]
        [SerializeField]
        Transform CopperPersonParent;

        [SerializeField]
        [DisplayName("向左箭頭")]
        private WgButton btnTurnLeft;
        [SerializeField]
        [DisplayName("向右箭頭")]
        private WgButton btnTurnRight;

        [SerializeField]
        private Text currentTypeText;

        /// <summary>
        /// Duration in seconds of each figure's move and scale tween; SetDefaultPerson swaps it
        /// while it runs.
        /// </summary>
        [SerializeField]
        private float rotateTime = 1;
        [SerializeField]
        private float autoRotateTime;

        /// <summary>
        /// Figures keyed by their type; a second figure with the same type makes Dictionary.Add
        /// throw in GetCopperPersons.
        /// </summary>
        Dictionary<TalentType, WgTalentPerson> CopperPersons = new Dictionary<TalentType, WgTalentPerson>();
        /// <summary>
        /// Per tree type, the node widgets (Item1) and edge widgets (Item2) keyed by id, filled
        /// lazily by CreateWgNode and CreateWgEdge.
        /// </summary>
        Dictionary<TalentType, (Dictionary<string, WgTreeNode>, Dictionary<string, WgTreeEdge>)> treeItemList = new Dictionary<TalentType, (Dictionary<string, WgTreeNode>, Dictionary<string, WgTreeEdge>)>();
        /// <summary>
        /// Ring positions used by GetTypeIndexDistance; its wrap arithmetic assumes these six
        /// consecutive values.
        /// </summary>
        Dictionary<TalentType, int> TalentOrder = new Dictionary<TalentType, int>()
        {
            {TalentType.Hard,1 },
            {TalentType.Fast,2 },
            {TalentType.Clever,3 },
            {TalentType.Soft,4 },
            {TalentType.Slow,5 },
            {TalentType.Simple,6 },
        };

        EmptyController emptyController;
        StringTableController stringTable;

        WgTalentTreeSelectController controller;
        /// <summary>
        /// A new controller first has the old one detached through OnClose; a value that is not a
        /// WgTalentTreeSelectController leaves controller null and subscribes nothing.
        /// </summary>
        public override Controller<Data.Character> Controller
        {
            get
            {
                return controller;
            }
            set
            {
                if (controller != null)
                    OnClose();
                controller = value as WgTalentTreeSelectController;
                if (controller != null)
                {
                    controller.CreateNode += CreateWgNode;
                    controller.CreateEdge += CreateWgEdge;
                    controller.NodeClicked += WgNodeType;
                    controller.EdgeChangeOpen += WgEdgeChange;
                    controller.UpdateCurrentExp += UpdatePoint;
                }
            }
        }

        TalentType currentTreeType;
        WgTalentPerson currentTree;

        SoundEffect changeSound = new SoundEffect("ChangeTalentTree");

        protected override void Awake()
        {
            base.Awake();

            stringTable = new StringTableController();
            emptyController = new EmptyController();

            // Arrows map crosswise: the left arrow rotates Right, so the figure in slot 1 moves
            // into slot 0, and the right arrow rotates Left, so the last slot's figure moves into
            // slot 0.
            btnTurnLeft.Confrim.DownEvent.AddListener(() => ChangeCopperPerson(PersonRotateType.Right));
            btnTurnRight.Confrim.DownEvent.AddListener(() => ChangeCopperPerson(PersonRotateType.Left));
        }

        /// <summary>
        /// Detaches this view's handlers from the current controller; does nothing if none is set.
        /// </summary>
        void OnClose()
        {
            if (controller == null)
                return;

            controller.CreateNode -= CreateWgNode;
            controller.CreateEdge -= CreateWgEdge;
            controller.EdgeChangeOpen -= WgEdgeChange;
            controller.UpdateCurrentExp -= UpdatePoint;
        }

        public override void SetData(Data.Character data)
        {
            foreach (var itemList in treeItemList.Values)
            {
                if (itemList.Item1.Count > 0)
                {
                    //選回來的目前人物，如果之前已經有開啟過，把他節點重設為None
                    foreach (var value in itemList.Item1.Values)
                    {
                        value.ChangeImage(eSkillNodeType.None);
                    }
                }
            }
            controller.ChangeData(data);

            //找出目前學最多技能的技能樹，如果為null就是還沒開始學技能
            var mostAnalyTree = controller.GetMostLearnedTree();

            //用目前選到的技能樹與得到的技能樹比較，回傳最近的距離
            int Space = GetTypeIndexDistance(mostAnalyTree);

            //找到這個距離自動選擇
            StartCoroutine(SetDefaultPerson(Space));

            // StartCoroutine runs up to the first yield, so when a rotation is needed the first
            // step has already made a new figure current before UpdateView reads currentTreeType;
            // later steps do not update here.
            UpdateView(data);
        }

        /// <summary>
        /// Must run after Controller is set, since it calls LoadTalentTree for each figure; it also
        /// needs a Hard figure, otherwise the lookup after the loop throws.
        /// </summary>
        public void GetCopperPersons()
        {
            var allPersons = CopperPersonParent.GetComponentsInChildren<WgTalentPerson>();
            for (int i = 0; i < allPersons.Length; i++)
            {
                var person = allPersons[i];

                //變成銅人後要開啟技能樹時
                person.Confrim.DownEvent.AddListener(() => OnTreeClicked(person.type));
                SetTreeButtonEnabled(person, false);
                CopperPersons.Add(person.type, person);
            }

            SetPersonPosition();

            // nodeLayer and edgeLayer are pointed at each figure before its tree loads, because
            // CreateWgNode and CreateWgEdge place widgets under whatever layers are current.
            foreach (var item in CopperPersons)
            {
                currentTreeType = item.Key;

                nodeLayer = item.Value.nodeLayer;
                edgeLayer = item.Value.edgeLayer;

                controller.LoadTalentTree(currentTreeType);
            }

            currentTree = CopperPersons[TalentType.Hard];
            currentTreeType = currentTree.type;

            nodeLayer = currentTree.nodeLayer;
            edgeLayer = currentTree.edgeLayer;

            SetTreeButtonEnabled(currentTree, true);

            currentTypeText.text = stringTable.GetValue("TalentType" + (int)currentTreeType);

            wgNodePrefab.gameObject.SetActive(false);
            wgSubPointPrefab.gameObject.SetActive(false);
        }

        /// <summary>
        /// Slots are filled in the dictionary's enumeration order, so which figure starts in slot 0
        /// follows the order the figures were added.
        /// </summary>
        void SetPersonPosition()
        {
            //CopperPersons.HasData()是人物有資訊，這邊為銅人專屬，假如指定的父物件數量等於人物數量，就會把他歸類進父物件
            if (CopperPersons.HasData() && TreeParents.Count == CopperPersons.Count)
            {
                int count = 0;
                foreach (var item in CopperPersons)
                {
                    //抓到銅人transform
                    var target = item.Value.gameObject;
                    //歸類在父物件下
                    var parent = TreeParents[count];
                    target.transform.SetParent(parent, false);
                    count++;
                }
            }
        }

        /// <summary>
        /// Applies idx single-slot rotations, one per rotateTime seconds: a negative idx rotates
        /// Right and counts up, a positive one rotates Left and counts down, e.g. -2 gives two
        /// Right rotations. rotateTime is then set to 1, not back to its serialized value.
        /// </summary>
        IEnumerator SetDefaultPerson(int idx)
        {
            rotateTime = autoRotateTime;
            while (idx != 0)
            {
                if (idx < 0)
                {
                    ChangeCopperPerson(PersonRotateType.Right);
                    idx++;
                }
                if (idx > 0)
                {
                    ChangeCopperPerson(PersonRotateType.Left);
                    idx--;
                }
                yield return new WaitForSeconds(rotateTime);
            }
            rotateTime = 1;
        }

        /// <summary>
        /// Starts one rotation step for every figure; pushing emptyController blocks input, and
        /// each tween's completion calls OnRotateFinished, which pops it.
        /// </summary>
        void ChangeCopperPerson(PersonRotateType rotateType)
        {
            //動畫播放時引導不要按到選單
            Game.Input.Push(emptyController);
            SetTreeButtonEnabled(currentTree, false);

            //播音效
            changeSound?.PlayOnce();

            foreach (var parent in TreeParents)
            {
                // Figures are reparented only when their tween completes, so during this loop each
                // slot still holds the figure it had before the step.
                var copperPersonObj = parent.GetComponentInChildren<WgTalentPerson>().gameObject;

                int idx = TreeParents.FindIndex(p => p == parent);
                var nextParentIndex = 0;
                if (rotateType == PersonRotateType.Left)
                {
                    nextParentIndex = idx + 1 > TreeParents.Count - 1 ? 0 : idx + 1;
                }
                else
                {
                    nextParentIndex = idx - 1 < 0 ? TreeParents.Count - 1 : idx - 1;

                }

                var nextParent = TreeParents[nextParentIndex];

                // Scale is relative to the current slot, so the figure reaches the destination
                // size: from a 0.8 slot to a 1.0 slot it tweens to 1.25, and after reparenting the
                // reset to local scale 1 keeps that world size.
                var scale = nextParent.localScale.x / parent.localScale.x;

                copperPersonObj.transform.DOScale(scale, rotateTime);

                copperPersonObj.transform.DOMove(nextParent.position, rotateTime).OnComplete(() =>
                {
                    copperPersonObj.transform.SetParent(nextParent);

                    copperPersonObj.transform.localScale = new Vector3(1, 1, 1);

                    // currentTreeType was already changed by SetCurrent when this runs, so the
                    // text shows the new front figure.
                    currentTypeText.text = stringTable.GetValue("TalentType" + ((int)currentTreeType));

                    OnRotateFinished(nextParentIndex);
                });

                // Slot 0 is the front slot: the figure heading there becomes current and its
                // button is enabled at once, before its tween ends.
                if (nextParentIndex == 0)
                {
                    SetCurrent(copperPersonObj);
                    SetTreeButtonEnabled(currentTree, true);
                }
            }
        }

        /// <summary>
        /// Pops the input-blocking controller pushed in ChangeCopperPerson.
        /// </summary>
        void OnRotateFinished(int idx)
        {
            //結束時歸零控制器
            Game.Input.Pop(emptyController);
        }

        /// <summary>
        /// Points nodeLayer and edgeLayer at the figure's layers and shows its type name from the
        /// string key TalentType plus the enum's number.
        /// </summary>
        void SetCurrent(GameObject obj)
        {
            currentTree = obj.GetComponent<WgTalentPerson>();
            currentTreeType = currentTree.type;

            nodeLayer = currentTree.nodeLayer;
            edgeLayer = currentTree.edgeLayer;

            currentTypeText.text = stringTable.GetValue("TalentType" + ((int)currentTreeType));
        }

        /// <summary>
        /// Turns the ring distance from the current type to type into the signed step count
        /// SetDefaultPerson uses; null gives 0. The TalentOrder difference is wrapped into -2..3
        /// and negated: from Hard (1) to Slow (5), 4 becomes -2 and returns 2 (two Left steps);
        /// from Hard to Fast (2), 1 returns -1 (one Right step).
        /// </summary>
        int GetTypeIndexDistance(TalentType? type)
        {
            if (type == null) return 0;

            int Current = TalentOrder[currentTreeType];
            var Target = (TalentType)type;
            int currentKey = TalentOrder[Target];
            int Space = currentKey - Current;

            if (Space > 3) Space -= 6;
            if (Space < -2) Space += 6;

            return -Space;
        }

        /// <summary>
        /// Toggles a figure's navigation and button together, then rebuilds input navigation; when
        /// enabling, currentTree (not btn) becomes the selected object after a 0.2 second timer.
        /// </summary>
        void SetTreeButtonEnabled(WgTalentPerson btn, bool enabled)
        {
            var navigation = btn.GetComponent<InputNavigation>();
            navigation.enabled = enabled;
            btn.enabled = enabled;
            InputSelectable.ResetInputNavations();

            if (enabled)
            {
                new Timer(0.2f, () => InputSelectable.SetCurrent(currentTree.gameObject)).Start();
            }
        }

        void OnTreeClicked(TalentType type)
        {
            controller.OpenTree(type);
        }

        /// <summary>
        /// Asks the controller to refresh only the current type's tree for model.
        /// </summary>
        public override void UpdateView(Data.Character model)
        {
            controller.UpdateCurrentTree(model, currentTreeType);
        }

        /// <summary>
        /// An id is matched in every tree, so every tree holding that id gets the new image.
        /// </summary>
        protected override void WgNodeType(string id, eSkillNodeType eType)
        {
            foreach (var itemList in treeItemList.Values)
            {
                //使用id找到節點所在的技能樹
                if (itemList.Item1.ContainsKey(id))
                {
                    itemList.Item1[id].ChangeImage(eType);
                }
            }
        }

        /// <summary>
        /// Edges are looked up by id across every tree, like nodes in WgNodeType.
        /// </summary>
        protected void WgEdgeChange(string id, bool isShow)
        {
            foreach (var itemList in treeItemList.Values)
            {
                if (itemList.Item2.ContainsKey(id))
                {
                    itemList.Item2[id].ChangeOpen(isShow);
                }
            }
        }

        /// <summary>
        /// Builds one node widget into the current nodeLayer; type only chooses the bookkeeping
        /// dictionary, and ids already recorded for that type are skipped.
        /// </summary>
        private void CreateWgNode(TalentType type, TalentNode node, Sprite sprite, bool isMainPoint)
        {
            #region 節點資料辨識
            if (!treeItemList.ContainsKey(type))
                treeItemList.Add(type, (new Dictionary<string, WgTreeNode>(), new Dictionary<string, WgTreeEdge>()));
            if (treeItemList[type].Item1.ContainsKey(node.Id))
                return;
            #endregion

            WgTalentNode target = null;

            // Main points use wgNodePrefab and other points wgSubPointPrefab, both placed at
            // node.Postion.
            if (isMainPoint == true)
            {
                target = this.CreateUIWidget<WgTalentNode>(nodeLayer, wgNodePrefab, node.Id, node.Postion);
            }
            else
            {
                target = this.CreateUIWidget<WgTalentNode>(nodeLayer, wgSubPointPrefab, node.Id, node.Postion);
            }

            treeItemList[type].Item1.Add(node.Id, target);
            target.SetIcon(sprite);
            // Nodes are display-only: their button is disabled and their InputNavigation component
            // is destroyed, taking them out of input navigation.
            target.GetComponent<WgButton>().enabled = false;

            UnityEngine.Object.Destroy(target.GetComponent<InputNavigation>());
        }

        /// <summary>
        /// Builds one edge widget at the origin of the current edgeLayer; duplicate ids for a type
        /// are skipped.
        /// </summary>
        private void CreateWgEdge(TalentType type, string id, KeyValuePair<Vector3, Vector3> direction, bool isShowArrow)
        {
            #region 找結點的資料，防止打破堆疊
            if (!treeItemList.ContainsKey(type))
                treeItemList.Add(type, (new Dictionary<string, WgTreeNode>(), new Dictionary<string, WgTreeEdge>()));
            if (treeItemList[type].Item2.ContainsKey(id))
                return;
            #endregion

            var selfPos = Vector3.zero;
            var target = this.CreateUIWidget<WgTalentEdge>(edgeLayer, wgEdgePrefab, id, selfPos);

            treeItemList[type].Item2.Add(id, target);
            // The node width is multiplied by 0, so nodeSize is always 0 here; Calculate then gets
            // the edge's start (Key) and end (Value) points.
            target.nodeSize = wgNodePrefab.GetComponent<RectTransform>().sizeDelta.x * 0;
            target.Calculate(direction.Key, direction.Value);
            target.ShowArrow(isShowArrow);
        }
    }
}
