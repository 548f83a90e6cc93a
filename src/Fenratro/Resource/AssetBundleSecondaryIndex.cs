/*
 * Lookup tables loaded as MessagePack objects: bundle names map to their info and dependencies,
 * and asset paths map to bundle names. Both dictionaries ignore letter case. A lookup for a
 * missing key returns an empty array or an empty string instead of failing.
 */
using System.Collections.Generic;
using UnityEngine;
using MessagePack;
using System;

namespace Fenratro.Resource
{
    [MessagePackObject(true)]
    public class AssetBundleInfo
    {
        public string AssetBundleName;
        public string[] Dependencies;
        public int FileSizeMB;
    }

    [MessagePackObject(true)]
    public class AssetBundleSheet
    {
        public Dictionary<string, AssetBundleInfo> BundleList = new Dictionary<string, AssetBundleInfo>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> assetBuildInfos = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string[] GetAllDependencies(string name)
        {
            // Trimming removes surrounding whitespace, so " UI/Menu " finds the key "ui/menu".
            string key = name.ToLower().Trim();
            if (BundleList.ContainsKey(key))
            {
                return BundleList[key].Dependencies;
            }
            return new string[0];
        }

        public string GetBundleName(string path)
        {
            string key = path.ToLower().Trim();
            if (assetBuildInfos.ContainsKey(key))
            {
                return assetBuildInfos[key];
            }
            // An empty string means no bundle is recorded for this path.
            return string.Empty;
        }
    }
}
