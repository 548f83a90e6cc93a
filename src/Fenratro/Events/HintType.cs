namespace Fenratro.Events
{
    /// <summary>
    /// No explicit numbers; each value is its position, so insert new hints only at the end
    /// wherever the integers are stored or compared.
    /// </summary>
    public enum HintType
    {
        #region 得到
        /// <summary>
        /// 獲取
        /// </summary>
        Money,

        /// <summary>
        /// 獲取
        /// </summary>
        Inventory,

        /// <summary>
        /// 獲取
        /// </summary>
        Exp,
        #endregion

        #region 失敗
        /// <summary>
        /// 偷竊失敗
        /// </summary>
        StealInventoryNull,

        /// <summary>
        /// 偷竊失敗
        /// </summary>
        StealProbabilityZero,

        /// <summary>
        /// 偷竊失敗
        /// </summary>
        StealTodayDontSteal,

        /// <summary>
        /// 偷竊失敗
        /// </summary>
        StealTooFar,

        /// <summary>
        /// 偷竊失敗
        /// </summary>
        StealAnimal,
        #endregion

        #region 友好度
        /// <summary>
        /// 天下友好上升
        /// </summary>
        AreaFriendlyUp,

        /// <summary>
        /// 天下友好下降
        /// </summary>
        AreaFriendlyDown,
        #endregion

        #region 習得
        /// <summary>
        /// 學會 附加於事件
        /// </summary>
        LearnDrug,

        /// <summary>
        /// 學會 附加於事件
        /// </summary>
        LearnCook,

        /// <summary>
        /// 學會 附加於事件
        /// </summary>
        LearnForge,

        #endregion

        #region 升級
        /// <summary>
        /// 角色升級 附加於事件
        /// </summary>
        PropertyUp,

        PropertyDown,

        LevelUp,
        #endregion

        #region 隊伍
        TeamFull,

        TeammmateJoin,

        TeammmateLeave,
        #endregion

        #region 秘笈
        NicknameUnlocked,
        #endregion

        #region 精神 
        MadnessUp,
        MadnessDown,
        MoralUp,
        MoralDown,
        YinAndYangUp,
        YinAndYangDown,
        Achievement,
        AchievementStart,
        #endregion

        #region 瞬移後果

        FallAndHurt,
        FallAndDie,

        #endregion

        #region 食物效果
        /// <summary>
        /// 食物buffer離開
        /// </summary>
        FoodBufferDisappeared
        #endregion
    }
}
