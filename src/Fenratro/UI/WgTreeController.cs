/*
 * Holds a Character's skill-tree graph and turns node state changes into events for the view.
 * Subclasses build Graph in Initialize and decide each node's state in CheckNodeType, while a view
 * subscribes to the public Actions. After a node changes, AdjacentUpdata refreshes its incoming
 * edges and recomputes each child's state. InEvent recomputes each parent and its edge, and every
 * recomputed node is announced through NodeClicked.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Fenratro.Data.Graph;
using Fenratro.Utility;
using Fenratro.Data;


namespace Fenratro.UI
{
    public abstract class WgTreeController<T> : NotifyPropertyChangedController<Character>
    where T : BaseNode
    {
        public Action<int> UpdateCurrentExp;
        public Action<string, eSkillNodeType> NodeClicked;
        public Action<string, bool> EdgeChangeOpen;

        public Action<bool> ShowConfirmButton;
        public Action<RectTransform, T> ShowTip;

        public Action HideTip;

        /// <summary>
        /// Assigned by subclasses; the edge and node queries below read it directly.
        /// </summary>
        public GameBidirectionalTree<T> Graph
        {
            get;
            protected set;
        }

        public WgTreeController(Character model) : base(model)
        {

        }

        public abstract void NodeClick(T node);

        protected abstract eSkillNodeType CheckNodeType(T node);

        /// <summary>
        /// ToList copies the edges so callers can loop while node states change.
        /// </summary>
        public List<TreeEdge<T>> GetInEdges(T node)
        {
            return Graph.InEdges(node).ToList();
        }
        public List<TreeEdge<T>> GetOutEdges(T node)
        {
            return Graph.OutEdges(node).ToList();
        }

        public abstract void Initialize();

        protected virtual bool CheckCondition(T node)
        {
            return false;
        }

        public virtual void OnSelectNode(RectTransform transform, T node)
        {
            ShowTip?.Invoke(transform, node);
        }
        public virtual void OnDeselectNode()
        {
            HideTip?.Invoke();
        }

        protected virtual void UpdateEdge(TreeEdge<T> edge)
        {
            // An edge counts as open only when both ends are Clicked; a Clicked source with a
            // target in any other state reports false.
            var isOpen = edge.Target.CurrentState == eSkillNodeType.Clicked &&
                         edge.Source.CurrentState == eSkillNodeType.Clicked;
            EdgeChangeOpen?.Invoke(edge.Id, isOpen);
        }

        /// <summary> 更新點擊節點相通的連接 </summary>
        protected virtual void AdjacentUpdata(T node)
        {
            GetInEdges(node).ForEach(item =>
            {
                UpdateEdge(item);
            });
            foreach (var point in GetOutEdges(node))//從點擊的節點判斷可往下擴散的節點
            {
                // Only the children are recomputed here; the parents stay as they were.
                point.Target.CurrentState = CheckNodeType(point.Target);
                NodeClicked?.Invoke(point.Target.Id, point.Target.CurrentState);
            }
        }

        /// <summary> 設置點擊節點的所有可能性，如果未滿足條件則回復成考慮 </summary>
        protected void InEvent(T node)
        {
            foreach (var point in GetInEdges(node))
            {
                point.Source.CurrentState = CheckNodeType(point.Source);
                UpdateEdge(point);
                NodeClicked?.Invoke(point.Source.Id, point.Source.CurrentState);
            }
        }

        protected T GetNode(string id)
        {
            // Linear scan over all vertices, returning the first id match or null when none
            // exists.
            var Node = Graph.Vertices.Where(x => x.Id == id);
            if (Node == null)
            {
                return null;
            }
            return Node.FirstOrDefault();
        }
        /// <summary>
        /// Accepts every node unless a subclass overrides it.
        /// </summary>
        protected virtual bool CheckNodeCondition(T node) => true;
    }
}
