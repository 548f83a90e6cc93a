/*
 * Talent types numbered 0 to 5 and talent properties numbered 201 to 215, all with Chinese display
 * names.
 */
using Fenratro.Utility;

namespace Fenratro.Data
{
    public enum TalentType
    {
        [DisplayName("動")] Fast = 0,
        [DisplayName("靜")] Slow = 1,
        [DisplayName("剛")] Hard = 2,
        [DisplayName("柔")] Soft = 3,
        [DisplayName("巧")] Clever = 4,
        [DisplayName("拙")] Simple = 5
    }

    /// <summary>
    /// Properties come in three blocks of five, and each block repeats the same mechanics in the
    /// same order. Matching entries are therefore 5 apart: Critical 201, CriticalValue 206,
    /// CriticalDamage 211.
    /// </summary>
    public enum TalentProperty
    {
        [DisplayName("回合/暴擊")] Critical = 201,
        [DisplayName("回合/卸勁")] Release = 202,
        [DisplayName("回合/連擊")] Combo = 203,
        [DisplayName("回合/反擊")] CounterAttack = 204,
        [DisplayName("回合/虛招")] Trick = 205,

        [DisplayName("數值/暴擊傷害")] CriticalValue = 206,
        [DisplayName("數值/卸勁減免")] ReleaseValue = 207,
        [DisplayName("數值/連擊精力增加")] ComboValue = 208,
        [DisplayName("數值/反擊傷害增加")] CounterAttackValue = 209,
        [DisplayName("數值/虛招給予數值增加")] TrickValue = 210,

        [DisplayName("受傷/暴擊")] CriticalDamage = 211,
        [DisplayName("受傷/卸勁")] ReleaseDamage = 212,
        [DisplayName("受傷/連擊")] ComboDamage = 213,
        [DisplayName("受傷/反擊")] CounterAttackDamage = 214,
        [DisplayName("受傷/虛招")] TrickDamage = 215
    }
}
