using UnityEngine;

namespace Fenratro.Animation
{
	/// <summary>
	/// 動畫的事件軌: 依播放時間觸發事件
	/// </summary>
	public interface IAnimatorEventTrack
	{
		void Update(GameObject go, float currentTime);
	}
}
