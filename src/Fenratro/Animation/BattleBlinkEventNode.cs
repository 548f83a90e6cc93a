namespace Fenratro.Animation
{
	/// <summary>
	/// 動畫事件: 戰鬥中衝向目標的時間點
	/// </summary>
	public class BattleBlinkEventNode : AnimatorEventNode
	{
	}
}
