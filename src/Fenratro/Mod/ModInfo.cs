/*
 * Holds one mod's metadata as read from and written to its JSON config file. The fields marked
 * JsonIgnore carry runtime-only details (folder, remote version, state, editability) that are
 * filled in after loading and are not serialized.
 */
using System;

namespace Fenratro.Mod
{
    public class ModInfo
    {
        public const string DefaultId = "J2";
        public const string FileName = "Mod.config";

        /// <summary>
        /// Serialized with the rest, so a config written back after a mod is first created keeps
        /// the work id assigned by the sync result.
        /// </summary>
        public ulong UID;
        public string Id = ModInfo.DefaultId;
        public string Name = GameConfig.DefaultModName;
        public string Version = string.Empty;
        public string Author = string.Empty;
        public string Description = string.Empty;
        [Newtonsoft.Json.JsonIgnore]
        public string FolderPath = string.Empty;
        [Newtonsoft.Json.JsonIgnore]
        public string RemoteVersion = string.Empty;
        [Newtonsoft.Json.JsonIgnore]
        public ModState State;
        [Newtonsoft.Json.JsonIgnore]
        public bool IsEditable;

        public override string ToString()
        {
            return string.Format("UID = {0}, Id = {1}, Name = {2}, Ver = {3}, RemoteVer = {4}, Desc = {5}, Folder = {6}", 
                this.UID, this.Id, this.Name, this.Version, this.RemoteVersion, this.Description, this.FolderPath);
        }
    }
}
