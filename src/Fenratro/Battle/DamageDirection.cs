namespace Fenratro.Battle
{
	public enum DamageDirection
	{
		Front,
		Side,
		Back,
	}
}
