using System;

namespace Fenratro.Data
{
	public class LearnSkill
	{
	}
}
