using System;

namespace Fenratro.Flow
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class CommentAttribute : Attribute
	{
		public string Comment { get; }

		public CommentAttribute(string comment)
		{
			Comment = comment;
		}
	}
}
