// Stand-in for WeGame RailSDK (namespace rail): the licence check always refuses; storage works on local files; no achievements, no workshop works.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace rail
{
	public enum RailResult { kSuccess, kFailure }

	public enum RAILEventID
	{
		kRailEventSystemStateChanged,
		kRailEventAchievementPlayerAchievementReceived,
		kRailEventAchievementPlayerAchievementStored,
		kRailEventUserSpaceSyncResult,
		kRailEventUserSpaceGetMySubscribedWorksResult,
		kRailEventUserSpaceUpdateMetadataResult,
	}

	public enum RailSystemState { kSystemStatePlatformOffline, kSystemStatePlatformExit }

	public enum EnumRailDirtyWordsType { kRailDirtyWordsTypeNormalAllowWords }

	public enum EnumRailSpaceWorkType { kRailSpaceWorkTypeMod }

	public enum EnumRailSpaceWorkState { kRailSpaceWorkStateNone }

	public class RailGameID
	{
		public ulong id_;

		public RailGameID(ulong id) { id_ = id; }
	}

	public class RailID
	{
	}

	public class SpaceWorkID
	{
		public ulong id_;

		public SpaceWorkID(ulong id) { id_ = id; }

		public override string ToString() { return id_.ToString(); }
	}

	public class EventBase
	{
		public RailGameID game_id;
		public RailID rail_id;
		public RailResult result;
		public string user_data;
	}

	public class RailSystemStateChanged : EventBase
	{
		public RailSystemState state;
	}

	public class RailSpaceWorkDescriptor
	{
		public SpaceWorkID id;
		public string name;
	}

	public class AsyncGetMySubscribedWorksResult : EventBase
	{
		public List<RailSpaceWorkDescriptor> spacework_descriptors = new List<RailSpaceWorkDescriptor>();
	}

	public class QueryMySubscribedSpaceWorksResult
	{
		public List<RailSpaceWorkDescriptor> spacework_descriptors = new List<RailSpaceWorkDescriptor>();
	}

	public class SyncSpaceWorkResult : EventBase
	{
		public SpaceWorkID id;
	}

	public class AsyncUpdateMetadataResult : EventBase
	{
	}

	public class RailDirtyWordsCheckResult
	{
		public EnumRailDirtyWordsType dirty_type;
	}

	public delegate void RailEventCallBackHandler(RAILEventID event_id, EventBase data);

	// Callbacks by event; events queued by async calls are delivered on RailFireEvents.
	public class RailCallBackHelper
	{
		public static readonly RailCallBackHelper Instance = new RailCallBackHelper();

		readonly Dictionary<RAILEventID, RailEventCallBackHandler> handlers = new Dictionary<RAILEventID, RailEventCallBackHandler>();
		internal readonly Queue<(RAILEventID, EventBase)> pending = new Queue<(RAILEventID, EventBase)>();

		public void RegisterCallback(RAILEventID event_id, RailEventCallBackHandler handler)
		{
			handlers[event_id] = handlers.TryGetValue(event_id, out var h) ? h + handler : handler;
		}

		public void UnregisterCallback(RAILEventID event_id) { handlers.Remove(event_id); }

		public void UnregisterCallback(RAILEventID event_id, RailEventCallBackHandler handler)
		{
			if (handlers.TryGetValue(event_id, out var h))
				handlers[event_id] = h - handler;
		}

		internal void Fire()
		{
			while (pending.Count > 0)
			{
				var (id, data) = pending.Dequeue();
				if (handlers.TryGetValue(id, out var h))
					h?.Invoke(id, data);
			}
		}
	}

	public static class rail_api
	{
		static readonly IRailFactory factory = new IRailFactory();

		// The licence check: this machine never passes it, a restart through the WeGame client is always asked for.
		public static bool RailNeedRestartAppForCheckingEnvironment(RailGameID game_id, int argc, string[] argv) { return true; }

		public static bool RailInitialize() { return false; }

		public static void RailFinalize() { }

		public static void RailFireEvents() { RailCallBackHelper.Instance.Fire(); }

		public static IRailFactory RailFactory() { return factory; }
	}

	public class IRailFactory
	{
		readonly IRailPlayer player = new IRailPlayer();
		readonly IRailStorageHelper storage = new IRailStorageHelper();

		public IRailPlayer RailPlayer() { return player; }

		public IRailAchievementHelper RailAchievementHelper() { return new IRailAchievementHelper(); }

		public IRailStorageHelper RailStorageHelper() { return storage; }

		public IRailUtils RailUtils() { return new IRailUtils(); }

		public IRailUserSpaceHelper RailUserSpaceHelper() { return new IRailUserSpaceHelper(); }
	}

	// Nobody is signed in: no name; the data path is the local storage folder.
	public class IRailPlayer
	{
		public RailResult GetPlayerName(out string name)
		{
			name = string.Empty;
			return RailResult.kFailure;
		}

		public RailResult GetPlayerDataPath(out string path)
		{
			path = IRailStorageHelper.Folder;
			return RailResult.kSuccess;
		}

		public RailID GetRailID() { return new RailID(); }
	}

	public class IRailAchievementHelper
	{
		public IRailPlayerAchievement CreatePlayerAchievement(RailID rail_id) { return new IRailPlayerAchievement(); }
	}

	// A player without the platform has no achievements: nothing is received, stored or cancelled.
	public class IRailPlayerAchievement
	{
		public RailResult AsyncRequestAchievement(string user_data) { return RailResult.kFailure; }

		public RailResult AsyncTriggerAchievementProgress(string name, uint current, uint max) { return RailResult.kFailure; }

		public RailResult CancelAchievement(string name) { return RailResult.kFailure; }
	}

	// No dirty-word list without the platform: the result stays "allowed".
	public class IRailUtils
	{
		public RailResult DirtyWordsFilter(string words, bool replace_sensitive, RailDirtyWordsCheckResult check_result) { return RailResult.kFailure; }
	}

	// Cloud storage on local files in RailStorage/ under the working directory.
	public class IRailStorageHelper
	{
		internal static string Folder { get { return Path.Combine(Directory.GetCurrentDirectory(), "RailStorage"); } }

		static string PathOf(string filename) { return Path.Combine(Folder, filename); }

		public bool IsFileExist(string filename) { return File.Exists(PathOf(filename)); }

		public IRailFile OpenFile(string filename) { return OpenFile(filename, out _); }

		public IRailFile OpenFile(string filename, out RailResult result)
		{
			result = IsFileExist(filename) ? RailResult.kSuccess : RailResult.kFailure;
			return new IRailFile(PathOf(filename), result == RailResult.kSuccess ? File.ReadAllBytes(PathOf(filename)) : new byte[0]);
		}

		public IRailFile CreateFile(string filename) { return CreateFile(filename, out _); }

		public IRailFile CreateFile(string filename, out RailResult result)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(PathOf(filename)));
			File.WriteAllBytes(PathOf(filename), new byte[0]);
			result = RailResult.kSuccess;
			return new IRailFile(PathOf(filename), new byte[0]);
		}

		public RailResult RemoveFile(string filename)
		{
			if (!IsFileExist(filename))
				return RailResult.kFailure;
			File.Delete(PathOf(filename));
			return RailResult.kSuccess;
		}

		public uint GetFileCount() { return (uint)Names().Count; }

		// Fills the list with the file names; the caller reads true as a failure.
		public bool ListFiles(List<string> filelist)
		{
			filelist.AddRange(Names());
			return false;
		}

		static List<string> Names()
		{
			return Directory.Exists(Folder) ? Directory.GetFiles(Folder, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(Folder, f).Replace('\\', '/')).OrderBy(n => n).ToList() : new List<string>();
		}
	}

	public class IRailFile
	{
		readonly string path;
		readonly MemoryStream content;
		bool changed;

		internal IRailFile(string path, byte[] bytes)
		{
			this.path = path;
			content = new MemoryStream();
			content.Write(bytes, 0, bytes.Length);
			content.Position = 0;
		}

		public uint GetSize() { return (uint)content.Length; }

		public uint Read(byte[] buff, uint bytes_to_read) { return (uint)content.Read(buff, 0, (int)System.Math.Min(bytes_to_read, (uint)buff.Length)); }

		public uint Read(byte[] buff, uint bytes_to_read, out RailResult result)
		{
			result = RailResult.kSuccess;
			return Read(buff, bytes_to_read);
		}

		public uint Write(byte[] buff, uint bytes_to_write)
		{
			content.Write(buff, 0, (int)bytes_to_write);
			changed = true;
			return bytes_to_write;
		}

		public uint Write(byte[] buff, uint bytes_to_write, out RailResult result)
		{
			result = RailResult.kSuccess;
			return Write(buff, bytes_to_write);
		}

		public void Close()
		{
			if (changed)
				File.WriteAllBytes(path, content.ToArray());
			changed = false;
		}

		public void Release() { content.Dispose(); }
	}

	// The workshop of a player without works: the subscription lists are empty, nothing syncs.
	public class IRailUserSpaceHelper
	{
		public IRailSpaceWork CreateSpaceWork(EnumRailSpaceWorkType type) { return new IRailSpaceWork(new SpaceWorkID(0)); }

		public IRailSpaceWork OpenSpaceWork(SpaceWorkID id) { return new IRailSpaceWork(id); }

		public RailResult AsyncGetMySubscribedWorks(uint offset, uint max_works, EnumRailSpaceWorkType type)
		{
			RailCallBackHelper.Instance.pending.Enqueue((RAILEventID.kRailEventUserSpaceGetMySubscribedWorksResult, new AsyncGetMySubscribedWorksResult { result = RailResult.kSuccess }));
			return RailResult.kSuccess;
		}

		public RailResult GetMySubscribedWorks(uint offset, uint max_works, EnumRailSpaceWorkType type, QueryMySubscribedSpaceWorksResult result) { return RailResult.kSuccess; }
	}

	public class IRailSpaceWork
	{
		readonly SpaceWorkID id;

		internal IRailSpaceWork(SpaceWorkID id) { this.id = id; }

		public SpaceWorkID GetSpaceWorkID() { return id; }

		public RailResult SetName(string name) { return RailResult.kFailure; }

		public RailResult SetDescription(string description) { return RailResult.kFailure; }

		public RailResult SetVersion(string version) { return RailResult.kFailure; }

		public RailResult SetMetadata(string key, string value) { return RailResult.kFailure; }

		public RailResult SetContentFromFolder(string path) { return RailResult.kFailure; }

		public RailResult SetPreviewImage(string path_filename) { return RailResult.kFailure; }

		public RailResult StartSync(string user_data) { return RailResult.kFailure; }

		public RailResult AsyncUpdateMetadata(string user_data) { return RailResult.kFailure; }

		public RailResult GetName(out string name) { name = string.Empty; return RailResult.kFailure; }

		public RailResult GetVersion(out string version) { version = string.Empty; return RailResult.kFailure; }

		public RailResult GetLocalVersion(out string version) { version = string.Empty; return RailResult.kFailure; }

		public ulong GetWorkFileSize() { return 0; }

		public EnumRailSpaceWorkState GetState() { return EnumRailSpaceWorkState.kRailSpaceWorkStateNone; }

		public RailResult GetWorkLocalFolder(out string path) { path = string.Empty; return RailResult.kFailure; }

		public void Close() { }
	}
}
