/*
 * Pools OutputNode instances per concrete node type through TypedConcurrentPool. The policy builds
 * one template node per type. New nodes are clones of that template when it implements ICloneable,
 * and fresh instances otherwise. A returned node is disposed if it is disposable, yet still kept
 * for reuse.
 */
using System;
using Microsoft.Extensions.ObjectPool;
using System.Collections.Concurrent;
using Fenratro.Utility;
using Fenratro.Flow;

namespace Fenratro.Data.Converter.NodeParser
{
    class NewOutputNodePool : TypedConcurrentPool<OutputNode>
    {
        public NewOutputNodePool(int size) : base(size)
        {

        }

        protected override IPooledObjectPolicy<OutputNode> GetPoolPolicy<T>()
        {
            return new OutputNodePoolPolicy<T>();
        }

        internal class OutputNodePoolPolicy<T> : PoolPolicy<T>
        {
            /// <summary>
            /// Static per closed generic class, so each T gets its own template. T needs a public
            /// parameterless constructor, or initializing the type throws.
            /// </summary>
            static object template = Activator.CreateInstance(typeof(T));

            public override OutputNode Create()
            {
                OutputNode node = null;

                if (template is ICloneable cloneable)
                {
                    node = cloneable.Clone() as OutputNode;
                }
                else
                {
                    node = Activator.CreateInstance(typeof(T)) as OutputNode;
                }

                return node;
            }

            public override bool Return(OutputNode obj)
            {
                if (obj is IDisposable disposable)
                {
                    disposable.Dispose();
                }

                return true;
            }
        }
    }
}
