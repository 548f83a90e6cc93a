/*
 * Achievement categories, numbered implicitly from Normal = 0 to Collection = 6, each carrying an
 * EnumsNET display name.
 */
using EnumsNET;

namespace Fenratro.Data
{
    public enum AchievementType
    {
        [DisplayName("一般")]
        Normal,

        [DisplayName("戰鬥")]
        Battle,

        [DisplayName("劇情")]
        Story,

        [DisplayName("武學")]
        Skill,

        [DisplayName("能力")]
        Ability,

        [DisplayName("聲望")]
        Reputation,

        [DisplayName("蒐集")]
        Collection
    }
}
