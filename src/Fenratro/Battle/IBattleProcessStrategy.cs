/*
 * Processes an attack event asynchronously and returns a Task to await.
 */
using System.Threading.Tasks;

namespace Fenratro.Battle
{
    public interface IBattleProcessStrategy
    {
        Task Process(AttackEventArgs e);
    }
}
