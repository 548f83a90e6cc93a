namespace Fenratro.Battle
{
	public enum AIStatus
	{
		Attack,
		Rest,
		Heal,
		Aid,
		Assist,
		Fear,
	}
}
