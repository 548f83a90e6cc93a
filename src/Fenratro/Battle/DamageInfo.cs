/*
 * Describes one attack: its source, its skill, its costs and flags, and one Damage entry per
 * target in damage. It is exposed to MoonSharp scripts. Unlike Damage, its indexer assigns values
 * directly.
 */
using Fenratro.Data;
using Fenratro.Utility;
using MoonSharp.Interpreter;
using System.Collections.Generic;

namespace Fenratro.Battle
{
	[MoonSharpUserData]
	public class DamageInfo
	{
		public List<Damage> damage = new List<Damage>();
		public EnumDictionary<BattleProperty, int> property = new EnumDictionary<BattleProperty, int>(true);
		public int manaCost, apCost;
		public bool isTrick;
		public BattleProperty trickType;
		public bool isCritical;
		public bool isCombo;
		public int comboValue;
		public bool isCounterAttack;
		public float pushingDistance;
		public float manaFactor;

		public BattleUnit source
		{
			get;
			private set;
		}

		public ISkillNode skill
		{
			get;
			private set;
		}

		public int this[BattleProperty prop]
		{
			get => property[prop];
			set => property[prop] = value;
		}

		public DamageInfo(BattleUnit source, ISkillNode skill)
		{
			this.source = source;
			this.skill = skill;
			// If skill is null this throws, because PushDistance is read from the skill.
			this.pushingDistance = skill.PushDistance;
		}

		public DamageInfo(AttackEventArgs e)
		{
			this.source = e.Attacker;
			this.skill = e.Skill;
			// Only this constructor sets apCost; the other constructor leaves it at 0.
			this.apCost = e.ApCost;
			// Reads the skill property assigned just above, so the two lines must keep this order.
			this.pushingDistance = skill.PushDistance;
		}
	}
}
