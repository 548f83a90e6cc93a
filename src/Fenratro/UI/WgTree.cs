/*
 * Abstract base for tree views built from node and edge widgets held in two dictionaries keyed by
 * id. Subclasses create widgets with CreateUIWidget and update them by id through WgNodeType and
 * WgEdgeChange, which ignore ids that were never added. UpdatePoint writes a point count to
 * textPoint.
 */
using Fenratro.Data;
using Fenratro.Data.Graph;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public abstract class WgTree : UIBlock, IView<Character>
    {
        [SerializeField]
        protected RectTransform nodeLayer;

        [SerializeField]
        protected RectTransform edgeLayer;

        [SerializeField]
        protected GameObject wgNodePrefab;

        [SerializeField]
        protected GameObject wgEdgePrefab;

        [SerializeField]
        private Text textPoint;

        public virtual Controller<Character> Controller { get; set; }

        protected Dictionary<string, WgTreeNode> WgNodes { get; set; } = new Dictionary<string, WgTreeNode>();

        protected Dictionary<string, WgTreeEdge> WgEdges { get; set; } = new Dictionary<string, WgTreeEdge>();

        public virtual void SetData(Character data)
        {
        }

        public virtual void UpdateView(Character model)
        {
        }

        protected virtual void WgNodeType(string id, eSkillNodeType eType)
        {
            if (WgNodes.ContainsKey(id))
            {
                WgNodes[id].ChangeImage(eType);
            }
        }

        protected virtual void WgEdgeChange(string id, bool isShow)
        {
            if (WgEdges.ContainsKey(id))
            {
                WgEdges[id].ChangeOpen(isShow);
            }
        }

        /// <summary>
        /// Instantiates the prefab under parent while keeping its local values. It then sets the
        /// local position, unit scale and the id as the object name. GetComponent returns null if
        /// the prefab lacks T.
        /// </summary>
        protected T CreateUIWidget<T>(RectTransform parent, GameObject prefab, string id, Vector3 pos)
        {
            var obj = Instantiate(prefab);
            obj.transform.SetParent(parent, false);
            obj.transform.localPosition = pos;
            obj.transform.localScale = Vector3.one;
            obj.transform.name = id;
            return obj.GetComponent<T>();
        }

        protected void UpdatePoint(int points)
        {
            textPoint.text = points.ToString();
        }

        protected virtual bool ControllNodeEnter(RectTransform id)
        {
            // The default lets every node through; subclasses may override it.
            return true;
        }
    }
}
