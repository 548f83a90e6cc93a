using System;

namespace Fenratro.Data
{
	/// <summary>讀表後由編號欄位填入指定成員</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class LinkToAttribute : Attribute
	{
		public string MemberName { get; }

		public LinkToAttribute(string memberName)
		{
			MemberName = memberName;
		}
	}
}
