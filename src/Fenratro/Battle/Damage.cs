/*
 * Holds the result of an attack for one target, with per-property amounts that Lua scripts can
 * reach through MoonSharp.
 */
using Fenratro.Data;
using Fenratro.Utility;
using MoonSharp.Interpreter;

namespace Fenratro.Battle
{
	[MoonSharpUserData]
	public class Damage
	{
		public BattleUnit target;
		public EnumDictionary<BattleProperty, int> property = new EnumDictionary<BattleProperty, int>(false);
		public bool isDodge, isCounterAttack;
		public int release;
		public DamageDirection direction;
		public int value;
		public ISkillNode counterAttackSkill;

		public Damage(BattleUnit target)
		{
			this.target = target;
		}

		public void AddProperty(BattleProperty prop, int value) => this.property[prop] += value;

		public int this[BattleProperty prop]
		{
			get => property[prop];
			// Setting adds rather than replaces, so writing 5 to an entry holding 3 leaves 8.
			set => AddProperty(prop, value);
		}
	}
}
