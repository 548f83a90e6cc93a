/*
 * Exposes current experience and the list of clicked node strings.
 */
using System.Collections.Generic;

namespace Fenratro.Data
{
    public interface IDefaultSkill
    {
        int CurrentExp { get; }

        List<string> ClickedNodes { get; }
    }
}
