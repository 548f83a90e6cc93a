namespace Fenratro.Battle
{
	public enum BattleResult
	{
		Win,
		Lose,
		Draw,
	}
}
