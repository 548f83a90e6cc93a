using System;

namespace Fenratro.Features
{
	/// <summary>
	/// NPC 作息表的一筆: 到了指定小時執行
	/// </summary>
	public class NpcTimeToken
	{
		public string Id { get; }

		public int Hour { get; }

		private readonly Action func;

		public NpcTimeToken(string id, int hour, Action func)
		{
			Id = id;
			Hour = hour;
			this.func = func;
		}

		public void Invoke()
		{
			func?.Invoke();
		}
	}
}
