using System;
using FileHelpers;

namespace Fenratro.Data
{
	public class FormulaItem : Item
	{
	}
}
