namespace Fenratro.Data.Graph
{
    /// <summary>
    /// 節點狀態
    /// </summary>
    public enum eSkillNodeType
    {
        /// <summary>
        /// 時間不到
        /// </summary>
        None,
        /// <summary>
        /// 可點，並且還沒點
        /// </summary>
        CanClick,
        /// <summary>
        /// 已點
        /// </summary>
        Clicked,
    }
}
