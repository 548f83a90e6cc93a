/*
 * Loads assets from Unity's Resources folders and caches each result under the exact path it was
 * requested with. Resources paths carry no extension, so everything after the last dot is cut:
 * "UI/icon.png" loads "UI/icon". Null results are cached too, so a missing asset is not looked up
 * again for that path.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Fenratro.Resource
{
    public class BuiltinResourceProvider : ObjectResourceProvider
    {
        Dictionary<string, Object> Loaded = new Dictionary<string, Object>();//已加载

        Dictionary<string, ResourceRequest> Loading = new Dictionary<string, ResourceRequest>();//正在加载

        public BuiltinResourceProvider(ICoroutineRunner runner) : base(runner)
        {
        }

        public override T Load<T>(string path)
        {
            int index = path.LastIndexOf('.');
            string fileName = path;
            if (index != -1)
            {
                fileName = path.Substring(0, index);
            }

            // The cache key keeps the extension, and the entry is cast with `as`. A later call for
            // the same path with a different T therefore gets null instead of a fresh load.
            if (Loaded.ContainsKey(path))
            {
                return Loaded[path] as T;
            }

            T asset = Resources.Load<T>(fileName);
            Loaded.Add(path, asset);
            return asset;
        }

        public async override Task<T> LoadAsync<T>(string path)
        {
            if (Loaded.ContainsKey(path))
            {
                return Loaded[path] as T;
            }
            int index = path.LastIndexOf('.');
            string fileName = index != -1 ? path.Substring(0, index) : path;
            ResourceRequest request = Resources.LoadAsync<T>(fileName);
            if (request == null)
            {
                // A null request is cached as a missing asset for this path.
                Loaded.Add(path, null);
                return null;
            }
            await request;
            // Another call for the same path can finish while this one awaits. The check keeps
            // Dictionary.Add from throwing on the duplicate key, and the first stored result wins.
            if (Loaded.ContainsKey(path) == false)
            {
                Loaded.Add(path, request.asset);
            }
            return request.asset as T;
        }
    }
}
