using System;
using System.Reflection;

namespace Fenratro.Data.Converter.NodeParser
{
	internal class FieldAccessor : Accessor
	{
		private readonly FieldInfo fieldInfo;

		public FieldAccessor(object obj, FieldInfo fieldInfo)
		{
			parent = obj;
			this.fieldInfo = fieldInfo;
		}

		public override object Value
		{
			get => fieldInfo.GetValue(parent);
			set => fieldInfo.SetValue(parent, value);
		}

		public override Type Type => fieldInfo.FieldType;
	}
}
