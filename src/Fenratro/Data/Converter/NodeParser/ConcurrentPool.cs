/*
 * Keeps pools of List<T> keyed by element type on top of TypedConcurrentPool. Get(typeof(int))
 * hands out a List<int>. A returned list is routed back by its generic argument and emptied before
 * reuse.
 */
using System;
using Microsoft.Extensions.ObjectPool;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Fenratro.Utility;
using System.Reflection;
using Fenratro.Flow;

namespace Fenratro.Data.Converter.NodeParser
{
    internal class ListPool : TypedConcurrentPool<System.Collections.IList>
    {
        public ListPool(int size) : base(size)
        {

        }

        protected override IPooledObjectPolicy<System.Collections.IList> GetPoolPolicy<T>()
        {
            return new ListPoolPolicy<T>();
        }

        protected override Type GetInputType(System.Collections.IList obj)
        {
            // Maps a returned List<int> back to typeof(int), the key it was fetched under. The
            // base default would give typeof(List<int>), which has no pool, so the list would be
            // dropped.
            return obj.GetType().GetGenericArguments()[0];
        }

        private class ListPoolPolicy<T> : PoolPolicy<T>
        {
            public override System.Collections.IList Create()
            {
                return new List<T>();
            }

            public override bool Return(System.Collections.IList obj)
            {
                obj.Clear();
                return true;
            }
        }
    }
}
