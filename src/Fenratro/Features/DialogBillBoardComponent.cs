using Artemis.Interface;

namespace Fenratro.Features
{
	/// <summary>
	/// NPC 頭上的對話框: 顯示文字一段時間, 時間 0 為一直顯示
	/// </summary>
	public class DialogBillBoardComponent : IComponent
	{
		public string Text { get; set; }

		public float Duration { get; private set; }

		public float PassTime { get; private set; }

		public DialogBillBoardComponent(float duration)
		{
			ReStart(duration);
		}

		public void ReStart(float duration)
		{
			Duration = duration;
			PassTime = 0;
		}

		/// <summary>
		/// 經過時間, 顯示時間到了回傳 true
		/// </summary>
		public bool Pass(float deltaTime)
		{
			PassTime += deltaTime;
			return Duration > 0 && PassTime >= Duration;
		}
	}
}
