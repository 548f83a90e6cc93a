namespace Fenratro.Battle
{
	/// <summary>
	/// 戰鬥數值, 與 CharacterProperty 同名者同值 (字串 "CharacterProperty" + 數值)
	/// </summary>
	public enum BattleProperty
	{
		None = 0,

		HP = 50,
		MP = 52,
		AP = 54,

		Fight = 301,
		Sword = 302,
		Blade = 303,
		Spear = 304,
		Arrow = 305,
		Short = 306,
		Doctor = 307,
		Poison = 308,
		Neigong = 309,
		Qinggong = 310,

		Injured = 400,
		Wounded = 401,
		Poisoned = 402,
		Sealed = 403,
		Confused = 404,
		Dazed = 405,
		Cramped = 406,
		Sprained = 407,
		Frozen = 409,

		// 天賦 (連續五項, 與 TalentProperty 回合/暴擊… 同值)
		Critical = 201,
		Release = 202,
		Combo = 203,
		CounterAttack = 204,
		Trick = 205,
		Dodge = 520,

		Attack = 600,
		MATK = 601,
		AttackFactor = 602,
		CriticalDamageFactor = 603,
		DamageReduceFactor = 604,
		EquipDamageFactor = 605,
		SkillDamageFactor = 606,
		SkillManaCostFactor = 607,
		SkillRangeAdd = 608,
	}
}
