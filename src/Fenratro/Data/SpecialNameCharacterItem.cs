/*
 * Describes a character with a special name as a tab-delimited record: surname, given name, a
 * collection number, and the ID of a Character template.
 */
using System;
using FileHelpers;
using UnityEngine;

namespace Fenratro.Data
{
	[DelimitedRecord("\t")]
	public class SpecialNameCharacterItem : Item
	{
		private string m_Surname;
		[FieldOrder(5), DisplayName("姓氏")]
		public string Surname
		{
			get => m_Surname;
			set
			{
				if (string.Equals(m_Surname, value, StringComparison.Ordinal))
				{
					return;
				}
				m_Surname = value;
				OnPropertyChanged(nameof(Surname));
			}
		}

		private string m_Lastname;
		[FieldOrder(10), DisplayName("名字")]
		public string Lastname
		{
			get => m_Lastname;
			set
			{
				if (string.Equals(m_Lastname, value, StringComparison.Ordinal))
				{
					return;
				}
				m_Lastname = value;
				OnPropertyChanged(nameof(Lastname));
			}
		}

		private int m_CollectionID;
		[FieldOrder(15), DisplayName("問題集編號出現")]
		public int CollectionID
		{
			get => m_CollectionID;
			set
			{
				if (m_CollectionID == value)
				{
					return;
				}
				m_CollectionID = value;
				OnPropertyChanged(nameof(CollectionID));
			}
		}

		/// <summary>
		/// A plain field, unlike the properties above, so setting it raises no OnPropertyChanged.
		/// LinkTo names its target by the string "Character".
		/// </summary>
		[FieldOrder(20), DisplayName("使用的Character模板"), LinkTo("Character")]
		public string CharacterID;


	}
}
