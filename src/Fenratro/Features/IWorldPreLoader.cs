using System;

namespace Fenratro.Features
{
	/// <summary>
	/// 世界物件的分幀預載
	/// </summary>
	public interface IWorldPreLoader
	{
		Preloader Registered(PreLoaderType type, float distance, Action load);

		void UnRegistered(Preloader loader);

		void RegisteredCompleted(Action completed);

		void UnRegisteredCompleted(Action completed);

		void Process();
	}
}
