namespace Fenratro.Utility
{
	public static class UnityUtility
	{
		public static AsyncTools.Awaiter WaitForEndOfFrame() => AsyncTools.WaitForEndOfFrame();
	}
}
