/*
 * Describes a teleporter destination with a name and a world position. When isAvailable is true,
 * MoveHere sends a TELEPORTER event to the game state machine carrying a target one unit above
 * Position. The private Move sets a transform directly instead, defaulting to the player when
 * given null.
 */
using UnityEngine;
using System;
using FileHelpers;
using Fenratro.Data.Converter;
using Fenratro.FSM.Main;

namespace Fenratro.Data
{
	public class TeleporterItem : Item, ITeleporterInfo, IMapInfoBase
	{
		private string m_Name;
		[FieldOrder(5), DisplayName("名稱")]
		public string Name
		{
			get => m_Name;
			set
			{
				if (string.Equals(m_Name, value, StringComparison.Ordinal))
				{
					return;
				}
				m_Name = value;
				OnPropertyChanged(nameof(Name));
			}
		}

		private Vector3 m_Position;
		[FieldOrder(10), DisplayName("位置"), FieldConverter(typeof(Vector3Converter))]
		public Vector3 Position
		{
			get => m_Position;
			set
			{
				if (m_Position == value)
				{
					return;
				}
				m_Position = value;
				OnPropertyChanged(nameof(Position));
			}
		}

		[FieldHidden]
		private float fadeInTime = 0.5f;
		[FieldHidden]
		private float fadeOutTime = 2f;
		[FieldHidden]
		private float delayTime = 0.5f;

		/// <summary>
		/// Defaults to false, so MoveHere sends nothing until something sets this to true.
		/// </summary>
		private bool m_isAvailable;
		[FieldHidden]
		public bool isAvailable
        {
			get => m_isAvailable;
			set
            {
				if (m_isAvailable == value)
                {
					return;
                }
				m_isAvailable = value;
				OnPropertyChanged(nameof(isAvailable));
            }
        }

		public void MoveHere()
		{
			MoveHere(null);
		}

		/// <summary>
		/// The target is lifted one unit by Vector3.up, so an arriving object is placed above the
		/// stored point rather than at it.
		/// </summary>
		public void MoveHere(GameObject gameObject)
		{
			if (isAvailable)
			{
				Game.FSM.SendEvent("TELEPORTER", new TelporterEventArgs
				{
					Position = Position + Vector3.up
				});
			}
		}

		/// <summary>
		/// A null argument moves the player's transform instead; both branches use the same lifted
		/// target.
		/// </summary>
		private void Move(GameObject gameObject)
		{
			if (gameObject == null)
			{
				Game.PlayerFSM.Player.transform.position = Position + Vector3.up;
				return;
			}
			gameObject.transform.position = Position + Vector3.up;
		}
	}
}
