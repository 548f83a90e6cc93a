using System;
using System.Reflection;

namespace Fenratro.Flow
{
	/// <summary>
	/// 讀取物件的欄位或屬性
	/// </summary>
	public class ObjectMemberNode<T> : OutputNode<T>
	{
		public OutputNode objectNode;

		public string typeName;

		public string memberName;

		public override T GetValue()
		{
			var obj = objectNode?.GetValue();
			var type = obj?.GetType() ?? Type.GetType(typeName);
			if (type == null)
			{
				return default;
			}
			var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
			object value = type.GetField(memberName, flags)?.GetValue(obj) ?? type.GetProperty(memberName, flags)?.GetValue(obj);
			return value is T result ? result : default;
		}

		public override string ToString()
		{
			return typeName + "." + memberName;
		}
	}
}
