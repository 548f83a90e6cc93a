using System;
using Artemis;

namespace Fenratro.Features
{
	/// <summary>
	/// 實體的剔除狀態: CullingManager 依距離帶更新, 距離帶改變時通知
	/// </summary>
	public class CullingComponent : IGameComponent
	{
		public event Action<float, float> OnCullingLevelIncrease;
		public event Action<float, float> OnCullingLevelDecrease;

		public Entity Owner { get; private set; }

		/// <summary>
		/// 目前所在的距離帶, int.MaxValue 表示還沒有
		/// </summary>
		public int CurrentLevelIndex { get; private set; } = int.MaxValue;

		/// <summary>
		/// 在某個距離帶內
		/// </summary>
		public bool Visible => CurrentLevelIndex != int.MaxValue;

		public void OnEnabled(Entity e)
		{
			Owner = e;
		}

		public void OnDisabled(Entity e)
		{
			Owner = null;
		}

		/// <summary>
		/// 換到新的距離帶: 變近通知 Increase, 變遠通知 Decrease
		/// </summary>
		public void SetLevelIndex(int index)
		{
			if (index == CurrentLevelIndex)
			{
				return;
			}
			float prevDistance = Distance(CurrentLevelIndex);
			float currDistance = Distance(index);
			CurrentLevelIndex = index;
			if (currDistance < prevDistance)
			{
				OnCullingLevelIncrease?.Invoke(prevDistance, currDistance);
			}
			else
			{
				OnCullingLevelDecrease?.Invoke(prevDistance, currDistance);
			}
		}

		private static float Distance(int index)
		{
			return index == int.MaxValue ? float.MaxValue : CullingManager.GetValueByIndex(index);
		}
	}
}
