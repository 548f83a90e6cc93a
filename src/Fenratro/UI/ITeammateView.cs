using System;

namespace Fenratro.UI
{
	/// <summary>
	/// 依隊友切換的畫面
	/// </summary>
	public interface ITeammateView
	{
		void SetTeammateIndex(int index);

		int GetTeammateIndex();

		void OnSkillPointChanged(Action<int> callback);

		void OnTalentPointChanged(Action<int> callback);

		void ShowHintOnCharacter();
	}
}
