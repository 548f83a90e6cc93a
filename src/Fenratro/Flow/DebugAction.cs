namespace Fenratro.Flow
{
	[Description("除錯/輸出訊息")]
	public class DebugAction : ActionNode
	{
		[InputField("訊息")]
		public string message;

		public override bool GetValue()
		{
			Logger.Log(message);
			return base.GetValue();
		}

		public override string ToString()
		{
			return "Debug " + message;
		}
	}
}
