/*
 * Keeps one DefaultObjectPool per OutputNode type, built on first request. The pool class is
 * closed over the runtime type with MakeGenericType, so the type must be a non-abstract OutputNode
 * subclass with a public parameterless constructor. Otherwise creation throws, the type is logged
 * and the exception is rethrown. Each pool retains at most 128 idle nodes.
 */
using System;
using Microsoft.Extensions.ObjectPool;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Fenratro.Utility;
using Fenratro.Flow;

namespace Fenratro.Data.Converter.NodeParser
{
    internal class OutputNodePool
    {
        ConcurrentDictionary<Type, IPool> cache = new ConcurrentDictionary<Type, IPool>();

        internal OutputNode Get(Type type)
        {
            IPool pool = null;
            if (!cache.TryGetValue(type, out pool))
            {
                try
                {
                    var p = Activator.CreateInstance(typeof(Pool<>).MakeGenericType(type));
                    cache.TryAdd(type, p as IPool);
                }
                catch (System.Exception e)
                {
                    Logger.LogError(type);
                    throw e;
                }
            }
            // Read again after TryAdd: when two threads race, the losing pool is discarded and
            // both threads use the one that was stored.
            cache.TryGetValue(type, out pool);

            if (pool != null)
            {
                return pool.GetNode();
            }

            throw new KeyNotFoundException();
        }

        internal void Return(OutputNode node)
        {
            var type = node.GetType();
            // Nodes of a type never requested through Get have no pool and are dropped.
            if (!cache.ContainsKey(type))
            {
                return;
            }
            cache[type].ReturnNode(node);
        }

        private interface IPool
        {
            OutputNode GetNode();
            void ReturnNode(OutputNode node);
        }

        private class PooledOutputPolicy<T> : DefaultPooledObjectPolicy<T> where T : OutputNode, new()
        {
            public override T Create()
            {
                return base.Create();
            }
        }

        private class Pool<T> : DefaultObjectPool<T>, IPool where T : OutputNode, new()
        {
            public Pool() : base(new PooledOutputPolicy<T>(), 128)
            {
            }

            public OutputNode GetNode()
            {
                return Get();
            }

            public void ReturnNode(OutputNode node)
            {
                Return(node as T);
            }
        }
    }
}
