using System;

namespace Fenratro.Data
{
	public class TitleSave
	{
	}
}
