using System;

namespace Fenratro.Flow
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class FilterAttribute : Attribute
	{
	}
}
