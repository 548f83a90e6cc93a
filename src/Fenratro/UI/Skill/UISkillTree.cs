/*
 * Renders a skill tree graph driven by a WgSkillTreeController. The controller raises events, and
 * this view answers them by building node and edge widgets and by updating the title, buttons and
 * effects. User input on those widgets is passed back as controller calls. Assigning Controller
 * moves every event subscription to the new controller, so it must be set before the controller
 * raises CreateNode or CreateEdge. Created widgets are kept in the WgNodes and WgEdges
 * dictionaries keyed by id, where NodeClicked and PlayAffectedEffect look them up later.
 */
using System.Collections.Generic;
using DG.Tweening;
using Fenratro.Data;
using Fenratro.Data.Graph;
using Fenratro.GameInput;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fenratro.UI.Skill
{
    public class UISkillTree : WgTree
    {
        private WgSkillTreeController controller;

        [SerializeField] private GameObject passiveNodePrefab = null;

        [SerializeField] private GameObject propertyAddNodePrefab = null;

        [SerializeField] private Text txtTitle = null;

        [SerializeField, DisplayName("強化效果組件")] private WgSkillBoostEffect boostEffect = null;

        [SerializeField] private WgButton confirm = null;

        [SerializeField] private Image confirmSelectImage = null;

        [SerializeField] private Text confirmText = null;

        [SerializeField] private WgButton useNeigong = null;

        [SerializeField] private Image useNeigongSelectImage = null;

        [SerializeField] private Text useNeigongText = null;

        [SerializeField] private WgButton transferSkillExp = null;

        [SerializeField] private Text transferSkillExpText = null;

        [SerializeField] private Image learnedEffectImage = null;

        [SerializeField] private float learnedEffectTime = 0f;

        [SerializeField] private float learnedEffectEndSize = 0f;

        /// <summary>
        /// Set by NodeClicked and read by ShowLearnedEffect for its position, so a node must have
        /// been clicked before the learned effect is shown.
        /// </summary>
        private Transform _currentClickedNode = null;

        public override Controller<Character> Controller
        {
            get => controller;
            // Every handler is removed from the old controller before the swap, so assigning the
            // same or another controller leaves no duplicate or stale handlers. A value that is
            // not a WgSkillTreeController leaves controller null with nothing subscribed.
            set
            {
                if (controller != null)
                {
                    controller.CreateNode       -= this.CreateWgNode;
                    controller.CreateEdge       -= this.CreateWgEdge;
                    controller.ClearNode        -= this.ClearAll;
                    controller.NodeClicked      -= this.NodeClicked;
                    controller.UpdateCurrentExp -= this.UpdatePoint;
                    controller.EdgeChangeOpen   -= this.WgEdgeChange;
                    controller.UpdateTitle      -= this.UpdateTitle;
                    controller.ShowConfirmButton -= this.ShowConfirmButton;
                    controller.ShowUseNeigongButton -= this.ShowUseNeigongButton;
                    controller.SetUseNiegongButtonState -= this.SetUseNiegongButtonState;
                    controller.ShowLearnedEffect -= this.ShowLearnedEffect;
                    controller.PlayAffectedEffect -= this.PlayAffectedEffect;
                }

                controller = value as WgSkillTreeController;

                if (controller != null)
                {
                    controller.CreateNode       += this.CreateWgNode;
                    controller.CreateEdge       += this.CreateWgEdge;
                    controller.ClearNode        += this.ClearAll;
                    controller.NodeClicked      += this.NodeClicked;
                    controller.UpdateCurrentExp += this.UpdatePoint;
                    controller.EdgeChangeOpen   += this.WgEdgeChange;
                    controller.UpdateTitle      += this.UpdateTitle;
                    controller.ShowConfirmButton += this.ShowConfirmButton;
                    controller.ShowUseNeigongButton += this.ShowUseNeigongButton;
                    controller.SetUseNiegongButtonState += this.SetUseNiegongButtonState;
                    controller.ShowLearnedEffect += this.ShowLearnedEffect;
                    controller.PlayAffectedEffect += this.PlayAffectedEffect;
                }
            }
        }

        /// <summary>
        /// Button labels come from the string table, and the use-neigong label may be null when its
        /// key is missing. Confirm and use-neigong act on release (UpEvent), transfer acts on press
        /// (DownEvent), and select or deselect only toggles each button's highlight image.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            var useNeigongButtonText = Game.Data.Get<StringTableItem>("UISkillUseNeigongButton")?.StringValue;
            SetUseNeigongButtonText(useNeigongButtonText);

            useNeigong.Confrim.UpEvent.AddListener(UseNeigongButtonClick);

            confirm.Confrim.UpEvent.AddListener(ConfirmClick);
            confirm.SelectEvent.AddListener(() => ConfirmButtonSelected(true));
            confirm.DeselectEvent.AddListener(() => ConfirmButtonSelected(false));

            useNeigong.SelectEvent.AddListener(() => UseNeigongButtonSelected(true));
            useNeigong.DeselectEvent.AddListener(() => UseNeigongButtonSelected(false));

            var transferSkillExpString = Game.Data.GetString("UISkillTransfer");
            transferSkillExpText.text  = transferSkillExpString;
            transferSkillExp.Confrim.DownEvent.AddListener(TransferExp);            
        }

        protected override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Detaches this view from the controller; it dereferences controller, so Controller is
        /// expected to have been assigned by then.
        /// </summary>
        protected override void OnDestroy()
        {
            controller.Remove();
            controller.RemoveView(this);
        }

        /// <summary>
        /// Handles ClearNode. Every node and edge widget is destroyed immediately, then both
        /// dictionaries are emptied so later CreateNode or CreateEdge calls for the same ids build
        /// fresh widgets instead of being skipped as duplicates.
        /// </summary>
        private void ClearAll()
        {
            foreach (var item in WgNodes)
            {
                item.Value.gameObject.DestoryImmediate();
            }

            WgNodes.Clear();

            foreach (var item in WgEdges)
            {
                item.Value.gameObject.DestoryImmediate();
            }

            WgEdges.Clear();
        }

        private void UpdateTitle(string name)
        {
            txtTitle.text = name;
        }

        /// <summary>
        /// Payload layout: [0] SkillNode, [1] icon Sprite, [2] string array whose first entry goes
        /// to Ini, [3] eSkillNodeType state, [4] SkillNodeType that picks the prefab, and [5] an
        /// optional start-node flag. A node id already in WgNodes, or a [4] that is not a
        /// SkillNodeType, makes the call a no-op.
        /// </summary>
        private void CreateWgNode(params object[] obj)
        {
            if (obj[0] is SkillNode node)
            {
                if (WgNodes.ContainsKey(node.Id))
                {
                    return;
                }

                SkillNodeType skillType = obj[4] is SkillNodeType ? (SkillNodeType)obj[4] : default(SkillNodeType);
                if (!(obj[4] is SkillNodeType))
                {
                    return;
                }

                WgSkillNode wgNode = null;
                // Active uses the base wgNodePrefab and PropertyAdd uses its own prefab, while
                // Passive and Operative share passiveNodePrefab. Any other value leaves wgNode
                // null and the method returns.
                switch (skillType)
                {
                    case SkillNodeType.Active:
                        wgNode = this.CreateUIWidget<WgSkillNode>(nodeLayer, wgNodePrefab, node.Id, node.Postion);
                        break;
                    case SkillNodeType.Passive:
                        wgNode = this.CreateUIWidget<WgSkillNode>(nodeLayer, passiveNodePrefab, node.Id, node.Postion);
                        break;
                    case SkillNodeType.PropertyAdd:
                        wgNode = this.CreateUIWidget<WgSkillNode>(nodeLayer, propertyAddNodePrefab, node.Id, node.Postion);
                        break;
                    case SkillNodeType.Operative:
                        wgNode = this.CreateUIWidget<WgSkillNode>(nodeLayer, passiveNodePrefab, node.Id, node.Postion);
                        break;
                }

                if (wgNode == null)
                {
                    return;
                }

                // The widget is registered before [3] is checked, so with a state that is not an
                // eSkillNodeType it stays in WgNodes without Ini or any input listeners.
                WgNodes.Add(node.Id, wgNode);
                var    data  = obj[2] as string[];
                var    type  = obj[3];
                var eType = type is eSkillNodeType ? (eSkillNodeType)type : default(eSkillNodeType);
                if (type is eSkillNodeType)
                {
                    wgNode.Ini(obj[1] as Sprite, node.Item.Name, data[0], eType, node.Item.YinYangColor);
                    wgNode.SetSelectImageColor(eType);
                    if (obj[5] is bool b)
                    {
                        wgNode.SetAsStartNode(b);
                    }
                    // Pressing calls controller.NodeClick. Selecting passes the widget's
                    // RectTransform, the node and the eType captured here to OnSelectNode, so
                    // later state changes from NodeClicked do not reach this closure.
                    wgNode.Confrim.DownEvent.AddListener(() => controller.NodeClick(node));
                    wgNode.SelectEvent.AddListener(() =>
                        controller.OnSelectNode(wgNode.GetComponent<RectTransform>(), node, eType));
                    wgNode.DeselectEvent.AddListener(controller.OnDeselectNode);
                    InputSelectable.SetInputButton(wgNode);
                }
            }
        }

        /// <summary>
        /// Payload layout: [0] edge id, [1] start and [2] end positions, [3] open state, [4] arrow
        /// flag. The edge is created and registered even when positions are missing. Calculate runs
        /// only when both [1] and [2] are Vector3, and each flag is applied only when it is a bool.
        /// </summary>
        private void CreateWgEdge(params object[] obj)
        {
            if (obj[0] is string id)
            {
                if (WgEdges.ContainsKey(id))
                {
                    return;
                }
                WgSkillEdge wgEdge = this.CreateUIWidget<WgSkillEdge>(edgeLayer, wgEdgePrefab, id, Vector3.zero);
                WgEdges.Add(id, wgEdge);
                // Node size for every edge is a quarter of the property-add prefab's width,
                // whatever nodes the edge joins; for example, an 80-unit-wide prefab gives 20.
                wgEdge.nodeSize = propertyAddNodePrefab.GetComponent<RectTransform>().sizeDelta.x * 0.25f;
                var start  = obj[1] is Vector3 ? (Vector3)obj[1] : Vector3.zero;
                if (obj[1] is Vector3)
                {
                    var    _end = obj[2] is Vector3 ? (Vector3)obj[2] : Vector3.zero;
                    if (obj[2] is Vector3)
                    {
                        wgEdge.Calculate(start, _end);
                    }
                }
                var b    = obj[3] is bool ? (bool)obj[3] : false;
                if (obj[3] is bool)
                {
                    wgEdge.ChangeOpen(b);
                }
                var arrow = obj[4] is bool ? (bool)obj[4] : false;
                if (obj[4] is bool)
                {
                    wgEdge.ShowArrow(arrow);
                }
            }
        }

        /// <summary>
        /// Unknown ids are ignored. For a known id the node's image and selection colour switch to
        /// the new state, and its transform becomes the anchor for ShowLearnedEffect.
        /// </summary>
        private void NodeClicked(string id, eSkillNodeType e)
        {
            if (WgNodes.ContainsKey(id))
            {
                WgNodes[id].ChangeImage(e);
                _currentClickedNode = WgNodes[id].transform;
                WgNodes[id].SetSelectImageColor(e);
            }
        }


        public void SetData(Character data, SkillTreeItem item)
        {
            // Pass-through to the controller; Controller must be assigned first.
            controller.SetData(data, item);
        }

        public void ChangeTree(SkillTreeItem item)
        {
            controller.ChangeTree(item);
        }

        /// <summary>
        /// Adds a wrapper lambda beside this view's own UpdatePoint handler, so a null action is
        /// skipped when the event fires.
        /// </summary>
        public void CurrentExpEvent(System.Action<float> action)
        {
            controller.UpdateCurrentExp += value => action?.Invoke(value);
        }

        public void AddEvent(System.Action<int> action)
        {
            controller.OnSkillPointChanged += action;
        }

        /// <summary>
        /// Clears every OnSkillPointChanged subscriber, not only those added through AddEvent.
        /// </summary>
        public void RemoveEvent()
        {
            if (controller != null)
            {
                controller.OnSkillPointChanged = null;
            }
        }

        /// <summary>
        /// Does nothing unless the source id has a widget. Each affected item that has a widget
        /// gets a boostEffect instance parented to that node, placed at its position and played.
        /// Items without widgets are skipped, and a missing boostEffect ends the method at the
        /// first match.
        /// </summary>
        private void PlayAffectedEffect(string id, List<SkillNodeItem> list)
        {
            if (!WgNodes.ContainsKey(id)) return;

            foreach (var item in list)
            {
                if (WgNodes.ContainsKey(item.Id))
                {
                    var wg  = WgNodes[item.Id];
                    var pos = wg.transform.position;
                    if (boostEffect == null)
                    {
                        return;
                    }

                    var effect = Instantiate(boostEffect, wg.transform, false);
                    effect.SetPosition(pos);
                    effect.Play();
                }
            }
        }

        #region Button

        private void SetConfirmText(string text)
        {
            confirmText.text = text;
        }

        private void ConfirmButtonSelected(bool isSelected)
        {
            confirmSelectImage.gameObject.SetActive(isSelected);
        }

        private void ConfirmClick()
        {
            controller.ConfirmClick();
        }

        /// <summary>
        /// Showing the button also registers it with InputSelectable; hiding only deactivates it.
        /// </summary>
        private void ShowConfirmButton(bool enabled)
        {
            confirm.gameObject.SetActive(enabled);
            if (enabled)
            {
                InputSelectable.SetInputButton(confirm.gameObject);
            }
        }

        private enum UISkillTreeType : int
        {
            None,
            Select,
        }

        private void SetUseNeigongButtonText(string text)
        {
            useNeigongText.text = text;
        }

        private void UseNeigongButtonSelected(bool isSelected)
        {
            useNeigongSelectImage.gameObject.SetActive(isSelected);
        }

        private void UseNeigongButtonClick()
        {
            controller.UseNeigongClick();
        }

        private void ShowUseNeigongButton(bool enabled)
        {
            useNeigong.gameObject.SetActive(enabled);
            if (enabled)
            {
                InputSelectable.SetInputButton(useNeigong.gameObject);
            }
        }

        /// <summary>
        /// When isNotCurrentNeigong is false, this neigong is already in use: the label switches to
        /// the UISkillTreeNodeState2 string and the button is disabled. Otherwise the label reads
        /// the use text and the button is enabled only when canLearn is true. For example, (true,
        /// false) gives a grey, non-interactive use label. The InputNavigation component follows
        /// the same flag, and navigation is reset afterwards.
        /// </summary>
        private void SetUseNiegongButtonState(bool isNotCurrentNeigong, bool canLearn)
        {
            bool isEnableButton = true;
            string targetText = string.Empty;
            if (!isNotCurrentNeigong)
            {
                //已使用內功
                targetText = Game.Data.Get<StringTableItem>("UISkillTreeNodeState2")?.StringValue;
                isEnableButton = false;
            }
            else
            {
                //未使用內功
                targetText = Game.Data.Get<StringTableItem>("UISkillUseNeigongButton")?.StringValue;
                isEnableButton = canLearn;
            }

            useNeigong.Interactable = isEnableButton;
            var inputNavigation = useNeigong.GetComponent<InputNavigation>();
            inputNavigation.enabled = isEnableButton;
            useNeigongText.text = targetText;
            useNeigongText.color = isEnableButton ? Color.white : Color.gray;
            InputSelectable.ResetInputNavations();
        }

        private void TransferExp()
        {
            controller.TransferExp();
        }

        /// <summary>
        /// Moves the effect image onto the last clicked node, shows it and scales it to
        /// learnedEffectEndSize over learnedEffectTime seconds. On completion it hides the image,
        /// parks it at (5000, 5000) and restores unit scale, so the next play starts from scale 1.
        /// </summary>
        private void ShowLearnedEffect()
        {
            learnedEffectImage.transform.position = _currentClickedNode.position;

            var sequence = learnedEffectImage.transform.DOScale(learnedEffectEndSize, learnedEffectTime)
                .OnComplete(() =>
                {
                    learnedEffectImage.gameObject.SetActive(false);
                    learnedEffectImage.transform.position = new Vector3(5000f, 5000f, 0f);
                    learnedEffectImage.transform.localScale = new Vector3(1f, 1f, 1f);
                });
            learnedEffectImage.gameObject.SetActive(true);
            sequence.Play();
        }

        #endregion
    }
}
