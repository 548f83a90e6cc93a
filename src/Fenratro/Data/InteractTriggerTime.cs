/*
 * When a teammate interaction can fire: on joining, on leaving, on a change in player moral or
 * madness, or on a change in area friendliness.
 */
using EnumsNET;

namespace Fenratro.Data
{
    public enum InteractTriggerTime
    {
        [DisplayName("入隊時")]
        TeammateJoin,

        [DisplayName("離隊時")]
        TeammateLeave,

        [DisplayName("玩家道德變化時")]
        PlayerMoralChanged,

        [DisplayName("玩家狂狷變化時")]
        PlayerMadnessChanged,

        [DisplayName("區域友好度變化時")]
        AreaFriendlyChanged
    }
}
