using System;
using System.Collections;

namespace Fenratro.Data.Converter.NodeParser
{
	/// <summary>
	/// 讀寫串列的第 index 項
	/// </summary>
	internal class ListItemAccessor : Accessor
	{
		private readonly int index;
		private readonly Type type;

		public ListItemAccessor(IList list, int index)
		{
			parent = list;
			this.index = index;
			type = list.GetType().GetGenericArguments()[0];
		}

		public override object Value
		{
			get => ((IList)parent)[index];
			set => ((IList)parent)[index] = value;
		}

		public override Type Type => type;
	}
}
