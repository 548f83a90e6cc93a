using System;

namespace Fenratro.Flow
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class SegmentAttribute : Attribute
	{
		public string Name { get; }

		public SegmentAttribute(string name)
		{
			Name = name;
		}
	}
}
