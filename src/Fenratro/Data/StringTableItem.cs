/*
 * Holds one string value per table row, with change notification on edits.
 */
using System;
using FileHelpers;

namespace Fenratro.Data
{
	public class StringTableItem : Item
	{
		private string m_StringValue;
		[FieldOrder(5)]
		public string StringValue
		{
			get => m_StringValue;
			set
			{
				if (string.Equals(m_StringValue, value, StringComparison.Ordinal))
				{
					return;
				}
				m_StringValue = value;
				OnPropertyChanged(nameof(StringValue));
			}
		}

	}
}
