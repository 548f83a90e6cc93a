namespace Fenratro.UI
{
	public enum UIGroup
	{
		Gui
	}
}
