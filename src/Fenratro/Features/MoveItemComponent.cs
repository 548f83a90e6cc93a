using Artemis.Interface;
using Fenratro.Data;

namespace Fenratro.Features
{
	/// <summary>
	/// NPC 的行走策略資料
	/// </summary>
	public class MoveItemComponent : IComponent
	{
		public MoveTypeItem Item { get; }

		public MoveItemComponent(MoveTypeItem item)
		{
			Item = item;
		}
	}
}
