/*
 * Shows one talent tree as a graph of node and edge widgets driven by a WgTalentTreeController.
 * Assigning Controller subscribes this tree's handlers to the controller's events, and Start asks
 * the controller to load the tree for currentTreeType. The controller then calls back to create
 * nodes and edges, change their images, update the point count, show the confirm button and tip,
 * and play the learn effect. Clicks and selection on nodes and the confirm button are forwarded to
 * the controller. OnClose unsubscribes the handlers, and OnDestroy also removes this view from the
 * controller.
 */
using DG.Tweening;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Data.Graph;
using Fenratro.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgTalentTree : WgTree
    {
        private WgTalentTreeController controller;
        private enum UITalentType
        {
            None,
            Select
        }

        [SerializeField]
        [DisplayName("小的感悟點")]
        private GameObject subPointPrefab;

        [SerializeField]
        private WgTreeTip treeTip;

        [SerializeField]
        private TreeScrollRect scrollRect;

        [SerializeField]
        private Image learnEffectImage;

        [SerializeField]
        private WgButton confirmButton;
        [SerializeField]
        private Image confirmButtonSelectImage;
        [SerializeField]
        private Text confirmButtonText;

        [SerializeField]
        private Image copperPersonImage;

        [SerializeField]
        private List<Sprite> personImageList;

        private float spacing = 0;

        private RectTransform thisRect;

        private float screenSize;

        /// <summary>
        /// Selects which tree Start loads and which sprite of personImageList is shown, so the list
        /// must hold an entry at this enum value's index.
        /// </summary>
        public TalentType currentTreeType;

        /// <summary>
        /// Set by a node's select event and cleared on deselect.
        /// </summary>
        private WgTalentNode current;

        public override Controller<Character> Controller
        {
            get
            {
                return controller;
            }
            set
            {
                // Handlers are removed from the old controller before the new one is attached, so
                // swapping controllers does not leave the tree subscribed twice.
                if (controller != null)
                {
                    OnClose();
                }

                // A controller of any other type becomes null here, and nothing is subscribed.
                controller = value as WgTalentTreeController;
                if (controller != null)
                {
                    controller.CreateNode += CreateWgNode;
                    controller.CreateEdge += CreateWgEdge;
                    controller.NodeClicked += WgNodeType;
                    controller.EdgeChangeOpen += WgEdgeChange;
                    controller.UpdateCurrentExp += UpdatePoint;
                    controller.ShowConfirmButton += ShowConfrimButton;
                    controller.ShowTalentTip += treeTip.ShowTip;
                    controller.HideTip += treeTip.Hide;
                    controller.UpdateTipPos += treeTip.UpdatePos;
                    controller.LearnNode += LearnNode;
                }
            }
        }

        public override void SetData(Character data)
        {
            // Requires Controller to be set; the character goes straight to the controller.
            controller.ChangeData(data);
        }

        protected override void Awake()
        {
            base.Awake();
            thisRect = GetComponent<RectTransform>();
            screenSize = Screen.height * (1f / 1080f);
            // The button label comes from the UITalentConfirmButton string table entry.
            var str = Game.Data.Get<StringTableItem>("UITalentConfirmButton").StringValue;
            SetConfirmButtonText(str);
            // The highlight image follows the button's selection state.
            confirmButton.SelectEvent.AddListener(() =>
            {
                ShowSelectImage(true);
            });
            confirmButton.DeselectEvent.AddListener(() =>
            {
                ShowSelectImage(false);
            });
            confirmButton.Confrim.DownEvent.AddListener(ConfirmClick);
        }

        private void OnClose()
        {
            if (controller == null)
            {
                return;
            }
            controller.CreateNode -= CreateWgNode;
            controller.CreateEdge -= CreateWgEdge;
            controller.NodeClicked -= WgNodeType;
            controller.EdgeChangeOpen -= WgEdgeChange;
            controller.UpdateCurrentExp -= UpdatePoint;
            controller.ShowConfirmButton -= ShowConfrimButton;
            controller.ShowTalentTip -= treeTip.ShowTip;
            controller.HideTip -= treeTip.Hide;
            controller.UpdateTipPos -= treeTip.UpdatePos;
            controller.LearnNode -= LearnNode;
        }

        protected override void OnDestroy()
        {
            OnClose();
            controller.RemoveView(this);
        }

        protected override void Start()
        {
            // The confirm button starts hidden until the controller raises ShowConfirmButton.
            ShowConfrimButton(false);

            // Controller must be assigned before Start, because the tree is loaded through it.
            controller.LoadTalentTree(currentTreeType);
            copperPersonImage.sprite = personImageList[(int)currentTreeType];

            // The templates are hidden only after loading, so clones made before this line copy
            // the templates' active state at that moment.
            wgNodePrefab.gameObject.SetActive(false);
            subPointPrefab.gameObject.SetActive(false);
        }

        private void CreateWgNode(TalentNode node, Sprite sprite, bool isMainPoint)
        {
            // Nodes are keyed by id, so a repeated CreateNode for the same id is ignored.
            if (WgNodes.ContainsKey(node.Id))
            {
                return;
            }

            WgTalentNode wgNode = null;
            // Main points use wgNodePrefab; other points use subPointPrefab.
            if (isMainPoint)
            {
                wgNode = CreateUIWidget<WgTalentNode>(nodeLayer, wgNodePrefab, node.Id, node.Postion);
            }
            else
            {
                wgNode = CreateUIWidget<WgTalentNode>(nodeLayer, subPointPrefab, node.Id, node.Postion);
            }
            WgNodes.Add(node.Id, wgNode);
            wgNode.SetIcon(sprite);
            var objectPos = wgNode.GetComponent<RectTransform>();

            // Each listener captures this node's data, so clicks and selection report the right
            // TalentNode to the controller. Selection also passes the widget's RectTransform along
            // with it.
            wgNode.Confrim.DownEvent.AddListener(() =>
            {
                controller.NodeClick(node);
            });
            wgNode.SelectEvent.AddListener(() =>
            {
                current = wgNode;
                controller.OnSelectNode(objectPos, node);
            });
            wgNode.DeselectEvent.AddListener(() =>
            {
                controller.OnDeselectNode();
                current = null;
            });

            // Adds the widget to InputSelectable, as ShowConfrimButton does for the confirm
            // button.
            InputSelectable.SetInputButton(wgNode);
        }

        private bool CheckNodeOverView(List<System.Func<bool>> list)
        {
            return list.Exists(func => func());
        }

        private void CreateWgEdge(string id, Vector3 source, Vector3 target, bool isShowArrow)
        {
            // Edges are created at the origin of edgeLayer; Calculate then moves and turns each
            // one between its two points.
            var temp = CreateUIWidget<WgTalentEdge>(edgeLayer, wgEdgePrefab, id, Vector3.zero);
            // Dictionary.Add throws if an edge with this id already exists.
            WgEdges.Add(id, temp);
            // nodeSize must be set before Calculate because it is subtracted at both ends. With
            // spacing at 0 it is 0, so the edge spans the full distance.
            temp.nodeSize = wgNodePrefab.GetComponent<RectTransform>().sizeDelta.x * spacing;
            temp.Calculate(source, target);
            temp.ShowArrow(isShowArrow);
        }

        public void OnKeyDown(InputEventArgs e)
        {
            Key key = e.Key;

            // Cancel only unsubscribes from the controller; nothing here hides the tree.
            if (key == Key.Cancel)
            {
                OnClose();
            }
        }

        public void OnKeyHeld(InputEventArgs e)
        {
            OnKeyDown(e);
        }

        private void ShowSelectImage(bool enabled)
        {
            confirmButtonSelectImage.gameObject.SetActive(enabled);
        }

        private void ShowConfrimButton(bool enabled)
        {
            confirmButton.gameObject.SetActive(enabled);
            if (enabled)
            {
                // The confirm button is added to InputSelectable when shown; hiding it does not
                // remove it here.
                InputSelectable.SetInputButton(confirmButton.gameObject);
            }
        }

        private void SetConfirmButtonText(string text)
        {
            confirmButtonText.text = text;
        }

        private void ConfirmClick()
        {
            controller.ConfirmClick();
        }

        private void LearnNode(string id)
        {
            // Unknown ids are ignored.
            if (WgNodes.ContainsKey(id))
            {
                // The shared effect image is reset to the node's position, full scale and 0.67
                // alpha, so every learn starts from the same look.
                learnEffectImage.transform.position = WgNodes[id].transform.position;
                learnEffectImage.transform.localScale = Vector3.one;
                learnEffectImage.color = new Color(1, 1, 1, 0.67f);
                learnEffectImage.gameObject.SetActive(true);
                Sequence seq = DOTween.Sequence().SetAutoKill(true).OnComplete(() =>
                {
                    learnEffectImage.gameObject.SetActive(false);
                    learnEffectImage.transform.localScale = Vector3.one;
                    learnEffectImage.color = new Color(1, 1, 1, 0.67f);
                });
                Tweener scaleTween = learnEffectImage.transform.DOScale(2.2f, 1f);
                Tweener fadeTween = learnEffectImage.DOFade(0, 1f);
                // Append followed by Join runs the scale to 2.2 and the fade to 0 together over
                // one second. On completion the image is hidden and reset.
                seq.Append(scaleTween);
                seq.Join(fadeTween);
                seq.Play();

                // After 0.3 seconds, while the effect is still playing, the node switches to its
                // Clicked image.
                new Timer(0.3f, () =>
                {
                    WgNodes[id].ChangeImage(eSkillNodeType.Clicked);
                }).Start();
            }
        }
    }
}
