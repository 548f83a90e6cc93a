/*
 * Mod listing and selection. SetMod switches mods by id, optionally from a remote source, and
 * returns a ModInfo asynchronously.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fenratro.Mod
{
    public interface IModManager
    {
        IEnumerable<ModInfo> GetModInfos();
        ModInfo GetCurrentModInfo();
        string GetCurrentModPath();
        Task<ModInfo> SetMod(string id, bool isRemote = false);

        void Refresh();
    }
}
