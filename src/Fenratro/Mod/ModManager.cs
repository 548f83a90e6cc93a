/*
 * Keeps a registry of mods: one built-in default, local mods found as Mod.config files under the
 * game's mod directory, and remote mods supplied by the platform. Refresh rebuilds both tables;
 * the current selection is stored in SystemSetting as an id plus a remote flag, and lookups pick
 * the table from that flag. SetMod switches the selection, persists it and reloads game resources
 * and data when it changes.
 */
using Fenratro.Data;
using Fenratro.Platform;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace Fenratro.Mod
{
    public class ModManager : IModManager
    {
        private SystemSetting systemSetting;
        private IPlatform platform;
        private Dictionary<string, (ModInfo info, string path)> localMods = new Dictionary<string, (ModInfo info, string path)>();
        private Dictionary<string, (ModInfo info, string path)> remoteMods = new Dictionary<string, (ModInfo info, string path)>();

        public ModManager(SystemSetting systemSetting, IPlatform platform)
        {
            this.systemSetting = systemSetting;
            this.platform = platform;

            Refresh();

            // For any current mod except "J2", reads the mod's ModInfo.FileName file from its
            // folder and parses it as a GameConfig.
            if (systemSetting.CurrentMod != "J2")
            {
                string path = string.Empty;
                var dic = systemSetting.IsRemoteMod ? remoteMods : localMods;
                if (dic.ContainsKey(systemSetting.CurrentMod))
                {
                    path = Path.Combine(dic[systemSetting.CurrentMod].path, ModInfo.FileName);
                }

                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    var config = JsonConvert.DeserializeObject<GameConfig>(File.ReadAllText(path));
                }
            }
        }

        /// <summary>
        /// Clears and refills both tables; the default ModInfo is always registered first, so a
        /// local mod with the same id is skipped.
        /// </summary>
        public void Refresh()
        {
            localMods.Clear();
            remoteMods.Clear();

            var originalMod = new ModInfo();

            localMods.Add(originalMod.Id, (originalMod, originalMod.FolderPath));

            // 追加mod的分析
            string folderPath = Path.Combine(Path.GetDirectoryName(Application.dataPath), GameConfig.ModDirectory);
            if (Directory.Exists(folderPath))
            {
                DirectoryInfo modDirectory = new DirectoryInfo(folderPath);
                foreach (var configInfo in modDirectory.GetFiles("Mod.config", SearchOption.AllDirectories))
                {
                    string dictionaryName = configInfo.Directory.Name;
                    string dictionaryPath = configInfo.Directory.FullName;
                    string configPath = Path.Combine(dictionaryPath, "Mod.config");
                    if (!File.Exists(configPath))
                        continue;
                    ModInfo info;
                    try
                    {
                        info = JsonConvert.DeserializeObject<ModInfo>(File.ReadAllText(configPath));
                    }
                    catch (JsonException)
                    {
                        // A Mod.config with malformed JSON is skipped rather than stopping the
                        // scan.
                        continue;
                    }
                    if (info == null)
                        continue;
                    string id = info.Id;
                    // The folder on disk overrides any folder path written inside the config, and
                    // the first config found for an id wins.
                    info.FolderPath = dictionaryPath;
                    if (!localMods.ContainsKey(id))
                        localMods.Add(id, (info, dictionaryPath));
                }
            }

            // Remote mods are only queried when the platform supports them; duplicate ids keep the
            // first entry.
            if (platform.IsSupportRemoteMod)
            {
                var mods = platform.GetMods();
                if (mods != null)
                {
                    for (int i = 0; i < mods.Count; i++)
                    {
                        var info = mods[i];
                        if (!remoteMods.ContainsKey(info.Id))
                            remoteMods.Add(mods[i].Id, (mods[i], mods[i].FolderPath));
                    }
                }
            }
        }

        /// <summary>
        /// Falls back to a default ModInfo when the current id is not in the selected table.
        /// </summary>
        public ModInfo GetCurrentModInfo()
        {
            string currentMod = systemSetting.CurrentMod;
            var dic = systemSetting.IsRemoteMod ? remoteMods : localMods;
            if (dic.ContainsKey(currentMod))
            {
                return dic[currentMod].info;
            }

            return new ModInfo();
        }

        public string GetCurrentModPath()
        {
            string currentMod = systemSetting.CurrentMod;
            var dic = systemSetting.IsRemoteMod ? remoteMods : localMods;
            if (dic.ContainsKey(currentMod))
            {
                return dic[currentMod].path;
            }
            return string.Empty;
        }

        /// <summary>
        /// Lazily yields local mods and then remote ones, so it reflects the tables at enumeration
        /// time.
        /// </summary>
        public IEnumerable<ModInfo> GetModInfos()
        {
            foreach (var item in localMods.Values)
            {
                yield return item.info;
            }

            foreach (var item in remoteMods.Values)
            {
                yield return item.info;
            }
        }

        /// <summary>
        /// Resetting resources and reloading data from "Config/TextFiles/" only happens when the id
        /// or remote flag actually changes. An unknown id falls back to the default id in the local
        /// table.
        /// </summary>
        public async Task<ModInfo> SetMod(string id, bool isRemote = false)
        {
            Logger.Log("Set mod id = " + id + ", IsRemote = " + isRemote, Logger.LogLevel.MESSAGE, "white");
            var dict = isRemote ? remoteMods : localMods;
            if (dict.ContainsKey(id))
            {
                if (systemSetting.CurrentMod != id || systemSetting.IsRemoteMod != isRemote)
                {
                    systemSetting.CurrentMod = id;
                    systemSetting.IsRemoteMod = isRemote;
                    systemSetting.SaveToFile();

                    Game.Resource.Reset(Game.Updater, this);
                    await Game.Data.RestAsync(Game.Resource, "Config/TextFiles/");
                }
                return dict[id].info;
            }
            else
            {
                return await SetMod(ModInfo.DefaultId);
            }
        }
    }
}
