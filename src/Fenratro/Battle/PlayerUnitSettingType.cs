/*
 * Three ways player team members are added: Default = 0, Custom = 1, Teammate = 2.
 */
using EnumsNET;

namespace Fenratro.Battle
{
    /// <summary>玩家隊伍成員加入方式</summary>
    public enum PlayerUnitSettingType
    {
        [DisplayName("預設")]
        Default,

        [DisplayName("自訂")]
        Custom,
        
        [DisplayName("照隊伍順序")]
        Teammate
    }
}
