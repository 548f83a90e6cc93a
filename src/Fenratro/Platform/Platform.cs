/*
 * Platform layer with native calls into the FenratroCubeApi library for startup, initialization,
 * shutdown, restart checks, the install path and achievements. It also defines interfaces for
 * cloud save storage and remote mods, which IPlatform combines with further platform services.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Ninject;

using Fenratro.Data;
using Fenratro.Mod;

namespace Fenratro.Platform
{
    #region 內部引用
    /// <summary>
    /// An internal static holder of P/Invoke declarations; every one uses the Cdecl calling
    /// convention and the same library name.
    /// </summary>
    internal static class CubeAPIWrapper
    {
        /// <summary>
        /// The runtime resolves this bare name to a platform-specific file, such as a .dll or .so,
        /// when the first call is made.
        /// </summary>
        internal const string NativeLibraryName = "FenratroCubeApi";

        /// <summary>
        /// MarshalAs I1 reads the native return as a one-byte bool; without it, P/Invoke expects a
        /// four-byte BOOL.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(NativeLibraryName,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.I1)]
        public extern static bool FenratroCubeApiStart();

        [System.Runtime.InteropServices.DllImport(NativeLibraryName,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.I1)]
        public extern static bool CubeInitialize();

        /// <summary>
        /// This declaration and those below it, except IsNeedRestartApp, have no MarshalAs, so
        /// their bool returns use the default four-byte marshalling.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(NativeLibraryName,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static bool CubeShutdown();

        /// <summary>
        /// The app id is passed as a 64-bit integer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(NativeLibraryName,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.I1)]
        public extern static bool IsNeedRestartApp(Int64 unOwnAppID);

        [System.Runtime.InteropServices.DllImport(NativeLibraryName,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static bool IsCubeRunnging();

        [System.Runtime.InteropServices.DllImport(NativeLibraryName,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static string GetCubeInstallPath();

        /// <summary>
        /// No CharSet is given, so string arguments here are marshalled as ANSI.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(NativeLibraryName,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        extern public static bool SetAchievement(string apiName);

        /// <summary>
        /// Progress uses 64-bit current and unlock values, so the int values that
        /// IPlatform.SetAchievement takes widen to Int64 without a cast.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(NativeLibraryName,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        extern public static bool SetAchievementProgress(string apiName, Int64 currentValue, Int64 unlockValue);

        [System.Runtime.InteropServices.DllImport(NativeLibraryName,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        extern public static bool ClearAchievement(string apiName);

    }
    #endregion

    /// <summary>
    /// Save file storage keyed by filename. Loads and saves come in synchronous and Task-returning
    /// pairs, and ListFile returns TitleSave entries.
    /// </summary>
    public interface ICloudFileStorage
    {
        int GetFileCount();
        bool IsSaveFileExist(string filename);
        TitleSave GetFileInfo(string filename);
        GameData LoadFile(string filename);
        Task<GameData> LoadFileAsync(string filename);
        bool SaveFile(GameData data, string filename);
        Task<bool> SaveFileAsync(GameData data, string filename);
        void DeleteFile(string filename);
        void CopyFile(string oldFilename, string newFilename);

        /// <summary>
        /// 清單
        /// </summary>
        IList<TitleSave> ListFile();

        DateTime GetFileTimeStamp(string filename);
    }

    /// <summary>
    /// Remote mod access; the create flag of UpdateModAsync defaults to false.
    /// </summary>
    public interface ICloudModManager
    {
        bool IsSupportRemoteMod { get; }
        Task<bool> UpdateModAsync(ModInfo info, bool create = false);
        Task<bool> SyncMods();
        List<ModInfo> GetMods();
    }

    /// <summary>
    /// Combines file storage and mod management with a settable Ninject IKernel, achievements,
    /// player name and a word legality check.
    /// </summary>
    public interface IPlatform : ICloudFileStorage, ICloudModManager
    {
        IKernel Kernel { get; set; }
        string PlayerName { get; }
        bool Initialize();
        bool SetAchievement(string id, int current_value, int max_value);
        bool ClearAchievement(string id);
        AchievementSaveData LoadAchievementFile(string filename);
        bool SaveAchievementFile(AchievementSaveData data, string filename);
        bool CheckWordLegality(string word);
    }
}
