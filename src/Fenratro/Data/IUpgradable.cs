/*
 * Level and experience, both settable, with caps and ways to add experience or set a level.
 */
namespace Fenratro.Data
{
    public interface IUpgradable
    {
        int Level { get; set; }

        int Exp { get; set; }

        int MaxLevel { get; }

        int MaxExp { get; }

        void AddExp(int count);

        void SetLevel(int level);
    }
}
