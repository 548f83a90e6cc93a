namespace Fenratro.Utility
{
	/// <summary>時間事件的排程字串（目前只被建立，未被取用）</summary>
	public class CronSyntex
	{
		public string Expression { get; }

		public CronSyntex(string expression)
		{
			Expression = expression;
		}
	}
}
