/*
 * Loads asset bundles by name, either synchronously or asynchronously. It unloads one bundle or
 * all of them, finds the bundle name for a path, and reports reference counts.
 */
using UnityEngine;
using System.Threading.Tasks;

namespace Fenratro.Resource
{
    public interface IBundleManager
    {
        AssetBundle LoadBundle(string bundleName);
        Task<AssetBundle> LoadBundleAsync(string bundleName); 
        void UnloadBundle(string bundleName, bool unloadAllLoadedObjects = true);

        string GetBundleName(string path);
        string[] GetAllBundleReferenceCount();

        void UnloadALL();
    }
}
