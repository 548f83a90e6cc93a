/*
 * Name and current and maximum experience of a skill being learned.
 */
namespace Fenratro.Data
{
    public interface ILearningSkillNode
    {
        string Name { get; }
        
        int CurrentExp { get; }
        
        int MaxExp { get; }
    }
}
