namespace Fenratro.UI
{
	public enum UIAnimationType
	{
		None
	}
}
