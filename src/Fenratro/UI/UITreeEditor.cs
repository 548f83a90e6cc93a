/*
 * Provides the shared pointer handling for a tree editor built on Unity UI. Pressing and dragging
 * on the editor's own object draws a selection rectangle. Releasing picks up the nodes inside it
 * by reparenting them under that rectangle, and the rectangle can then be dragged. Pressing a node
 * selects and drags it. Hovering another node meanwhile previews an edge, which on release becomes
 * a create request. Widgets live in two dictionaries keyed by id, and each id is also the
 * GameObject name, so the handlers pass go.name to the empty virtual Controller hooks that
 * subclasses override.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Fenratro.Data;
using Fenratro.Data.Graph;


namespace Fenratro.UI
{
    /// <summary>
    /// Generic over the node and edge widget types so the dictionaries and WillEdge are typed for
    /// the subclass; the three pointer interfaces fire for the GameObject this component sits on.
    /// </summary>
    public abstract class UITreeEditor<IWgNode, IWgEdge> : UIBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
    where IWgNode : WgTreeNode
    where IWgEdge : WgTreeEdge
    {

        [SerializeField]
        protected GameObject WgNode_Active;
        [SerializeField]
        protected GameObject WgNode_Passive;
        [SerializeField]
        protected GameObject WgNode_PropertyAdd;
        [SerializeField]
        protected GameObject WgNode;
        [SerializeField]
        protected GameObject WgEdge;
        [SerializeField]
        protected GameObject ItemGameObject;
        [SerializeField]
        protected RectTransform dataLayer;
        [SerializeField]
        protected RectTransform nodeLayer;
        [SerializeField]
        protected RectTransform edgeLayer;
        [SerializeField]
        protected Transform stringTableListLayer;
        [SerializeField]
        protected Button buttonCreateNode;
        [SerializeField]
        protected Button buttonSave;
        [SerializeField]
        protected Text textID;
        [SerializeField]
        protected Sprite defSprite;
        /// <summary>
        /// Longest allowed preview edge, measured by WillEdge.CalculateDis; once a drag stretches
        /// the preview past it, NodeOnDrag drops the pending source.
        /// </summary>
        [SerializeField, Range(0f, 1000f), Header("斷掉的長度")]
        protected float dis = 1000f;

        [SerializeField]
        protected Transform itemContent;
        [SerializeField]
        protected WgTreeTip tip;

        /// <summary>
        /// One preview edge reused for every drag, shown while a source is pending and hidden when
        /// NodeOnPointUp turns it into a create request or NodeOnDrag cancels it for length.
        /// </summary>
        [SerializeField]
        protected IWgEdge WillEdge;

        [SerializeField]
        protected GameObject selectEffect;

        /// <summary>
        /// Keyed by id, which CreateUIWidget also writes as the GameObject name; this class never
        /// creates the dictionary, so a subclass must assign it before selection or deletion runs.
        /// </summary>
        protected Dictionary<string, IWgNode> WgNodes;

        protected Dictionary<string, IWgEdge> WgEdges;

        [SerializeField]
        protected Image selectImage;

        /// <summary>
        /// Screen position where the background press began; OnDrag spans the rectangle from here
        /// to the current pointer.
        /// </summary>
        protected Vector2 selectStartPoint;

        /// <summary>
        /// Nodes currently reparented under selectImage; ResetSelectNodes or the rectangle's
        /// PointerUp listener returns them to nodeLayer.
        /// </summary>
        protected List<IWgNode> selectNodes = new List<IWgNode>();

        /// <summary>
        /// True from NodePointDown until NodeOnPointUp; NodeEnter uses it to tell a plain hover
        /// from choosing an edge source.
        /// </summary>
        protected bool isDragging;

        /// <summary>
        /// Last pressed node or edge object; NodeOnDrag moves it and NodeOnPointUp uses it as the
        /// new edge's target.
        /// </summary>
        protected GameObject selectNode;


        /// <summary>
        /// Node hovered during a node drag, which becomes the source of the edge created on
        /// release.
        /// </summary>
        protected GameObject WillCreateEgeSouce;

        protected override void Awake()
        {
            // Reuses an EventTrigger already on the rectangle or adds one, so the listeners below
            // attach either way.
            var eventTrigger = selectImage.GetComponent<EventTrigger>()
                ?? selectImage.gameObject.AddComponent<EventTrigger>();
            EventTriggerAddListener(eventTrigger, EventTriggerType.Drag, eventData =>
            {
                if ((eventData as PointerEventData).button != PointerEventData.InputButton.Left)
                {
                    return;
                }
                selectImage.GetComponent<RectTransform>().pivot.Set(0, 0);
                // Moving the rectangle carries the nodes parented under it.
                selectImage.transform.position = Input.mousePosition;
            });
            EventTriggerAddListener(eventTrigger, EventTriggerType.PointerUp, eventData =>
            {
                if ((eventData as PointerEventData).button != PointerEventData.InputButton.Left)
                {
                    return;
                }
                // Reparenting comes before reading localPosition so each reported position is in
                // nodeLayer's space, with the node name as id.
                foreach (var item in selectNodes)
                {
                    item.transform.SetParent(nodeLayer);
                    item.transform.SetAsFirstSibling();
                    ControllerNodeDrag(item.transform.localPosition, item.name);
                }
                // Emptying the group and collapsing the rectangle lets the next background press
                // start fresh.
                selectNodes.Clear();
                selectImage.rectTransform.sizeDelta = new Vector2(0, 0);
            });
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            // A new background press first drops any earlier group.
            ResetSelectNodes();
            selectStartPoint = eventData.position;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            var center = new Vector2(selectImage.transform.position.x, selectImage.transform.position.y);
            // OnDrag placed the rectangle at the midpoint of the drag, so centre minus half its
            // size is the lower-left corner: start (100,100) and pointer (300,200) give centre
            // (200,150), size (200,100) and corner (100,100).
            var corner = new Vector2(center.x - selectImage.rectTransform.sizeDelta.x * 0.5f,
                center.y - selectImage.rectTransform.sizeDelta.y * 0.5f);

            // Parenting the chosen nodes to the rectangle lets one drag of the rectangle move them
            // together.
            var list = SelectMutliNode(center, corner);
            foreach (var item in list)
            {
                item.transform.SetParent(selectImage.transform);
                selectNodes.Add(item);
            }
        }

        /// <summary>
        /// Width and height here are the half extents from centre to corner; a node is kept when
        /// its position lies within both, edges included. With centre (200,150) and half extents
        /// 100 and 50, a node at (290,190) gives 90 and 40 and is kept.
        /// </summary>
        private List<IWgNode> SelectMutliNode(Vector2 center, Vector2 corner)
        {
            var list = new List<IWgNode>();
            float width = Mathf.Abs(center.x - corner.x);
            float height = Mathf.Abs(center.y - corner.y);
            foreach (var item in WgNodes.Values)
            {
                if (Mathf.Abs(center.x - item.transform.position.x) > width)
                {
                    continue;
                }
                if (Mathf.Abs(center.y - item.transform.position.y) > height)
                {
                    continue;
                }
                list.Add(item);
            }
            return list;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            // A background drag ends any single-node selection.
            if (selectNode != null)
            {
                selectNode = null;
            }
            // Parks the selection effect at a fixed position instead of deactivating it;
            // NodePointDown and EdgeOnPointClick move it back onto a clicked object.
            selectEffect.transform.position = new Vector3(10000, 10000, 0);
            var width = Mathf.Abs(selectStartPoint.x - eventData.position.x);
            var height = Mathf.Abs(selectStartPoint.y - eventData.position.y);
            // Centring on the midpoint with absolute extents keeps the size positive whichever way
            // the pointer moves.
            selectImage.transform.position = (selectStartPoint + eventData.position) * 0.5f;
            selectImage.rectTransform.sizeDelta = new Vector2(width, height);
        }

        protected void ResetSelectNodes()
        {
            foreach (var item in selectNodes)
            {
                item.transform.SetParent(nodeLayer);
                item.transform.SetAsFirstSibling();
            }
            selectNodes.Clear();
            selectImage.rectTransform.sizeDelta = new Vector2(0, 0);
        }

        /// <summary>
        /// Ids not in WgEdges are ignored.
        /// </summary>
        protected void EdgeCalculate(string Id, Vector3 source, Vector3 target)
        {
            if (WgEdges.ContainsKey(Id))
            {
                WgEdges[Id].Calculate(source, target);
            }
        }


        protected virtual void Update()
        {
            // Polled every frame; what gets deleted is left to OnDeleteKeyDown in the subclass.
            if (Input.GetKeyDown(KeyCode.Delete))
            {
                OnDeleteKeyDown();
            }
        }

        protected virtual void OnDeleteKeyDown()
        {

        }

        /// <summary>
        /// Removes the entry before destroying its object, and hides the tip even when the id is
        /// unknown.
        /// </summary>
        protected void DeleteNode(string id)
        {
            IWgNode WgNode = null;
            if (WgNodes.ContainsKey(id))
            {
                WgNode = WgNodes[id];
                WgNodes.Remove(id);
            }
            if (WgNode != null)
                UnityEngine.Object.Destroy(WgNode.gameObject);
            tip.gameObject.SetActive(false);
        }

        /// <summary>
        /// Unknown ids do nothing; the object is destroyed at once rather than at the end of the
        /// frame.
        /// </summary>
        protected void DeleteEdge(string id)
        {
            IWgEdge WgEdge = null;
            if (WgEdges.ContainsKey(id))
            {
                WgEdge = WgEdges[id];
                WgEdges.Remove(id);
            }
            if (WgEdge != null)
                UnityEngine.Object.DestroyImmediate(WgEdge.gameObject);
        }

        /// <summary>
        /// Each call appends a new Entry, so registering the same type twice runs both callbacks.
        /// </summary>
        protected void EventTriggerAddListener(EventTrigger eventTrigger, EventTriggerType type,
        UnityEngine.Events.UnityAction<BaseEventData> callBack)
        {
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = type;
            entry.callback.AddListener(callBack);
            eventTrigger.triggers.Add(entry);
        }

        /// <summary> 創建Widget</summary>
        /// <param name="parent">哪一個父物件</param>
        /// <param name="prefab">物件</param>
        /// <param name="WgList">控件列表</param>
        /// <param name="id">id</param>
        /// <param name="pos">位置</param>
        /// <typeparam name="T">所需要取得的腳本類別</typeparam>
        protected T CreateUIWidget<T>(RectTransform parent, GameObject prefab, Dictionary<string, T> WgList, string id, Vector3 pos)
        {
            var obj = UnityEngine.Object.Instantiate<GameObject>(prefab);
            obj.transform.parent = parent;
            obj.transform.SetAsFirstSibling();
            obj.transform.localPosition = pos;
            obj.transform.localScale = Vector3.one;
            // The name doubles as the id the pointer handlers read back from go.name.
            obj.transform.name = id;
            var newWgNode = obj.GetComponent<T>();
            // Dictionary.Add throws on an id already present.
            WgList.Add(id, newWgNode);
            return newWgNode;
        }

        protected virtual void ControllerCreateEdge(string source, string target)
        {

        }

        /// <summary>
        /// NodeOnDrag calls this without an id, while the rectangle's release passes each node's
        /// name.
        /// </summary>
        protected virtual void ControllerNodeDrag(Vector3 pos, string id = "")
        {

        }

        /// <summary>
        /// NodeEnter discards the returned value.
        /// </summary>
        protected virtual bool ControllerNodeEnter(string nodeID)
        {
            return false;
        }

        protected virtual void ControllerNodeOnClick(string id)
        {

        }

        /// <summary>
        /// Moves the pressed node to the mouse and reports its position. If a source is pending, it
        /// then stretches the preview edge from that source to the node, cancelling it once the
        /// length passes dis.
        /// </summary>
        protected virtual void NodeOnDrag()
        {
            selectNode.GetComponent<RectTransform>().pivot.Set(0, 0);
            selectNode.transform.position = Input.mousePosition;
            ControllerNodeDrag(selectNode.transform.localPosition);
            //如果不在節點上拖曳
            if (WillCreateEgeSouce == null)
            {
                return;
            }
            if (!WillEdge.gameObject.activeSelf)
            {
                WillEdge.gameObject.SetActive(true);
            }
            WillEdge.Calculate(WillCreateEgeSouce.transform.localPosition, selectNode.transform.localPosition);
            if (WillEdge.CalculateDis(WillCreateEgeSouce.transform.localPosition, selectNode.transform.localPosition) > dis)
            {
                WillCreateEgeSouce = null;
                WillEdge.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Without a drag, a hover goes to ControllerNodeEnter; during a drag, any other node
        /// entered becomes the pending edge source.
        /// </summary>
        protected virtual void NodeEnter(GameObject go)
        {
            if (!isDragging)
            {
                ControllerNodeEnter(go.name);
                return;
            }
            // Stops a node from becoming the source of an edge to itself.
            if (selectNode == go)
            {
                return;
            }
            WillCreateEgeSouce = go;
        }

        protected virtual void NodeOnPointUp()
        {
            isDragging = false;
            if (WillCreateEgeSouce == null)
            {
                return;
            }
            // Hovered node is the source and the dragged node the target.
            ControllerCreateEdge(WillCreateEgeSouce.name, selectNode.name);
            WillEdge.gameObject.SetActive(false);
            WillCreateEgeSouce = null;
        }
        protected virtual void NodePointDown(GameObject go)
        {
            // Clearing the group first keeps a rectangle selection from staying attached while a
            // single node is dragged.
            ResetSelectNodes();
            isDragging = true;
            selectNode = go;
            selectNode.transform.SetAsFirstSibling();
            //選取特效匡
            selectEffect.transform.position = go.transform.position;
            selectEffect.transform.localScale = Vector3.one;
            ControllerNodeOnClick(selectNode.name);
        }


        protected virtual void EdgeOnPointClick(GameObject go)
        {
            ResetSelectNodes();
            selectNode = go;
            selectEffect.transform.position = selectNode.transform.position;
            // Unlike a node press, this leaves isDragging unchanged.
            if (dataLayer.gameObject.activeSelf)
            {
                dataLayer.gameObject.SetActive(false);
            }
        }



    }
}
