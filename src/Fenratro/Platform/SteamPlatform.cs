/*
 * Implements the platform, cloud file storage and cloud mod interfaces on top of Steamworks.
 * Initialize sets Steam up by creating a SteamManager game object and reports whether SteamManager
 * came up. Save games and achievement data are read from and written to Steam remote storage. Save
 * methods reduce paths to bare file names and hand byte decoding to GameDataHepler, while
 * achievement data is stored as UTF-8 JSON. The mod interface reports no remote mod support and
 * returns empty or false results.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;
using Newtonsoft.Json;
using Ninject;
using System.Threading.Tasks;
using Fenratro.Data;
using Fenratro.Mod;

namespace Fenratro.Platform
{
    public class SteamPlatform : MonoBehaviour, IPlatform, ICloudFileStorage, ICloudModManager
    {
        [Inject]
        public IKernel Kernel { get; set; }

        public string PlayerName
        {
            get
            {
                return SteamFriends.GetPersonaName();
            }
        }

        SteamManager steam;

        public bool Initialize()
        {
            // Each call creates a new game object, so calling Initialize twice adds a second
            // SteamManager.
            GameObject temp = new GameObject("SteamManager");
            steam = temp.AddComponent<SteamManager>();

            return SteamManager.Initialized;
        }

        public bool SetAchievement(string id, int current_value, int max_value)
        {
            // When the HelloWorld flag is set and remote storage holds more than two files, this
            // reports success without touching any stat.
            if (SteamManager.HelloWorld && GetFileCount() > 2)
            {
                return true;
            }

            bool ret = false;
            // A max_value above 1 marks a progress achievement, so the count is written as a stat;
            // for example, 3 of 10 sets the stat to 3. Otherwise the achievement is unlocked
            // outright and current_value is ignored.
            if (max_value > 1)
            {
                ret = SteamUserStats.SetStat(id, current_value);
            }
            else
            {
                ret = SteamUserStats.SetAchievement(id);
            }

            // StoreStats runs for both branches so the change is committed to Steam; its own
            // result is not part of the return value.
            SteamUserStats.StoreStats();
            return ret;
        }

        public bool ClearAchievement(string id)
        {
            //检测是否为数值类型
            int stat = 0;
            string temp;
            if (SteamUserStats.GetStat(id, out stat))
            {
                //重置数值
                SteamUserStats.SetStat(id, 0);
                // A numeric achievement is cleared under an underscore-prefixed name; for example,
                // id "kills" clears "_kills".
                temp = "_" + id;
            }
            else
            {
                //直接使用id
                temp = id;
            }

            return SteamUserStats.ClearAchievement(temp);
        }

        public AchievementSaveData LoadAchievementFile(string filename)
        {
            if (!SteamRemoteStorage.FileExists(filename))
            {
                // A missing file gives null rather than an empty object.
                return null;
            }

            int size = SteamRemoteStorage.GetFileSize(filename);
            byte[] data = new byte[size];
            // The whole file is read into a buffer sized by GetFileSize and then decoded as UTF-8
            // JSON.
            SteamRemoteStorage.FileRead(filename, data, data.Length);
            string jsonStr = Encoding.UTF8.GetString(data);
            return JsonConvert.DeserializeObject<AchievementSaveData>(jsonStr);
        }

        public bool SaveAchievementFile(AchievementSaveData data, string filename)
        {
            string jsonstr = JsonConvert.SerializeObject(data);
            int len = Encoding.UTF8.GetByteCount(jsonstr);
            byte[] bytes = Encoding.UTF8.GetBytes(jsonstr);
            // Any existing file is deleted first so the new JSON fully replaces it.
            if (SteamRemoteStorage.FileExists(filename))
            {
                SteamRemoteStorage.FileDelete(filename);
            }
            return SteamRemoteStorage.FileWrite(filename, bytes, len);
        }

        public bool CheckWordLegality(string word)
        {
            // Every word is accepted on this platform.
            return true;
        }

        public int GetFileCount()
        {
            return SteamRemoteStorage.GetFileCount();
        }

        public bool IsSaveFileExist(string filename)
        {
            // Only the file-name part is used, so "saves/slot1.sav" checks "slot1.sav".
            return SteamRemoteStorage.FileExists(Path.GetFileName(filename));
        }

        public TitleSave GetFileInfo(string filename)
        {
            if (!IsSaveFileExist(filename))
            {
                return null;
            }

            string file = Path.GetFileName(filename);
            int size = SteamRemoteStorage.GetFileSize(file);
            byte[] data = new byte[size];
            SteamRemoteStorage.FileRead(file, data, data.Length);
            return GameDataHepler.GetTitleSave(data);
        }

        public void CopyFile(string oldFilename, string newFilename)
        {
            // Unlike the save methods, names here go to Steam unchanged. A missing source returns
            // silently, and an existing target is deleted before writing.
            if (!SteamRemoteStorage.FileExists(oldFilename))
            {
                return;
            }
            if (SteamRemoteStorage.FileExists(newFilename))
            {
                SteamRemoteStorage.FileDelete(newFilename);
            }
            int size = SteamRemoteStorage.GetFileSize(oldFilename);
            byte[] bytes = new byte[size];
            // The write uses the byte count that FileRead returned rather than the reported size.
            size = SteamRemoteStorage.FileRead(oldFilename, bytes, size);
            if (!SteamRemoteStorage.FileWrite(newFilename, bytes, size))
            {
                Logger.LogError("CopyFile error, oldFilename = " + oldFilename + ", newFilename = " + newFilename);
            }
        }

        public IList<TitleSave> ListFile()
        {
            List<TitleSave> result = new List<TitleSave>();
            int fileCount = SteamRemoteStorage.GetFileCount();
            int size = 0;
            // Every remote file is visited by index, whatever it holds, and its bytes are passed
            // to GetTitleSave.
            for (int i = 0; i < fileCount; i++)
            {
                string filename = SteamRemoteStorage.GetFileNameAndSize(i, out size);
                byte[] bytes = new byte[size];
                SteamRemoteStorage.FileRead(filename, bytes, size);
                TitleSave titleSave = GameDataHepler.GetTitleSave(bytes);
                result.Add(titleSave);
            }
            return result;
        }

        public GameData LoadFile(string filename)
        {
            // Unlike GetFileInfo, this does not check that the file exists before sizing and
            // reading it.
            string file = Path.GetFileName(filename);
            int size = SteamRemoteStorage.GetFileSize(file);
            byte[] data = new byte[size];
            SteamRemoteStorage.FileRead(file, data, data.Length);
            GameData result = GameDataHepler.LoadFile(data, Kernel);

            // With the HelloWorld flag set, the loaded data gets a fixed player position and
            // frozen time, and GameConfig.EscapeFlag is set.
            if (SteamManager.HelloWorld)
            {
                result.PlayerPostioion = new Vector3(48.48f, 155.22f, -1202.68f);
                result.TimeFreezed = true;
                GameConfig.EscapeFlag = "NoPainNoGain";
            }

            return result;
        }

        public async Task<GameData> LoadFileAsync(string filename)
        {
            // The steps match LoadFile, but the Steam read runs synchronously and only the
            // decoding is awaited.
            string file = Path.GetFileName(filename);
            int size = SteamRemoteStorage.GetFileSize(file);
            byte[] data = new byte[size];
            SteamRemoteStorage.FileRead(file, data, data.Length);
            GameData result = await GameDataHepler.LoadFileAsync(data, Kernel);

            if (SteamManager.HelloWorld)
            {
                result.PlayerPostioion = new Vector3(48.48f, 155.22f, -1202.68f);
                result.TimeFreezed = true;
                GameConfig.EscapeFlag = "NoPainNoGain";
            }

            return result;
        }

        public bool SaveFile(GameData data, string filename)
        {
            string file = Path.GetFileName(filename);
            byte[] saveData = GameDataHepler.SaveFile(data, Kernel);
            // FileWrite replaces any file of the same name without a separate delete.
            return SteamRemoteStorage.FileWrite(file, saveData, saveData.Length);
        }

        public async Task<bool> SaveFileAsync(GameData data, string filename)
        {
            string file = Path.GetFileName(filename);
            // Only serialization is awaited; the Steam write runs after it completes.
            byte[] saveData = await GameDataHepler.SaveFileAsync(data, Kernel);
            return SteamRemoteStorage.FileWrite(file, saveData, saveData.Length);
        }

        public DateTime GetFileTimeStamp(string filename)
        {
            // Steam gives seconds since the Unix epoch in UTC. These are added to the epoch and
            // converted to the machine's local time, so 86400 yields one day after the epoch.
            long unixTimeStamp = SteamRemoteStorage.GetFileTimestamp(Path.GetFileName(filename));
            System.DateTime startTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            DateTime dt = startTime.AddSeconds(unixTimeStamp);
            return dt.ToLocalTime();
        }

        public void DeleteFile(string path)
        {
            SteamRemoteStorage.FileDelete(Path.GetFileName(path));
        }

        /// <summary>
        /// Steam mods are reported as unsupported, so the mod methods below return false or an
        /// empty list without calling Steam.
        /// </summary>
        public bool IsSupportRemoteMod
        {
            get
            {
                return false;
            }
        }

        public Task<bool> UpdateModAsync(ModInfo info, bool create = false)
        {
            return Task.FromResult(false);
        }

        public Task<bool> SyncMods()
        {
            return Task.FromResult(false);
        }

        public List<ModInfo> GetMods()
        {
            return new List<ModInfo>();
        }
    }
}
