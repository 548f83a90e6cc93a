/*
 * Whether an achievement counts within one game or in total.
 */
using EnumsNET;

namespace Fenratro.Data
{
    public enum AchievementMode
    {
        [DisplayName("單一遊戲制")]
        OneGame,

        [DisplayName("總體累計制")]
        Total
    }
}
