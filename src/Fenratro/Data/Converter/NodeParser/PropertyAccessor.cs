using System;
using System.Reflection;

namespace Fenratro.Data.Converter.NodeParser
{
	internal class PropertyAccessor : Accessor
	{
		private readonly PropertyInfo property;

		public PropertyAccessor(object obj, PropertyInfo property)
		{
			parent = obj;
			this.property = property;
		}

		public override object Value
		{
			get => property.GetValue(parent);
			set => property.SetValue(parent, value);
		}

		public override Type Type => property.PropertyType;
	}
}
