using Fenratro.Battle;
using Fenratro.FSM.Battle;
using Fenratro.Utility;

namespace Fenratro.FSM.Main
{
	public partial class Battle
	{
		/// <summary>
		/// 戰鬥結束：勝利播放勝利 Movie，失敗且可繼續時播放失敗 Movie，否則遊戲結束；沒有 Movie 直接結束戰鬥
		/// </summary>
		private void OnEndBattle(BattleResult result)
		{
			string movieId;
			switch (result)
			{
				case BattleResult.Win:
					movieId = Config.AfterMovieId;
					break;
				case BattleResult.Lose:
					if (!Config.ContinueGameWhenLose)
					{
						SendEvent(MainStateMachine.GAMEOVER);
						return;
					}
					movieId = Config.LoseMovieId;
					break;
				default:
					movieId = null;
					break;
			}

			if (movieId.IsNullOrEmpty())
			{
				SendEvent(MainStateMachine.BATTLE_END);
			}
			else
			{
				PlayMovie(movieId);
			}
		}
	}
}
