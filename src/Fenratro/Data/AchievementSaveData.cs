using System;

namespace Fenratro.Data
{
	public class AchievementSaveData
	{
	}
}
