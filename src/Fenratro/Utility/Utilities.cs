namespace Fenratro.Utility
{
	public static class Utilities
	{
		public static void Swap<T>(ref T a, ref T b)
		{
			var temp = a;
			a = b;
			b = temp;
		}
	}
}
