namespace Fenratro.Data
{
    /// <summary>
    /// Values follow declaration order; inserting an entry shifts every later value.
    /// </summary>
    public enum QuestionFlagType
    {
        // 用 bool 判斷
        Flag,
        // 用 int 判斷                        
        Nickname,
        Talent,
        // 用 int 判斷
        AnimationMapping,
        // 用 int 判斷
        CharacterSample,
    }
}
