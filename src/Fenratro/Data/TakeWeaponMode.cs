/*
 * Weapon-carrying modes and poses. TakeWeaponMode.Default is -1, so that enum's zero default is
 * None, and TakeWeaponPose adds TwoHanded and Bow.
 */
using Fenratro.Utility;

namespace Fenratro.Data
{
    public enum TakeWeaponMode
    {
        [DisplayName("預設(作息才能選)")] Default = -1,
        [DisplayName("全部裝在身上")] None = 0,
        [DisplayName("單手持武器")] OneHand = 1,
        [DisplayName("雙持單手武器")] BothHands = 2
    }

    public enum TakeWeaponPose
    {
        None = 0,
        OneHand = 1,
        BothHands = 2,
        TwoHanded = 3,
        Bow = 4
    }
}
