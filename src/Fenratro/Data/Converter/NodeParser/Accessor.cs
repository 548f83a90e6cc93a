using System;
using Fenratro.Flow;

namespace Fenratro.Data.Converter.NodeParser
{
	/// <summary>
	/// 讀寫物件的一個成員
	/// </summary>
	internal abstract class Accessor : IAccessor
	{
		protected object parent;

		public abstract object Value { get; set; }

		public abstract Type Type { get; }

		public void SetParent(object obj)
		{
			parent = obj;
		}
	}
}
