namespace Fenratro.Data.Graph
{
    /// <summary>
    /// None is listed first, so it is value 0 and the default for an unset field.
    /// </summary>
    public enum SkillConditionType
    {
        None, // 不判斷
        Whatever, // Any
        AllInOK // OR
    }
}
