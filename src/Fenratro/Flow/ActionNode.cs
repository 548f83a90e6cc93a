namespace Fenratro.Flow
{
	/// <summary>
	/// 動作節點, 執行完成回傳 true
	/// </summary>
	public abstract class ActionNode : OutputNode<bool>
	{
		public override bool GetValue()
		{
			return true;
		}
	}
}
