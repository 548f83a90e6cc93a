/*
 * MessagePack data shapes for the asset-bundle build record, plus helpers that convert between
 * DateTime and milliseconds since the Unix epoch. AssetBundleRecord holds three string-keyed
 * dictionaries: asset-to-bundle names, per-bundle build info, and per-bundle patch info with a
 * last-write timestamp.
 */
using MessagePack;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Resource
{
    public class TimeChanger
    {
        public static long GetTimestamp(DateTime dateTime)
        {
            DateTime dt1970 = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // A tick is 100 ns, so dividing by 10000 gives milliseconds; e.g. one second after the
            // epoch is 10,000,000 ticks and returns 1000.
            return (dateTime.Ticks - dt1970.Ticks) / 10000;
        }

        public static DateTime GetDateTime(long timestamp)
        {
            DateTime dt1970 = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Multiplies milliseconds back into ticks; the result has Unspecified kind, and
            // neither direction converts time zones.
            return new DateTime(dt1970.Ticks + timestamp * 10000);
        }
    }

    public class FileRecord
    {
        public long LastTimeTick { get; set; }
        public string LastWriteTime
        {
            get
            {
                // "G" uses the current culture's short date and long time pattern.
                return TimeChanger.GetDateTime(LastTimeTick).ToString("G");
            }
        }
    }

    public class AssetBuildInfo
    {
        public string AssetBundleName { get; set; }
    }

    /// <summary>
    /// With true, MessagePack keys each member by its name instead of by an index.
    /// </summary>
    [MessagePackObject(true)]
    public class BundleBuildInfo
    {
        public string AssetBundleGroup { get; set; }
        public int PackNumber = 0;
    }


    public class BundlePatchInfo : FileRecord
    {
        public string AssetBundleName { get; set; }
    }

    [MessagePackObject(true)]
    public class AssetBundleRecord
    {
        public Dictionary<string, string> assetBuildInfos = new Dictionary<string, string>();
        public Dictionary<string, BundleBuildInfo> bundleBuildInfos = new Dictionary<string, BundleBuildInfo>();
        public Dictionary<string, BundlePatchInfo> bundlePatchInfos = new Dictionary<string, BundlePatchInfo>();
    }
}
