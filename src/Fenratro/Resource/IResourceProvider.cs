/*
 * Resource loading contract for Unity objects, raw bytes and scenes, with unloading, existence
 * checks, and a Reset that takes a coroutine runner, a mod manager and types passed as
 * dontCatchType.
 */
using UnityEngine;
using System;
using System.Threading.Tasks;
using Fenratro.Mod;

namespace Fenratro.Resource
{
    /// <summary>
    /// Adds a settable Successor, so that providers can be linked one after another.
    /// </summary>
    public interface IChainedResourceProvider : IResourceProvider
    {
        IChainedResourceProvider Successor { get; set; }
    }

    public interface IResourceProvider
    {
        T Load<T>(string path) where T : UnityEngine.Object;
        Task<T> LoadAsync<T>(string path) where T : UnityEngine.Object;
        byte[] LoadBytes(string path);

        void Unload();
        void Unload(string assetPath);

        string[] GetAllBundleReferenceCount();
        Task<bool> LoadSceneAsync(string path);

        void Reset(ICoroutineRunner runner, IModManager modManager, params Type[] dontCatchType);

        bool CheckHasResource(string path);
    }
}
