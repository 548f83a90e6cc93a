/*
 * Rebuilds OutputNode trees from text by reacting to OutputNodeParser events, without an
 * intermediate JSON model. A stack of accessors mirrors the nesting. Entering an object or array
 * creates the instance and pushes an accessor, and scalar events push values into the top
 * accessor's next slot. Leaving an object or array pops its accessor and pushes the finished
 * instance into the parent. Listeners, accessors and, when pooling is on, nodes and lists come
 * from shared pools, and ReturnNode hands a node and its child list back to them.
 */
using Fenratro.Flow;
using Fenratro.Utility;
using Microsoft.Extensions.ObjectPool;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace Fenratro.Data.Converter.NodeParser
{
    public static class FastOutputNodeConvert
    {
        /// <summary>
        /// Maps the integer taken from an object's name in EnterObject to the node type to create.
        /// </summary>
        private static IDictionary<int, Type> idTypeCache = OutputNodeIdMapping.Mapping;
        private static AccessorPool accessorPool = new AccessorPool(128);
        private static NewOutputNodePool nodePool = new NewOutputNodePool(5000);
        private static ListPool listPool = new ListPool(5000);
        /// <summary>
        /// Holds one cloneable instance per node type. Later nodes of that type are made by cloning
        /// it instead of through Activator.
        /// </summary>
        private static ConcurrentDictionary<Type, ICloneable> template = new ConcurrentDictionary<Type, ICloneable>();

        /// <summary>
        /// Each Deserialize call takes its own listener from this pool, so concurrent parses do not
        /// share an accessor stack.
        /// </summary>
        private static DefaultObjectPool<OutputNodeParserListener> parserPool
            = new DefaultObjectPool<OutputNodeParserListener>(new DefaultPooledObjectPolicy<OutputNodeParserListener>(), 128);

        public static void Print()
        {
            Logger.Log($"Accessor Pool Count = {accessorPool.Count}\r\nNode Pool Count = {nodePool.Count}\r\nList Pool Count = {listPool.Count}");
        }

        /// <summary>
        /// Convert string to OutputNode
        /// </summary>
        public static OutputNode Deserialize(string str, bool pooling = false)
        {
            // Empty text and the literal "0" both mean no node and give null.
            if (str.IsNullOrEmpty() || str == "0")
            {
                return null;
            }

            // Parse catches its own exceptions, so the listener goes back to the pool even after a
            // failed parse.
            OutputNodeParserListener listener = parserPool.Get();
            OutputNode node = listener.Parse(str, pooling);
            parserPool.Return(listener);
            return node;
        }

        /// <summary>
        /// Only the child list of a LogicalNode, MultiAction or MultiLogicaAction goes back to the
        /// list pool. The node itself goes back to the node pool whatever its type.
        /// </summary>
        public static void ReturnNode(OutputNode node)
        {
            IList list = null;
            switch (node)
            {
                case LogicalNode n:
                    list = n.inputListNode;
                    break;
                case MultiAction n:
                    list = n.actionListNode;
                    break;
                case MultiLogicaAction n:
                    list = n.listNode;
                    break;
            }
            if (list != null)
            {
                listPool?.ReturnObject(list);
            }
            nodePool?.ReturnObject(node);
        }

        private class OutputNodeParserListener
        {
            private OutputNode result;
            private bool pooling;
            private Stack<AccessorBase> accessorStack = new Stack<AccessorBase>(16);
            private OutputNodeParser parser = new OutputNodeParser();

            public OutputNodeParserListener()
            {
                parser.EnterObject += EnterObject;
                parser.ExitObject += ExitObject;
                parser.EnterArray += EnterArray;
                parser.ExitArray += ExitArray;
                parser.ExitString += ExitString;
                parser.ExitNumber += ExitNumber;
                parser.ExitBoolean += ExitBoolean;
                parser.ExitNull += ExitNull;
            }

            /// <summary>
            /// result is cleared first, so a listener reused from the pool never returns the
            /// previous parse's node. An exception, or a stack left non-empty, is logged together
            /// with the input and gives null.
            /// </summary>
            internal OutputNode Parse(string str, bool pooling)
            {
                this.pooling = pooling;
                result = null;
                try
                {
                    parser.Parse(str);
                    if (accessorStack.Count > 0)
                    {
                        Logger.LogError(str);
                        Logger.LogError("Parser finished but stack count > 0, maybe something worng !!");
                        accessorStack.Clear();
                        result = null;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(str);
                    Logger.LogError(e);
                    accessorStack.Clear();
                    result = null;
                }
                return result;
            }

            /// <summary>
            /// start and end bound the type name inside name. An empty name means an untyped
            /// object, whose type is the declared type of the parent's current slot. A name
            /// starting with a digit is read as a decimal id ("42" gives 42), and any other name is
            /// hashed. Either number must be a key of idTypeCache, or a TypeLoadException aborts
            /// the parse.
            /// </summary>
            private void EnterObject(string name, ref int start, ref int end)
            {
                AccessorBase accessor;
                object obj = null;

                if (name == String.Empty)
                {
                    // Stack.Peek throws on an empty stack, so an untyped object cannot be the
                    // root.
                    var temp = accessorStack.Peek();
                    obj = Activator.CreateInstance(temp[temp.CurrentIndex].Type);
                }
                else
                {
                    int hash;
                    if (Char.IsDigit(name[start]))
                    {
                        hash = StringToUInt32(name, ref start, ref end);
                    }
                    else
                    {
                        hash = GetCharArrayHashCode(name, ref start, ref end);
                    }

                    if (!idTypeCache.ContainsKey(hash))
                    {
                        throw new TypeLoadException($"Type {name.Substring(start, end - start)} ( {hash} ) does not exist in mapping !!");
                    }
                    var type = idTypeCache[hash];
                    // With pooling on, the node comes from the node pool. Otherwise the first node
                    // of a cloneable type is created and kept as a template, and it and later
                    // nodes are clones of that template. Non-cloneable types are created anew each
                    // time.
                    if (pooling)
                    {
                        obj = nodePool.Get(type);
                    }
                    else
                    {
                        if (template.TryGetValue(type, out ICloneable value))
                        {
                            obj = value.Clone();
                        }
                        else
                        {
                            obj = Activator.CreateInstance(type);
                            if (obj is ICloneable cloneable)
                            {
                                template.TryAdd(type, cloneable);
                                obj = cloneable.Clone();
                            }
                        }
                    }
                }

                accessor = accessorPool.GetAccessor(obj);
                accessorStack.Push(accessor);
            }

            private void ExitObject()
            {
                AccessorBase accessor = accessorStack.Pop();

                // The finished object is pushed into its parent's next slot. When no parent is
                // left it was the root and becomes the result. The accessor goes back to the pool,
                // while the object lives on in its parent or as the result.
                if (accessorStack.Count > 0)
                {
                    accessorStack.Peek().Push(accessor.Object);
                }
                if (accessorStack.Count == 0)
                {
                    result = accessor.Object as OutputNode;
                }

                accessorPool.ReturnObject(accessor);
            }

            private void EnterArray()
            {
                if (accessorStack.Count == 0)
                {
                    throw new ArgumentOutOfRangeException("Accessor stack count is 0 !!");
                }

                AccessorBase parentAccessor = accessorStack.Peek();
                // The element type is the first generic argument of the parent's current slot
                // type, so an array is only valid in a slot typed as a generic list.
                Type genericType = parentAccessor[parentAccessor.CurrentIndex].Type.GetTypeInfo().GenericTypeArguments[0];

                IList list = listPool.Get(genericType);
                AccessorBase accessor = accessorPool.GetAccessor(list);
                accessorStack.Push(accessor);
            }

            private void ExitArray()
            {
                // As in ExitObject, the filled list is pushed into the parent's current slot
                // before the accessor is pooled.
                AccessorBase accessor = accessorStack.Pop();

                if (accessorStack.Count > 0)
                {
                    accessorStack.Peek().Push(accessor.Object);
                }

                accessorPool.ReturnObject(accessor);
            }

            private void ExitString(string str)
            {
                accessorStack.Peek().Push(str);
            }

            /// <summary>
            /// Numbers are converted to the slot's type. int and enum slots parse as int, and float
            /// slots parse with the invariant culture, so "1.5" gives 1.5f whatever the locale.
            /// Text that fails to parse pushes zero.
            /// </summary>
            private void ExitNumber(string str)
            {
                AccessorBase accessor = accessorStack.Peek();
                Type type = accessor[accessor.CurrentIndex].Type;
                if (type == typeof(int) || type.IsEnum)
                {
                    if (int.TryParse(str, out int result))
                    {
                        accessor.Push(result);
                    }
                    else
                    {
                        accessor.Push(0);
                    }
                }
                else if (type == typeof(float))
                {
                    if (float.TryParse(str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float result))
                    {
                        accessor.Push(result);
                    }
                    else
                    {
                        accessor.Push(0f);
                    }
                }
            }

            /// <summary>
            /// Boolean text that fails to parse pushes false.
            /// </summary>
            private void ExitBoolean(string str)
            {
                AccessorBase accessor = accessorStack.Peek();
                if (bool.TryParse(str, out bool result))
                {
                    accessor.Push(result);
                }
                else
                {
                    accessor.Push(false);
                }
            }

            private void ExitNull()
            {
                accessorStack.Peek().Push(null);
            }
        }

        #region private method
        /// <summary>
        /// Hashes the characters from start up to end with a multiply-then-xor loop seeded by a
        /// fixed constant; unchecked lets the products wrap. Each character contributes its
        /// GetHashCode value.
        /// </summary>
        private static int GetCharArrayHashCode(string s, ref int start, ref int end)
        {
            unchecked
            {
                int hash = (int)2166136261;
                for (int i = start; i < end; i++)
                    hash = (hash * 16777619) ^ s[i].GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Reads the characters from start up to end as decimal digits: "305" goes 3, 30, 305.
        /// </summary>
        private static int StringToUInt32(string s, ref int start, ref int end)
        {
            int hash = 0;
            for (int i = start; i < end; i++)
            {
                hash = hash * 10 + (s[i] - '0');
            }
            return hash;
        }
        #endregion
    }
}
