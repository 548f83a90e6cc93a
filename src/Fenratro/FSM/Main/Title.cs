using Fenratro.UI;

namespace Fenratro.FSM.Main
{
	/// <summary>
	/// 標題畫面
	/// </summary>
	public class Title : MainState
	{
		private UITitle title;

		protected override void OnEnable()
		{
			title = Game.UI.Open<UITitle>();
		}

		protected override void OnDisable()
		{
			if (title != null)
			{
				title.Close();
			}
		}
	}
}
