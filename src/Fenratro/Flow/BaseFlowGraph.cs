/*
 * Holds a flow graph: one output node tree plus a name-keyed table of variable nodes. Assigning
 * Output flattens the tree into a node list and binds each node to this graph through
 * OnAfterDeserialize. That list then drives lookup by type, event registration and unregistration,
 * enumeration and disposal. Variables are read and written through their nodes' IOutput and
 * IInput, and the typed helpers use the type's short name as the default key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Flow
{
    [JsonObjectAttribute]
    public class BaseFlowGraph : INodeGraph, IEnumerable<OutputNode>
    {
        /// <summary>
        /// Excluded from JSON, so variables are supplied at runtime or through a constructor.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, OutputNode> Variables
        {
            get { return _variables; }
            set { _variables = value; }
        }

        public IOutput Output
        {
            get => _output;
            // Rebuilds nodes on every non-null assignment; assigning null keeps the previous node
            // list.
            set
            {
                _output = value;
                if (value != null)
                {
                    var node = value as OutputNode;
                    // Container nodes, such as a GameEventNode enumerating its actions, are walked
                    // so that every nested node gets bound, not just the root.
                    if (node is IEnumerable)
                    {
                        nodes = Flatten(node);

                        foreach (var item in nodes)
                        {
                            item.OnAfterDeserialize(this);
                        }
                    }
                    else
                    {
                        node.OnAfterDeserialize(this);

                        nodes = new List<OutputNode>()
                        {
                            node
                        };
                    }
                }
            }
        }

        public Dictionary<string, UnityEngine.Object> ObjectReference { get; private set; } =
            new Dictionary<string, UnityEngine.Object>();

        protected Dictionary<string, OutputNode> _variables;
        protected List<OutputNode> nodes = new List<OutputNode>();
        private IOutput _output;

        public BaseFlowGraph()
        {
            _variables = new Dictionary<string, OutputNode>();
        }

        public BaseFlowGraph(OutputNode output) : this()
        {
            Output = output;
        }

        /// <summary>
        /// Leaves nodes empty until Output is assigned.
        /// </summary>
        public BaseFlowGraph(Dictionary<string, OutputNode> variables)
        {
            this._variables = variables;
        }

        /// <summary>
        /// Output is set before _variables here, so the nodes are bound while _variables is still
        /// null and the table is attached afterwards.
        /// </summary>
        public BaseFlowGraph(OutputNode output, Dictionary<string, OutputNode> variables)
        {
            Output = output;
            this._variables = variables;
        }

        public object GetValue() => Output?.GetValue();

        /// <summary>
        /// A null output or null value gives default(T). Otherwise the value is cast directly, so a
        /// boxed int read as long throws InvalidCastException.
        /// </summary>
        public T GetValue<T>()
        {
            var value = Output?.GetValue();
            if (value != null)
            {
                return (T)value;
            }
            return default(T);
        }

        /// <summary>
        /// A missing name returns null; an existing entry is read through its IOutput.
        /// </summary>
        public virtual object GetVariable(string name)
        {
            if (_variables.ContainsKey(name))
            {
                return (_variables[name] as IOutput).GetValue();
            }

            return null;
        }

        public void RemoveVariable(string name)
        {
            if (_variables.ContainsKey(name))
            {
                _variables.Remove(name);
            }
        }

        /// <summary>
        /// The key is the type's short name, so GetVariable&lt;Entity&gt;() reads "Entity", which
        /// GameEventNode.Register relies on.
        /// </summary>
        public T GetVariable<T>() => GetVariable<T>(typeof(T).Name);

        /// <summary>
        /// For a value-type T, a missing name unboxes null and throws NullReferenceException.
        /// </summary>
        public T GetVariable<T>(string name) => (T)GetVariable(name);

        /// <summary>
        /// On first use, creates a ValueNode of the value's runtime type; for example, a Transform
        /// gives ValueNode&lt;Transform&gt;. Later calls reuse that node whatever the new value's
        /// type. A null value throws on GetType when the name is new.
        /// </summary>
        public void SetVariable(string name, object value)
        {
            if (!_variables.ContainsKey(name))
            {
                _variables.Add(name, Activator.CreateInstance(typeof(ValueNode<>).MakeGenericType(value.GetType())) as OutputNode);
            }

            (_variables[name] as IInput).SetValue(value);
        }

        public IInput AddVariableIfNotFound<T>() => AddVariableIfNotFound<T>(typeof(T).Name);

        /// <summary>
        /// Adds a VariableNode&lt;T&gt;, not the ValueNode that SetVariable creates. An existing
        /// entry is returned as IInput, or null if it does not implement IInput.
        /// </summary>
        public IInput AddVariableIfNotFound<T>(string name)
        {
            if (!_variables.ContainsKey(name))
            {
                var variable = new VariableNode<T>();
                _variables.Add(name, variable);
                return variable;
            }
            else
            {
                return (_variables[name] as IInput);
            }
        }

        /// <summary>
        /// Returns the first match in flattened order, or null.
        /// </summary>
        public T GetNode<T>() where T : OutputNode
        {
            return nodes.Find(n => n is T) as T;
        }

        public List<T> GetNodes<T>() where T : OutputNode
        {
            var list = new List<T>();
            nodes.ForEach(n =>
            {
                if (!(n is T))
                {
                    return;
                }

                list.Add(n as T);
            });
            return list;
        }

        /// <summary>
        /// Walks the flattened list, so event nodes nested at any depth register. It needs Output
        /// to have been assigned first, or it finds nothing.
        /// </summary>
        public void RegisterEvent()
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i] is IEventNode event_node)
                {
                    event_node.Register();
                }
            }
        }

        public void UnregisterEvent()
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i] is IEventNode event_node)
                {
                    event_node.Unregister();
                }
            }
        }

        #region IEnumerable interface

        public virtual IEnumerator<OutputNode> GetEnumerator()
        {
            return ((IEnumerable<OutputNode>)nodes).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)nodes).GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Depth-first walk with an explicit stack: each popped node is added before its children,
        /// and children come out in reverse enumeration order. A root R with children A and B
        /// yields R, then B, then A. A node reachable from two parents is listed twice.
        /// </summary>
        private List<OutputNode> Flatten(OutputNode node)
        {
            var ret = new List<OutputNode>();
            var stack = new Stack<OutputNode>();
            stack.Push(node);

            while (stack.Count > 0)
            {
                node = stack.Pop();
                ret.Add(node);

                var enumerable_node = node as IEnumerable;
                if (enumerable_node != null)
                {
                    foreach (var child in enumerable_node)
                    {
                        node = child as OutputNode;
                        if (node != null)
                        {
                            stack.Push(node);
                        }
                    }
                }
            }
            return ret;
        }

        public override string ToString()
        {
            try
            {
                // Any exception from a node's ToString is swallowed into a marker string.
                return Output == null ? "NULL" : Output.ToString();
            }
            catch (Exception)
            {
                return "ERROR !!";
            }
        }

        /// <summary>
        /// Disposes only the flattened nodes that implement IDisposable.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i] is IDisposable dispose)
                {
                    dispose.Dispose();
                }
            }
        }
    }
}
