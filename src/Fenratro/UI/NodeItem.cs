/*
 * An abstract controller that sits between a GameBidirectionalTree graph of BaseNode vertices and
 * an editor view, and passes graph changes to the view through public Action callbacks. A subclass
 * must assign Graph before GraphInit runs. GraphInit then subscribes to the graph's events: an
 * added vertex raises CreateNode with the default sprite, and a removed vertex or edge raises
 * NodeRemoved or EdgeRemoved with its id. Editing calls such as click, drag, connect and delete
 * find nodes by id and change the graph, and the graph's events carry those changes on to the
 * view. SoueceChange and TargetChange turn a "Postion" change on either end of an edge into an
 * EdgeCalculate call that carries both endpoint positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using UnityEngine;
using Fenratro.Data;
using Fenratro.Data.Graph;

namespace Fenratro.UI
{
    /// <summary>
    /// NodeItem here is a type parameter constrained to Item, not a concrete class, and T is the
    /// vertex type stored in Graph.
    /// </summary>
    public abstract class TreeEditorController<NodeItem, T> where NodeItem : Item where T : BaseNode
    {
        /// <summary>
        /// These callbacks are null until the view assigns them, and the handlers in GraphInit
        /// check for null first, so an unassigned callback is simply skipped.
        /// </summary>
        public Action<NodeItem> CreateItem;
        public Action<string> NodeRemoved;
        public Action<string> EdgeRemoved;
        public Action<string, Vector3, Vector3> EdgeCalculate;
        public Action<T, Sprite> CreateNode;
        public Action<TreeEdge<T>, bool> CreateEdge;
        public Action<string, string> UpdateTip;
        public Action<T> UpdateNode;
        public GameBidirectionalTree<T> Graph { get; protected set; }

        protected Dictionary<string, Sprite> sprites;
        protected Dictionary<string, NodeItem> itemList;
        protected Action<NodeItem> openEditor;

        protected Sprite defSprite;

        // Editor
        protected T currentNode;

        public TreeEditorController(Action<NodeItem> openEditor, Sprite sprite)
        {
            defSprite = sprite;
            this.openEditor = openEditor;
        }

        /// <summary>
        /// Graph must already be set, or the first subscription throws; each call adds another set
        /// of handlers, so calling it twice makes every view callback fire twice.
        /// </summary>
        public virtual void GraphInit()
        {
            Graph.VertexAdded += node =>
            {
                if (CreateNode != null)
                {
                    CreateNode(node, defSprite);
                }
            };
            // Edge additions go to the overridable EdgeAdded, which does nothing in this base
            // class.
            Graph.EdgeAdded += EdgeAdded;
            Graph.VertexRemoved += node =>
            {
                if (NodeRemoved != null)
                {
                    NodeRemoved(node.Id);
                }
            };
            Graph.EdgeRemoved += edge =>
            {
                if (EdgeRemoved != null)
                {
                    EdgeRemoved(edge.Id);
                }
            };
        }

        public virtual void LoadGraph(string treeID)
        {

        }

        protected virtual void EdgeAdded(TreeEdge<T> item)
        {

        }

        /// <summary>
        /// Runs when the edge's source node changes: it pairs the source's new position with the
        /// target's current position, and only when the property name is exactly "Postion".
        /// </summary>
        protected virtual void SoueceChange(TreeEdge<T> edge, object obj, PropertyChangedEventArgs e)
        {
            if (obj is T node)
            {
                if (e.PropertyName == "Postion")
                {
                    if (EdgeCalculate != null)
                    {
                        EdgeCalculate(edge.Id, node.Postion, edge.Target.Postion);
                    }
                }
            }
        }

        /// <summary>
        /// The mirror of SoueceChange: the target's new position is paired with the source's
        /// current position.
        /// </summary>
        protected virtual void TargetChange(TreeEdge<T> edge, object obj, PropertyChangedEventArgs e)
        {
            if (obj is T node)
            {
                if (e.PropertyName == "Postion")
                {
                    if (EdgeCalculate != null)
                    {
                        EdgeCalculate(edge.Id, edge.Source.Postion, node.Postion);
                    }
                }
            }
        }

        public virtual bool NodeEnter(string id)
        {
            return false;
        }

        /// <summary>
        /// A linear scan over all vertices that returns null when no id matches, so callers must
        /// handle an unknown id.
        /// </summary>
        protected T GetNode(string id)
        {
            return Graph.Vertices.Where(x => x.Id.Equals(id)).FirstOrDefault();
        }

        public virtual void SaveData()
        {
        }

        /// <summary>
        /// Returns the first free numbered id in sorted order. For example, with "Node000",
        /// "Node001" and "Node003", the index moves to 1 and then to 2, "Node003" does not start
        /// with "Node002", so the result is "Node002".
        /// </summary>
        protected string CreateNodeNewID(string Basename)
        {
            int idx = 0;
            string temp = Basename + idx.ToString("000");
            List<T> list = Graph.Vertices.ToList();
            // Sorting lets the expected suffixes come up in order, because the index only moves
            // forward when the next expected id is found.
            list.Sort((x, y) =>
            {
                return x.Id.CompareTo(y.Id);
            });
            foreach (var item in list)
            {
                temp = Basename + idx.ToString("000");
                if (item.Id.StartsWith(temp))
                    idx++;
            }
            return Basename + idx.ToString("000");

        }

        public virtual void NodeOnClick(string id)
        {
            currentNode = GetNode(id);
        }

        /// <summary>
        /// An empty nodeId moves currentNode, which only NodeOnClick sets, so a node must have been
        /// clicked first.
        /// </summary>
        public virtual void NodeDrag(Vector3 pos, string nodeId = "")
        {
            if (string.IsNullOrEmpty(nodeId))
                currentNode.Postion = pos;
            else
                GetNode(nodeId).Postion = pos;
        }

        /// <summary>
        /// The edge is dropped silently if either id is unknown or if an edge with the same Id
        /// already exists.
        /// </summary>
        public virtual void CreateEdgeNode(string sourse, string target)
        {
            var sNode = GetNode(sourse);
            var tNode = GetNode(target);
            if (sNode == null || tNode == null)
            {
                return;
            }
            var edge = new TreeEdge<T>(sNode, tNode);
            if (Graph.Edges.ToList().Exists(x => x.Id == edge.Id))
            {
                return;
            }
            Graph.AddEdge(edge);
        }

        public virtual void DeleteNode(string id)
        {
            var node = GetNode(id);
            // The edge lists are copied with ToList before removal so that the loop does not
            // enumerate a collection it is changing; all edges go before the vertex itself is
            // removed.
            foreach (var item in Graph.InEdges(node).ToList())
            {
                Graph.RemoveEdge(item);
            }
            foreach (var item in Graph.OutEdges(node).ToList())
            {
                Graph.RemoveEdge(item);
            }
            Graph.RemoveVertex(node);
        }

        /// <summary>
        /// An unknown id is ignored.
        /// </summary>
        public virtual void DeleteEdge(string id)
        {
            var edge = Graph.Edges.Where(x => x.Id == id).FirstOrDefault();
            if (edge != null)
            {
                Graph.RemoveEdge(edge);
            }
        }
    }
}
