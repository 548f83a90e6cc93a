using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Fenratro.Flow
{
	/// <summary>
	/// 節點只序列化可寫入的成員 (與 FastOutputNodeConvert 相同), 略過 Graph 這類唯讀參照
	/// </summary>
	public class IgnoreContractResolver : DefaultContractResolver
	{
		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			var property = base.CreateProperty(member, memberSerialization);
			if (typeof(OutputNode).IsAssignableFrom(member.DeclaringType) && !property.Writable)
			{
				property.Ignored = true;
			}
			return property;
		}
	}
}
