/*
 * Stores a sound effect's path as a single column, raising change notification when the path
 * changes.
 */
using FileHelpers;
using Fenratro.Data.Converter;
using System;

namespace Fenratro.Data
{
	public class SoundEffectItem : Item
	{
		private string m_Path;
		[FieldOrder(5), DisplayName("音效路徑")]
		public string Path
		{
			get => m_Path;
			set
			{
				if (string.Equals(m_Path, value, StringComparison.Ordinal))
				{
					return;
				}
				m_Path = value;
				OnPropertyChanged(nameof(Path));
			}
		}

	}
}
