using System;
using System.ComponentModel;
using FileHelpers;

namespace Fenratro.Data
{
	/// <summary>
	/// 資料表每一列的基底
	/// </summary>
	public abstract class Item : IItem, INotifyPropertyChanged
	{
		[FieldOrder(0)]
		private string m_Id;
		[FieldOrder(0)]
		public string Id
		{
			get => m_Id;
			set
			{
				if (string.Equals(m_Id, value, StringComparison.Ordinal))
				{
					return;
				}
				m_Id = value;
				OnPropertyChanged(nameof(Id));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
