/*
 * A singleton reads a bundle sheet at startup, telling it which bundle holds each asset and which
 * bundles each one depends on. It loads and unloads bundles from AssetBundlePath with reference
 * counting. A load, sync or async, brings in the dependencies first and adds one reference to
 * every bundle it touches. UnloadBundle takes one reference from the same set and unloads any
 * bundle that reaches zero. An async load puts its pending request into the table before awaiting,
 * so concurrent requests for one bundle share it. The load and unload paths lock the loaded table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace Fenratro.Resource
{
    /// <summary> 管理 AssetBundle 的加载和释放 </summary>
    public class BundleManagerBySheet : IBundleManager
    {
        public readonly string AssetBundlePath = GameConfig.AssetBundlePath;
        private AssetBundleSheet bundleSheet;
        private static BundleManagerBySheet _bundleManager;
        /// <summary>
        /// Keyed by bundle name. An entry made by an async load holds only its pending request
        /// until SetBundle runs.
        /// </summary>
        private Dictionary<string, LoadedBundleReference> loaded = new Dictionary<string, LoadedBundleReference>();//已载入的Bundle
        private Dictionary<string, AssetBundleCreateRequest> awaiters = new Dictionary<string, AssetBundleCreateRequest>();//异步加载中的Bundle

        private BundleManagerBySheet()
        {
            if (File.Exists(GameConfig.AssetBundleSheet))
            {
                byte[] data = File.ReadAllBytes(GameConfig.AssetBundleSheet);
                // A first byte of '{' is read as UTF-8 JSON; any other content as LZ4-compressed
                // MessagePack.
                if (data[0] == '{')
                {
                    bundleSheet = Newtonsoft.Json.JsonConvert.DeserializeObject<AssetBundleSheet>(
                        System.Text.Encoding.UTF8.GetString(data));
                }
                else
                {
                    bundleSheet = MessagePack.LZ4MessagePackSerializer.Deserialize<AssetBundleSheet>(
                        data, MessagePack.Resolvers.ContractlessStandardResolverAllowPrivate.Instance);
                }
            }
            else
            {
                Logger.LogError(GameConfig.AssetBundleSheet + "檔案不存在，此為正式遊戲必要檔案。在編輯器中看到此訊息可不理會。");
                bundleSheet = null;
            }
        }

        public static BundleManagerBySheet Instance()
        {
            if (_bundleManager == null)
            {
                _bundleManager = new BundleManagerBySheet();
            }

            if (_bundleManager.bundleSheet == null)
            {
                // Without a sheet the instance is discarded, so every later Instance() call builds
                // it again and returns null until the sheet file exists.
                _bundleManager = null;
            }

            return _bundleManager;
        }

        /// <summary> 預載 AssetBundle </summary>
        public async static Task PreLoad()
        {
            BundleManagerBySheet manager = Instance();
            if (manager != null)
            {
                await manager.PreloadBundles();
            }
        }

        /// <summary> 預先加載AssetBundle </summary>
        private async Task PreloadBundles()
        {
            List<Task<AssetBundle>> requestList = new List<Task<AssetBundle>>();
            if (bundleSheet != null)
            {
                foreach (var bundle in bundleSheet.BundleList)
                {
                    // loaded grows as each LoadAsync starts, because it adds its entry before its
                    // first await. With a maximum of 10 and 3 bundles already loaded, at most 7
                    // preloads start.
                    if (bundle.Value.FileSizeMB > GameConfig.AssetBundlePreloadSizeMB && loaded.Count < GameConfig.AssetBundleMaxCount)
                    {
                        // Only the bundle itself is loaded here, not its dependencies, and it
                        // keeps a count of 1 until unloaded.
                        requestList.Add(LoadAsync(bundle.Key));
                    }
                }
                await Task.WhenAll(requestList);
            }

            Logger.Log("預載 Bundles 載入完畢.");
        }

        public string GetBundleName(string path)
        {
            if (bundleSheet == null)
            {
                return null;
            }
            return bundleSheet.GetBundleName(path);
        }

        /// <summary> 先同步載入該Bundle所依賴的所有Bundle。 </summary>
        private void LoadAllDependencies(string bundleName)
        {
            // Each load of bundleName adds one reference to every dependency. ReferencedBy records
            // bundleName only when the dependency's entry is first created.
            foreach (string dependency in bundleSheet.GetAllDependencies(bundleName))
            {
                //该依赖bundle是否已经载入.
                if (loaded.ContainsKey(dependency))
                {
                    //增加该Bundle被引用次数.
                    loaded[dependency].AddReference(bundleName);
                    continue;
                }
                //同步方法加載 bundle.
                AssetBundle bundle = AssetBundle.LoadFromFile(AssetBundlePath + dependency);
                if (bundle != null)
                {
                    //构造引用关系.
                    LoadedBundleReference reference = new LoadedBundleReference(bundle);
                    reference.ReferencedBy.Add(bundleName);
                    loaded.Add(dependency, reference);
                }
            }
        }

        public AssetBundle LoadBundle(string bundleName)
        {
            if (bundleSheet == null)
            {
                return null;
            }
            //防止連續call.
            lock (loaded)
            {
                LoadAllDependencies(bundleName);

                //该Bundle是否已经载入.
                if (loaded.ContainsKey(bundleName))
                {
                    //增加该Bundle被引用次数.
                    loaded[bundleName].AddReference(bundleName);
                }
                else
                {
                    //同步方法加載 bundle.
                    AssetBundle bundle = AssetBundle.LoadFromFile(AssetBundlePath + bundleName);
                    if (bundle != null)
                    {
                        // A new entry starts at a count of 1 for this caller.
                        loaded.Add(bundleName, new LoadedBundleReference(bundle));
                    }
                }
                LoadedBundleReference loadedReference;
                return loaded.TryGetValue(bundleName, out loadedReference) ? loadedReference.Bundle : null;
            }
        }

        public async Task<AssetBundle> LoadBundleAsync(string bundleName)
        {
            if (bundleSheet == null)
            {
                return null;
            }
            //加载所有依赖Bundle.
            string[] dependency = bundleSheet.GetAllDependencies(bundleName);
            int count = dependency.Length;
            // The dependencies are awaited one at a time in sheet order before the bundle itself.
            for (var i = 0; i < count; ++i)
            {
                await LoadAsync(dependency[i]);
            }

            //加载该Bundle.
            return await LoadAsync(bundleName);
        }
        // 異步加載
        private async Task<AssetBundle> LoadAsync(string bundleName)
        {
            if (string.IsNullOrEmpty(bundleName))
            {
                return null;
            }

            LoadedBundleReference reference = null;
            //該Bundle是否已經載入.
            lock (loaded)
            {
                if (loaded.ContainsKey(bundleName))
                {
                    // The count is raised even while the entry's request is still pending. In that
                    // case the code goes on to await the same request below.
                    reference = loaded[bundleName];
                    //增加該Bundle被引用次數.
                    reference.AddReference(bundleName);
                    if (reference.Bundle != null)
                    {
                        return reference.Bundle;
                    }
                }
                else
                {
                    // The entry is registered before any await, so a second caller for this name
                    // finds it instead of opening the file again.
                    var bundleRequest = AssetBundle.LoadFromFileAsync(AssetBundlePath + bundleName);
                    reference = new LoadedBundleReference(bundleName, bundleRequest);
                    loaded.Add(bundleName, reference);
                }
            }

            if (reference != null)
            {
                // The await runs outside the lock. SetBundle copies the finished bundle into the
                // entry and clears the request.
                await reference.BundleRequest;
                reference.SetBundle();
            }
            // Null when the file could not be loaded.
            return reference.Bundle;
        }

        /// <summary>卸载引用数量为0的BundleAssets</summary>
        public void UnloadALL()
        {
            HashSet<string> zeroReference = new HashSet<string>();
            foreach (var pair in loaded)
            {
                // Only entries left at a count of zero are unloaded here, with all their loaded
                // objects.
                if (pair.Value.ReferenceCount == 0)
                {
                    //卸载Bundle.
                    pair.Value.Bundle.Unload(true);
                    //记录下该Key值(不能在循环中删除Dictionary项).
                    zeroReference.Add(pair.Key);
                }
            }

            foreach (var pair in zeroReference)
            {
                loaded.Remove(pair);
            }

            // Also frees assets that nothing references any more, not just those from the bundles
            // removed above.
            Resources.UnloadUnusedAssets();
        }

        /// <summary>減少Bundle引用次數, 無人引用時卸载</summary>
        void _unloadBundle(string bundleName, bool unloadAllLoadedObjects = true)
        {
            //查询是否有bundle被加载了
            if (loaded.ContainsKey(bundleName))
            {
                //減少被引用次數.
                bool unloadCurrentBundle = loaded[bundleName].SubReference(bundleName);
                //减少引用次数后，如果没有人引用它了那就直接卸载它.
                if (unloadCurrentBundle)
                {
                    //卸载Bundle.
                    loaded[bundleName].Bundle.Unload(unloadAllLoadedObjects);
                    // With the entry removed, the next load of this name reads the file again.
                    loaded.Remove(bundleName);
                }
            }
        }

        public void UnloadBundle(string bundleName, bool unloadAllLoadedObjects = true)
        {
            if (bundleSheet == null)
            {
                return;
            }
            lock (loaded)
            {
                //卸载依赖的Bundle.
                string[] dependencies = bundleSheet.GetAllDependencies(bundleName);
                // This mirrors the loads, which add one reference to each dependency and to the
                // bundle. If A depends on B, two loads of A give A=2 and B=2. One
                // UnloadBundle("A") leaves 1 and 1, and a second unloads both.
                foreach (string dependency in dependencies)
                {
                    _unloadBundle(dependency, unloadAllLoadedObjects);
                }

                //卸载Bundle.
                _unloadBundle(bundleName, unloadAllLoadedObjects);
            }
        }

        /// <summary>返回Bundle剩余引用计数</summary>
        public string[] GetAllBundleReferenceCount()
        {
            List<string> referenceCount = new List<string>();
            foreach (var pair in loaded)
            {
                //bundle名称(引用次数)Bundle被依赖次数.
                string refer = string.Format("名稱 : {0} 被使用次數 = {1}\r\n",
                    pair.Key, pair.Value.ReferenceCount);
                //加入引用数据被谁依赖.
                foreach (string str in pair.Value.ReferencedBy)
                {
                    refer += string.Format("\t{0}\r\n", str);
                }
                referenceCount.Add(refer);
            }
            //使用名称進行排序
            referenceCount.Sort();
            return referenceCount.ToArray();
        }
    }

    /// <summary>
    /// Holds one bundle, or the pending request that will produce it, with its reference count and
    /// the names of the bundles that first needed it as a dependency.
    /// </summary>
    class LoadedBundleReference
    {
        AssetBundle _bundle;

        public AssetBundle Bundle
        {
            get { return _bundle; }
            set { _bundle = value; }
        }

        public int ReferenceCount { get; private set; }

        public List<string> ReferencedBy { get; private set; }

        private string bundleName = "";
        public AssetBundleCreateRequest BundleRequest;

        //构造函数.
        public LoadedBundleReference(string bundleName, AssetBundleCreateRequest bundleRequest)
        {
            _bundle = null;
            this.BundleRequest = bundleRequest;
            // Starts at 1 for the caller that created the entry.
            ReferenceCount = 1;
            ReferencedBy = new List<string>();
            this.bundleName = bundleName;
        }

        //构造函数.
        public LoadedBundleReference(AssetBundle bundle)
        {
            _bundle = bundle;
            ReferenceCount = 1;
            ReferencedBy = new List<string>();
            // The bundle is read directly here, so it must not be null.
            bundleName = _bundle.name;
        }

        internal void SetBundle()
        {
            // A second call is a no-op, because the request was cleared by the first.
            if (BundleRequest != null)
            {
                _bundle = BundleRequest.assetBundle;
                BundleRequest = null;
            }
	    }

        /// <summary>增加引用次数</summary>
        internal void AddReference(string parent)
        {
            // parent is not used; ReferencedBy stays unchanged.
            ReferenceCount++;
        }

        /// <summary>减少引用次数</summary>
        internal bool SubReference(string parent)
        {
            ReferenceCount--;
            //没人引用它, 返回true.
            if (ReferenceCount == 0)
            {
                return true;
            }
            return false;
        }
    }
}
