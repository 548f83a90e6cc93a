namespace Fenratro.Animation
{
	/// <summary>
	/// 動畫事件: 戰鬥中攻擊打中的時間點
	/// </summary>
	public class BattleAttackEventNode : AnimatorEventNode
	{
	}
}
