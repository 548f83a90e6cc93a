/*
 * Loads assets and scenes out of AssetBundles through the shared bundle manager obtained in the
 * constructor. Each entry point turns the path into an "Assets/"-prefixed project path and asks
 * the manager which bundle holds it. It then loads that bundle, which first loads the bundle's
 * dependencies and adds a reference to each, and reads the asset or scene out of it. Unload by
 * asset path releases that bundle again in the manager, and ToString prints the manager's
 * reference-count listing. When no manager could be created, Load and LoadAsync log an error and
 * return null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Fenratro.Resource
{
    public class AssetBundleResourceProvider : ObjectResourceProvider
    {
        IBundleManager assetbundles;

        public AssetBundleResourceProvider(ICoroutineRunner runner)
            : base(runner)
        {
            // Instance() returns null when no bundle sheet was read, so assetbundles can be null
            // from here on; CheckActive reports exactly that case.
            assetbundles = BundleManagerBySheet.Instance();
        }

        /// <summary> 實例是否建立。 </summary>
        public bool CheckActive()
        {
            if (this.assetbundles != null)
            {
                return true;
            }
            return false;
        }

        public override T Load<T>(string path)
        {
            if (this.assetbundles == null)
            {
                Logger.LogError("BundleManager 初始化出了問題");
                return null;
            }
            string finalPath = string.Empty;
            // Bundle lookups are keyed on the full project path, so "Textures/a.png" becomes
            // "Assets/Textures/a.png". A path already starting with "Assets/" or "assets/" is kept
            // as is.
            if (!path.StartsWith("Assets/") && !path.StartsWith("assets/"))
            {
                finalPath = "Assets/" + path;
            }
            else
            {
                finalPath = path;
            }
            string assetBundleName = assetbundles.GetBundleName(finalPath);
            // A null or empty name means the sheet maps no bundle to this path.
            if (String.IsNullOrEmpty(assetBundleName))
            {
                return null;
            }
            // Each call adds a reference to the bundle and each of its dependencies, which only an
            // Unload releases. The reference is taken even when the asset check below then returns
            // null.
            UnityEngine.AssetBundle bundle = assetbundles.LoadBundle(assetBundleName);
            if (bundle == null)
            {
                return null;
            }

            if (!bundle.Contains(finalPath))
            {
                return null;
            }
            T ret = null;
            // A prefab is stored as a GameObject, so a MonoBehaviour type is read by loading the
            // GameObject and taking that component from it. Any other T is loaded directly.
            if (finalPath.EndsWith(".prefab") && typeof(MonoBehaviour).IsAssignableFrom(typeof(T)))
            {
                ret = bundle.LoadAsset<GameObject>(finalPath).GetComponent<T>();
            }
            else
            {
                ret = bundle.LoadAsset<T>(finalPath);
            }
            return ret;
        }

        /// <summary> 異步加载, 泛型必须派生自 UnityEngine.Object </summary>
        public async override Task<T> LoadAsync<T>(string path)
        {
            if (assetbundles == null)
            {
                Logger.LogError("BundleManager 初始化出了問題");
                return null;
            }
            //完整的Asset文件路径.
            string finalPath = string.Empty;
            // Only the exact "Assets/" prefix is recognized here, so "assets/x" becomes
            // "Assets/assets/x".
            if (!path.StartsWith("Assets/"))
            {
                finalPath = "Assets/" + path;
            }
            else
            {
                finalPath = path;
            }
            string assetBundleName = assetbundles.GetBundleName(finalPath);
            if (assetBundleName == null)
            {
                return null;
            }
            //从AssetBundle管理器中讀取ab.
            Task<AssetBundle> request = assetbundles.LoadBundleAsync(assetBundleName);
            // The returned task loads the dependencies one after another and then the bundle
            // itself.
            if (request == null)
            {
                return null;
            }
            await request;
            if (request.Result == null)
            {
                return null;
            }
            //當ab中不包含目標資源时直接返回.
            if (!request.Result.Contains(finalPath))
            {
                return null;
            }
            // No prefab-to-component step is done here, so T must be the stored asset type. If it
            // is not, the `as T` below yields null.
            AssetBundleRequest requestRes = request.Result.LoadAssetAsync<T>(finalPath);
            if (requestRes == null)
            {
                return null;
            }
            await requestRes;
            return requestRes.asset as T;
        }

        /// <summary> 异步加载场景 </summary>
        public async override Task<bool> LoadSceneAsync(string path)
        {
            string scenePath = path;
            // The prefix test ignores case, so "assets/Scenes/a.unity" is used unchanged.
            if (!scenePath.StartsWith("Assets/", StringComparison.OrdinalIgnoreCase))
            {
                scenePath = "Assets/" + scenePath;
            }
            string bundleName = assetbundles.GetBundleName(scenePath);
            if (bundleName == null)
            {
                Logger.Log("AssetBundleResourceProvider bundleName == null");
                return false;
            }

            // The scene can be found by path only once its bundle is loaded, so the bundle load
            // must finish before SceneManager is called.
            Task<AssetBundle> request = assetbundles.LoadBundleAsync(bundleName);
            if (request == null)
            {
                Logger.Log("AssetBundleResourceProvider request == null");
                return false;
            }

            await request;
            if (request.Result == null)
            {
                Logger.Log("AssetBundleResourceProvider request.Result == null");
                return false;
            }

            // Additive mode keeps the scenes that are already open.
            AsyncOperation sceneRequest =
                UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(scenePath, UnityEngine.SceneManagement.LoadSceneMode.Additive);

            if (sceneRequest == null)
            {
                Logger.Log("AssetBundleResourceProvider sceneRequest == null");
                return false;
            }
            await sceneRequest;

            return sceneRequest.isDone;
        }

        public override void Unload(string assetPath)
        {
            // Contains rather than StartsWith: any path with "Assets/" anywhere in it, even
            // "Mods/Assets/x", gets no prefix.
            if (!assetPath.Contains("Assets/"))
            {
                assetPath = "Assets/" + assetPath;
            }

            string assetBundleName = assetbundles.GetBundleName(assetPath);
            if (String.IsNullOrEmpty(assetBundleName))
            {
                return;
            }

            // Removes one reference from the bundle and each dependency. A bundle is unloaded,
            // together with its loaded objects, only when its count reaches zero.
            assetbundles.UnloadBundle(assetBundleName);//卸载Asset所在的AssetBundle.
        }



        public override string[] GetAllBundleReferenceCount()
        {
            return assetbundles.GetAllBundleReferenceCount();
        }

        public override string ToString()
        {
            string bundleNames = string.Empty;
            string[] referenceCountArray = GetAllBundleReferenceCount();
            for (int i = 0; i < referenceCountArray.Length; ++i)
            {
                // Each entry already ends in "\r\n", so the extra one leaves a blank line between
                // bundles.
                bundleNames += referenceCountArray[i] + "\r\n";
            }

            return bundleNames;
        }

        /// <summary>
        /// The parameterless overload does nothing, so no bundle is released by it.
        /// </summary>
        public override void Unload()
        {
        }
    }
}
