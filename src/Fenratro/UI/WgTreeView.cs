/*
 * Scrollable two-level tree list. GenerateTreeView turns each top-level TreeNode and its direct
 * children into WgTreeCell rows under content, numbered in the order they are created. A Scrollbar
 * drives content.anchoredPosition.y, and LateUpdate keeps the bar in step when the content height
 * changes. The mouse wheel moves the bar, and selecting a row nudges the bar by one row height
 * toward it. Selection and press feedback move the shared highlighted and press images.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgTreeView : UIWidget, IScrollHandler
    {
        [SerializeField]
        private GameObject prefab;
        [SerializeField]
        private RectTransform content;
        [SerializeField]
        private float scrollSensitivity;
        [SerializeField]
        private Scrollbar scrollBar;
        [SerializeField]
        private Image press;
        [SerializeField]
        private Image highlighted;

        /// <summary>
        /// Added to each top-level row's confirm event.
        /// </summary>
        public UnityAction ResetInputs;
        
        /// <summary>
        /// This holds every created row, parents and children, in index order, so
        /// cells[currentIndex] is the selected row.
        /// </summary>
        private List<WgTreeCell> cells = new List<WgTreeCell>();
        /// <summary>
        /// This is the content height LateUpdate last handled. It starts at 0, so the first frame
        /// with content runs the update.
        /// </summary>
        private float height;
        private float viewHeigth;
        private float cellheight;
        /// <summary>
        /// -1 means no row has been selected yet.
        /// </summary>
        private int currentIndex = -1;

        public WgTreeCell GetCell(string id)
        {
            // Returns the first row with this ID, or null if none has it.
            return cells.Find(cell => cell.ID == id); ;
        }

        public int CurrentIndex
        {
            get => currentIndex;
            set
            {
                // Setting the same index does nothing, so reselecting a row does not scroll.
                if (value == currentIndex)
                    return;
                currentIndex = value;
                OnCurrentIndexChange();
            }
        }

        protected override void Start()
        {
            scrollBar.onValueChanged.AddListener(BarOnValueChange);

            RectTransform rect = transform as RectTransform;
            // The view and row heights are read once here, so later size changes are not picked
            // up.
            viewHeigth = rect.rect.height;
            RectTransform cell = prefab.transform as RectTransform;
            cellheight = cell.rect.height;
        }

        private WgTreeCell CreateCell(int index, TreeNode node)
        {
            GameObject cellObj = Instantiate(prefab);
            WgTreeCell cell = cellObj.GetComponent<WgTreeCell>();
            cell.SelectEvent.AddListener(() => OnSelect(index, cell));
            cell.DeselectEvent.AddListener(() => OnDeselect(index, cell));
            cell.SetCell(node);
            cell.transform.SetParent(content, false);

            cells.Add(cell);
            return cell;
        }

        public void GenerateTreeView(List<TreeNode> nodes)
        {

            // Indices run across both levels. For example, two roots with 2 and 1 children give
            // root A = 0, its children 1 and 2, root B = 3, and its child 4.
            int index = 0;
            for (int i = 0; i < nodes.Count; i++)
            {
                TreeNode node = nodes[i];
                var mainCell = CreateCell(index, node);
                mainCell.Confrim.DownEvent.AddListener(ResetInputs);
                // Only top-level rows are activated here; child rows keep the active state they
                // were instantiated with.
                mainCell.gameObject.SetActive(true);
                index++;
                mainCell.Childrens = new List<WgTreeCell>();
                for (int j = 0; j < node.Childrens.Count; j++)
                {
                    TreeNode child = node.Childrens[j];
                    var subCell = CreateCell(index, child);
                    // A child's confirm first marks it as the pressed row and then runs its node's
                    // action.
                    subCell.Confrim.DownEvent.AddListener(() => ChildrenOnConfrimDown(subCell));
                    subCell.Confrim.DownEvent.AddListener(child.ConfrimDown);
                    mainCell.Childrens.Add(subCell);
                    index++;
                }
            }
        }

        public void OnSelect(int index, WgTreeCell cell)
        {
            CurrentIndex = index;
            cell.DoSharedImageTransition(highlighted, 0f);
        }

        public void OnDeselect(int index, WgTreeCell cell)
        {
            highlighted.gameObject.SetActive(false);
        }

        /// <summary>
        /// When the content shrinks, the content is pulled down by the amount it shrank, but not
        /// below 0. For example, a height going from 500 to 400 moves y from 150 to 50, or from 80
        /// to 0.
        /// </summary>
        private void LateUpdate()
        {
            if (content.rect.height != height)
            {
                if (content.rect.height < height)
                {
                    float offset = height - content.rect.height;
                    float temp = content.anchoredPosition.y - offset;
                    if (temp <= 0)
                        temp = 0;
                    content.anchoredPosition = new Vector2(content.anchoredPosition.x, temp);
                }

                // If the content fits in the view, the bar is reset and hidden.
                float maxPosition = content.rect.height - viewHeigth;
                if (maxPosition <= 0)
                {
                    scrollBar.value = 0;
                    scrollBar.gameObject.SetActive(false);
                }
                else
                {
                    // For example, y = 50, a content height of 400 and a view height of 300 give a
                    // maximum of 100, so the value is 0.5.
                    scrollBar.value = Mathf.Clamp01(content.anchoredPosition.y / maxPosition);
                    scrollBar.gameObject.SetActive(true);
                }

                height = content.rect.height;
            }
        }

        private void ChildrenOnConfrimDown(WgTreeCell cell)
        {
            // Sets HoldDown on the chosen child and clears it on every other child row, so only
            // one row is shown pressed.
            for (int i = 0; i < cells.Count; i++)
            {
                WgTreeCell cell1 = cells[i];
                for (int j = 0; j < cell1.Childrens.Count; j++)
                {
                    WgTreeCell cell2 = cell1.Childrens[j];
                    bool isPress = cell2 == cell;
                    cell2.HoldDown = isPress;
                }
            }
            cell.DoSharedImageTransition(press, 0f);
        }

        public void OnScroll(PointerEventData data)
        {
            if (!IsActive() || !scrollBar.gameObject.activeSelf)
                return;

            Vector2 delta = data.scrollDelta;
            // Down is positive for scroll events, while in UI system up is positive.
            delta.y *= -1;
            if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                delta.y = delta.x;
            scrollBar.value += delta.y * scrollSensitivity;
        }

        /// <summary>
        /// In content coordinates, pointA is the top of the viewport and pointB is its bottom. A
        /// row above the top moves the bar back by one row, and a row at or below the bottom moves
        /// it forward by one row. For example, a row height of 40 and a scroll range of 200 give a
        /// step of 0.2.
        /// </summary>
        private void OnCurrentIndexChange()
        {
            if (!IsActive() || !scrollBar.gameObject.activeSelf)
                return;

            float cellPosition = (cells[currentIndex].transform as RectTransform).anchoredPosition.y;
            float contentPosition = content.anchoredPosition.y;
            float contentHeight = content.rect.height;

            float pointA = -contentPosition;
            float pointB = -contentPosition - viewHeigth;
            float delta = contentHeight - viewHeigth;
            float barSpeed = 0;

            if (cellPosition > pointA)
                barSpeed = -(cellheight / delta);
            else if (cellPosition <= pointB)
                barSpeed = (cellheight / delta);

            scrollBar.value += barSpeed;
        }

        /// <summary>
        /// Maps the bar value to a content offset. For example, a content height of 600 and a view
        /// height of 400 give a maximum of 200, and a value of 0.25 gives y = 50. When the content
        /// fits, the maximum becomes the current y.
        /// </summary>
        private void BarOnValueChange(float value)
        {
            float maxPosition = content.rect.height - viewHeigth;
            if (maxPosition <= 0)
                maxPosition = content.anchoredPosition.y;
            float delta = Mathf.Abs(maxPosition * value);
            Vector2 temp = content.anchoredPosition;
            temp.y = Mathf.Clamp(delta, 0, maxPosition);
            if (temp != content.anchoredPosition) content.anchoredPosition = temp;
        }

        /// <summary>
        /// Removes the select, deselect and confirm listeners from every row and from each row's
        /// children.
        /// </summary>
        protected override void OnDestroy()
        {
            if (cells == null)
                return;

            for (int i = 0; i < cells.Count; i++)
            {
                WgTreeCell cell1 = cells[i];

                CellsRemoveListeners(cell1);
                for (int j = 0; j < cell1.Childrens.Count; j++)
                {
                    CellsRemoveListeners(cell1.Childrens[j]);
                }
            }
        }

        private void CellsRemoveListeners(WgTreeCell cell)
        {
            cell.SelectEvent.RemoveAllListeners();
            cell.DeselectEvent.RemoveAllListeners();
            cell.Confrim.DownEvent.RemoveAllListeners();
        }
    }

    /// <summary>
    /// Data for one tree row. Rank sets the indent, and ConfrimDown runs when a child row is
    /// confirmed. The constructor creates an empty Childrens list, so GenerateTreeView can loop
    /// over it without a null check.
    /// </summary>
    public class TreeNode
    {
        public TreeNode()
        {
            Childrens = new List<TreeNode>();
        }

        public string ID { get; set; }
        public int Rank { get; set; }
        public string Name { get; set; }
        public Sprite Sprite { get; set; }
        public UnityAction ConfrimDown { get; set; }
        public List<TreeNode> Childrens { get; set; }
    }
}
