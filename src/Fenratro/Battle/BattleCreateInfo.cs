/*
 * Holds the data needed to spawn one battle unit. The constructor fills it from a character record
 * with fixed defaults, and SetId re-keys it while keeping the prefixed Id and the raw NpcId in
 * step.
 */
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.Battle
{
	public struct BattleCreateInfo : IItem
	{
		private string id;
		private string name;
		private Vector3 position, forward;
		private Party party;
		private AppearanceItem app;
		public BattleVoice Voice;
		private Character character;
		private Sprite portrait;
		private string npcid;
		private bool appearAnimation;

		public string Id { get => id; set => id = value; }

		public string Name { get => name; set => name = value; }

		public Vector3 Position { get => position; set => position = value; }

		public Vector3 Forward { get => forward; set => forward = value; }

		public Party UnitParty { get => party; set => party = value; }

		public AppearanceItem Appearance { get => app; set => app = value; }

		public Character Character { get => character; set => character = value; }

		public Sprite Portrait { get => portrait; set => portrait = value; }

		public string NpcId { get => npcid; private set => npcid = value; }

		public bool AppearAnimation { get => appearAnimation; set => appearAnimation = value; }

		public BattleCreateInfo
			(string id, AppearanceItem appearance, Vector3 pos, Character data, BattleVoice voice)
		{
			// Id gets a "Battle_" prefix while NpcId keeps the raw value; id "guard" gives Id
			// "Battle_guard" and NpcId "guard".
			this.id = string.Format("{0}_{1}", "Battle", id);
			// Surname and name are joined with no separator.
			this.name = data.SurName + data.Name;
			this.app = appearance;
			this.forward = Vector3.forward;
			// Units built here default to the enemy party, face Vector3.forward and play no appear
			// animation.
			this.party = Party.Enemy;
			this.character = data;
			this.portrait = data.HeadSprite;
			this.position = pos;
			this.npcid = id;
			this.Voice = voice;
			this.appearAnimation = false;
		}

		/// <summary>
		/// Uses the same prefix as the constructor. Because this is a struct, calling it on a copy
		/// leaves the original unchanged.
		/// </summary>
		public void SetId(string id)
		{
			this.id = "Battle_" + id;
			this.npcid = id;
		}
	}
}
