/*
 * Holds string keys for battle messages; every constant uses nameof, so each value equals its own
 * member name.
 */
namespace Fenratro.Battle
{
    public static class MessageId
    {
        /// <summary>
        /// Because the value comes from nameof, renaming a member also changes the key string it
        /// carries, so any stored or matched copy of that string has to change with it.
        /// </summary>
        public const string APRecovery = nameof(APRecovery);//精力恢復

        /// <summary>
        /// Keys for the start and end of a battle, a turn and a single unit's turn, followed by the
        /// case where no counter-attack target is found.
        /// </summary>
        public const string MsgBeginBattle = nameof(MsgBeginBattle); //戰鬥開始
        public const string MsgEndBattle = nameof(MsgEndBattle); //戰鬥結束
        public const string MsgBeginTurn = nameof(MsgBeginTurn);//回合開始
        public const string MsgEndTurn = nameof(MsgEndTurn);//回合結束
        public const string MsgBeginUnit = nameof(MsgBeginUnit);//單位回合開始
        public const string MsgEndUnit = nameof(MsgEndUnit);//單位回合結束
        public const string MsgCounterAttackNotFound = nameof(MsgCounterAttackNotFound);//找不到需要反擊的目標

        /// <summary>
        /// Keys raised around using a skill: a counter-attack, an invalid target or blink position,
        /// and a target out of range.
        /// </summary>
        public const string MsgCounterAttack = nameof(MsgCounterAttack);//發動反擊
        public const string MsgPleaseSelectAvaliableTarget = nameof(MsgPleaseSelectAvaliableTarget);//請選擇可用目標
        public const string MsgUnavaliableBlinkPosition = nameof(MsgUnavaliableBlinkPosition);//無效的位置
        public const string MsgTargetTooFar = nameof(MsgTargetTooFar);//目標太遠
        public const string MsgUseSkill = nameof(MsgUseSkill);//使用武學

        /// <summary>
        /// Keys about a unit dying and a value going down or up because of something.
        /// </summary>
        public const string MsgUnitDead = nameof(MsgUnitDead); //被殺死
        public const string MsgReduceDueTo = nameof(MsgReduceDueTo);//某東西減少
        public const string MsgAddDueTo = nameof(MsgAddDueTo);//某東西增加

        /// <summary>
        /// Keys for items gained and for hit outcomes such as dodge, damage, critical, healing and
        /// counter-attack damage.
        /// </summary>
        public const string MsgAddProp = nameof(MsgAddProp);//增加道具訊息
        public const string MsgUnitDeadDueToInjured = nameof(MsgUnitDeadDueToInjured);//因內傷死亡  //每回合受到額外[-{0}] {1}傷害
        public const string MsgRaiseComboAttack = nameof(MsgRaiseComboAttack);//提高{0}連擊
        public const string MsgUnitDodge = nameof(MsgUnitDodge);//被閃避
        public const string MsgResetRelease = nameof(MsgResetRelease);//體力重置
        public const string MsgReceiveDamage = nameof(MsgReceiveDamage);//收到{0}傷害
        public const string MsgReceiveCriticalDamage = nameof(MsgReceiveCriticalDamage);//受到暴擊
        public const string MsgReceiveHeal = nameof(MsgReceiveHeal);//受到恢復
        public const string MsgResetCounterAttack = nameof(MsgResetCounterAttack);//受到{0}反擊傷害

        /// <summary>
        /// Keys for debuffs, gains, and a lack of AP or MP.
        /// </summary>
        public const string MsgGainDebuffDueToTrick = nameof(MsgGainDebuffDueToTrick);//[-{0}] 陰益
        public const string MsgGainProperty = nameof(MsgGainProperty);//獲得增益{0}
        public const string MsgAPNotEnough = nameof(MsgAPNotEnough);//精力不足
        public const string MsgMPNotEnough = nameof(MsgMPNotEnough);//內力不足

        /// <summary>
        /// Remaining keys: a property change notice, a launch, an unlearned skill and a failed
        /// counter-attack check.
        /// </summary>
        public const string MsgCurrentProperty = nameof(MsgCurrentProperty);//目前{0}{1}，更改為{2}
        public const string MsgLaunch = nameof(MsgLaunch);//發動
        public const string MsgHaveNot = nameof(MsgHaveNot);//未學過
        public const string MsgCounterAttackFail = nameof(MsgCounterAttackFail);//反擊判定失敗
    }
}
