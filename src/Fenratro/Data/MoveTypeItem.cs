namespace Fenratro.Data
{
	/// <summary>
	/// NPC 行走策略
	/// </summary>
	public class MoveTypeItem : Item
	{
	}
}
