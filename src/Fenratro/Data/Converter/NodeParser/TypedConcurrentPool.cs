/*
 * Base for pools that hand out TOutput objects from one pool per requested Type. A subclass
 * supplies the policy through its generic GetPoolPolicy<T>. The type is known only at run time, so
 * on first use Get closes that method over the type by reflection, caches the closed method, and
 * builds the pool from the policy it returns. ReturnObject finds the pool again through
 * GetInputType, which must yield the same Type that Get received.
 */
using System;
using Microsoft.Extensions.ObjectPool;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Fenratro.Utility;
using System.Reflection;

namespace Fenratro.Data.Converter.NodeParser
{
    internal abstract class TypedConcurrentPool<TOutput> where TOutput : class
    {
        ConcurrentDictionary<Type, Pool> cache;

        ConcurrentDictionary<Type, MethodInfo> genericMethodCache;
        MethodInfo getPolicyMethod;

        /// <summary>
        /// Rises on each Get and falls on each ReturnObject, including returns that no pool takes
        /// back.
        /// </summary>
        public int Count { get; private set; }
        protected int PoolSize { get; private set; }

        protected abstract IPooledObjectPolicy<TOutput> GetPoolPolicy<T>();

        public TypedConcurrentPool(int size)
        {
            PoolSize = size;
            cache = new ConcurrentDictionary<Type, Pool>(Environment.ProcessorCount, 32);
            genericMethodCache = new ConcurrentDictionary<Type, MethodInfo>(Environment.ProcessorCount, 32);
            // Looked up on the runtime class, so it resolves to the subclass's override.
            getPolicyMethod = GetType().GetMethod("GetPoolPolicy", BindingFlags.Instance | BindingFlags.NonPublic);
        }

        internal TOutput Get(Type type)
        {
            Pool pool = null;
            if (!cache.TryGetValue(type, out pool))
            {
                MethodInfo methodInfo = null;
                if (!genericMethodCache.TryGetValue(type, out methodInfo))
                {
                    methodInfo = getPolicyMethod.MakeGenericMethod(type);
                    genericMethodCache.TryAdd(type, methodInfo);
                }

                try
                {
                    // PoolSize caps how many idle objects this pool keeps.
                    var p = new Pool(methodInfo.Invoke(this, null) as IPooledObjectPolicy<TOutput>, PoolSize);
                    cache.TryAdd(type, p);
                }
                catch (System.Exception e)
                {
                    Logger.LogError(type);
                    throw e;
                }
            }
            // A lost TryAdd race leaves the other thread's pool stored; reading again makes every
            // caller use that one.
            cache.TryGetValue(type, out pool);

            if (pool != null)
            {
                ++Count;
                return pool.GetObject();
            }

            throw new KeyNotFoundException();
        }

        internal void ReturnObject(TOutput obj)
        {
            --Count;
            var type = GetInputType(obj);
            if (!cache.ContainsKey(type))
            {
                return;
            }
            cache[type].ReturnObject(obj);
        }

        protected virtual Type GetInputType(TOutput obj)
        {
            return obj.GetType();
        }

        /// <summary>
        /// T only selects the policy; Create and Return work with TOutput.
        /// </summary>
        internal abstract class PoolPolicy<T> : IPooledObjectPolicy<TOutput>
        {
            public abstract TOutput Create();
            public abstract bool Return(TOutput obj);
        }

        private class Pool : DefaultObjectPool<TOutput>
        {
            public Pool(IPooledObjectPolicy<TOutput> policy, int size) : base(policy, size)
            {
            }

            public TOutput GetObject()
            {
                return Get();
            }

            public void ReturnObject(TOutput obj)
            {
                Return(obj);
            }
        }
    }
}
