/*
 * Categories of battle messages, numbered implicitly from Normal = 0 to Dodge = 10.
 */
namespace Fenratro.Battle
{
    public enum MessageType
    {
        Normal,
        Heal,
        Mana,
        Critical,
        Release,
        CounterAttack,
        Combo,
        Trick,
        Debuff,//有狀態異常發生
        Message,
        Dodge
    }
}
