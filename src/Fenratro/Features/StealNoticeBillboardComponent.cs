namespace Fenratro.Features
{
	/// <summary>
	/// 偷竊被發現時 NPC 頭上的提示
	/// </summary>
	public class StealNoticeBillboardComponent : DialogBillBoardComponent
	{
		public StealNoticeBillboardComponent(float duration) : base(duration)
		{
		}
	}
}
