using System;
using System.Collections.Generic;
using Microsoft.Extensions.ObjectPool;

namespace Fenratro.Battle
{
	/// <summary>
	/// AI 可站立點的集合, Dispose 後回收
	/// </summary>
	public class PointInfoCollection : List<PointInfo>, IDisposable
	{
		private static readonly DefaultObjectPool<PointInfoCollection> pool =
			new DefaultObjectPool<PointInfoCollection>(new DefaultPooledObjectPolicy<PointInfoCollection>());

		public static PointInfoCollection Get()
		{
			return pool.Get();
		}

		public void Dispose()
		{
			Clear();
			pool.Return(this);
		}
	}
}
