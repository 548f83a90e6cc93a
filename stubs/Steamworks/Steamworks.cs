// Stand-in for Steamworks.NET (namespace Steamworks): no Steam client here; remote storage works on local files, no stats or achievements.
using System;
using System.IO;
using System.Linq;

namespace Steamworks
{
	public static class SteamFriends
	{
		public static string GetPersonaName() { return string.Empty; }
	}

	// Without a running Steam the stats calls fail, as Steamworks answers when it is not initialised.
	public static class SteamUserStats
	{
		public static bool GetStat(string pchName, out int pData)
		{
			pData = 0;
			return false;
		}

		public static bool SetStat(string pchName, int nData) { return false; }

		public static bool SetAchievement(string pchName) { return false; }

		public static bool ClearAchievement(string pchName) { return false; }

		public static bool StoreStats() { return false; }
	}

	// Remote storage on local files in SteamRemoteStorage/ under the working directory.
	public static class SteamRemoteStorage
	{
		static string Folder { get { return Path.Combine(Directory.GetCurrentDirectory(), "SteamRemoteStorage"); } }

		static string PathOf(string pchFile) { return Path.Combine(Folder, pchFile); }

		static string[] Names() { return Directory.Exists(Folder) ? Directory.GetFiles(Folder).Select(Path.GetFileName).OrderBy(n => n).ToArray() : new string[0]; }

		public static bool FileExists(string pchFile) { return File.Exists(PathOf(pchFile)); }

		public static int GetFileSize(string pchFile) { return FileExists(pchFile) ? (int)new FileInfo(PathOf(pchFile)).Length : 0; }

		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
		{
			if (!FileExists(pchFile))
				return 0;
			var bytes = File.ReadAllBytes(PathOf(pchFile));
			int n = Math.Min(Math.Min(cubDataToRead, pvData.Length), bytes.Length);
			Array.Copy(bytes, pvData, n);
			return n;
		}

		public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
		{
			Directory.CreateDirectory(Folder);
			File.WriteAllBytes(PathOf(pchFile), pvData.Take(cubData).ToArray());
			return true;
		}

		public static bool FileDelete(string pchFile)
		{
			if (!FileExists(pchFile))
				return false;
			File.Delete(PathOf(pchFile));
			return true;
		}

		public static int GetFileCount() { return Names().Length; }

		public static string GetFileNameAndSize(int iFile, out int pnFileSizeInBytes)
		{
			string name = Names()[iFile];
			pnFileSizeInBytes = GetFileSize(name);
			return name;
		}

		public static long GetFileTimestamp(string pchFile) { return FileExists(pchFile) ? new DateTimeOffset(File.GetLastWriteTimeUtc(PathOf(pchFile))).ToUnixTimeSeconds() : 0; }
	}
}
