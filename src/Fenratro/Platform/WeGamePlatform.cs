/*
 * Wraps the rail SDK as a persistent Unity component that serves as the game's platform, cloud
 * save storage and mod manager. Initialize must succeed once before anything else is used. After
 * that, Update pumps SDK events every frame, and every asynchronous request here depends on that
 * pumping to reach its registered callback. Saves and achievement data are whole files in the
 * SDK's cloud storage, read into one buffer and handed to GameDataHepler or Newtonsoft.Json. Mods
 * are user-space works: they are uploaded from a local folder, synced in a one-at-a-time queue, or
 * listed from their local folders. Fields shared across calls are the achievement handle, its
 * ready flag and the mod-update failure flag, all set from callbacks.
 */
using Fenratro.Data;
using Fenratro.Mod;
using Ionic.Zip;
using rail;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace Fenratro.Platform
{
    public class WeGamePlatform : MonoBehaviour, IPlatform, ICloudFileStorage, ICloudModManager
    {
        /// <summary>
        /// Queries the SDK player object on every read rather than caching the name.
        /// </summary>
        public string PlayerName
        {
            get
            {
                string player_name = string.Empty;
                rail.rail_api.RailFactory().RailPlayer().GetPlayerName(out player_name);
				return player_name;
            }
        }
		/// <summary>
		/// everInitialize is set only after RailInitialize succeeds, so a failed attempt can be
		/// retried. initialized records the last RailInitialize result.
		/// </summary>
		private bool everInitialize;
		private bool initialized;
		/// <summary>
		/// Created in _SetAchievement. AchievementSuccess becomes true only when the asynchronous
		/// achievement request reports success, and SetAchievement and ClearAchievement refuse to
		/// act until then.
		/// </summary>
		private rail.IRailPlayerAchievement playerAchievement;
		private bool AchievementSuccess = false;
		/// <summary>
		/// Set by the mod sync paths on failure, then read and cleared by the completion callback
		/// in UpdateModAsync. It is shared by all mod updates on this instance.
		/// </summary>
		private bool modUpdateFailed = false;

        [Ninject.Inject]
        public Ninject.IKernel Kernel { get; set; }

		/// <summary>
		/// The order matters: the restart check runs before RailInitialize, and achievements and
		/// the system-state listener are set up only after initialization succeeds. Any failure
		/// returns false, though by then the object has already been marked to survive scene loads.
		/// </summary>
		public bool Initialize()
		{
			// 不允許再次初始化
			if (everInitialize)
			{
				Logger.LogError("Tried to Initialize the RailSDK twice in one session!");
				return false;
			}

			// Keeps this component alive across scene loads so that Update keeps pumping SDK
			// events for the whole session.
			DontDestroyOnLoad(gameObject);

			// 重啟關閉驗證客戶端
			if (rail.rail_api.RailNeedRestartAppForCheckingEnvironment(new rail.RailGameID(2000494), 1, new string[] { string.Empty }))
			{
				Logger.LogError("RailNeedRestartAppForCheckingEnvironment");
				return false;
			}

			// 初始化
			initialized = rail.rail_api.RailInitialize();
			if (!initialized)
			{
				Logger.LogError("RailInitialize failed!");
				return false;
			}

			// 手動保證祇嘗試一次
			everInitialize = true;

			string player_data_path;
			// The data path is only logged here; GetFileTimeStamp looks it up again on its own.
			if (rail.rail_api.RailFactory().RailPlayer().GetPlayerDataPath(out player_data_path) == rail.RailResult.kSuccess)
			{
				Logger.Log("Platform data path = " + player_data_path);
			}

			_SetAchievement();

			// 註冊遊戲結束事件
			rail.RailCallBackHelper.Instance.RegisterCallback(rail.RAILEventID.kRailEventSystemStateChanged, new RailEventCallBackHandler(OnRailEventSystemChange));

			return true;
		}

		/// <summary>
		/// Registers both achievement handlers before issuing the request, so they are in place
		/// when the reply is dispatched from Update. The empty-string request leaves the received
		/// event to set AchievementSuccess later.
		/// </summary>
		private void _SetAchievement()
		{
			//User Achievement Callback
			rail.RailCallBackHelper.Instance.RegisterCallback(rail.RAILEventID.kRailEventAchievementPlayerAchievementReceived, new RailEventCallBackHandler(OnAchievementReceived));
			rail.RailCallBackHelper.Instance.RegisterCallback(rail.RAILEventID.kRailEventAchievementPlayerAchievementStored, new RailEventCallBackHandler(RailEventAchievementPlayerAchievementStored));

			rail.IRailPlayer player = rail.rail_api.RailFactory().RailPlayer();
			rail.IRailAchievementHelper achievementHelper = rail.rail_api.RailFactory().RailAchievementHelper();
			playerAchievement = achievementHelper.CreatePlayerAchievement(player.GetRailID());

			// Receive Achievement
			playerAchievement.AsyncRequestAchievement(string.Empty);
		}
		/// <summary>
		/// 成就獲得訊息廣波
		/// </summary>
		public void OnAchievementReceived(rail.RAILEventID event_id, rail.EventBase data)
		{
			/*若不指定成就則不會回傳相關訊息*/
			Logger.Log(string.Format("EventId = {0}, GameId = {1}, RailId = {2}, Result = {3}, UserData = {4}", event_id, data.game_id, data.rail_id, data.result, data.user_data));
			// Only a successful reply unlocks the achievement methods. A failed reply leaves them
			// returning false until a successful one arrives.
			if(data.result == rail.RailResult.kSuccess)
			{
				AchievementSuccess = true;
			}
		}

		public void RailEventAchievementPlayerAchievementStored(rail.RAILEventID event_id, rail.EventBase data)
		{
		}

		/// <summary>
		/// 設定成就
		/// </summary>
		/// <param name="id">預設</param>
		/// <param name="current_value">進度</param>
		/// <param name="max_value">最大值</param>
		public bool SetAchievement(string id, int current_value, int max_value)
		{
			if(!AchievementSuccess)
			{
				Logger.Log("Wegame成就註冊失敗");
				return false;
			}
			// Returning true means only that the progress request was issued. The stored event
			// that follows goes to a handler that does nothing.
			playerAchievement.AsyncTriggerAchievementProgress(id, (uint)current_value, (uint)max_value);
			return true;
		}

		/// <summary>
		/// 刪除成就
		/// </summary>
		public bool ClearAchievement(string id)
		{
			if(!AchievementSuccess)
			{
				Logger.Log("Wegame成就註冊失敗");
				return false;
			}
			// Returns the SDK's immediate result for the cancel call rather than waiting for an
			// event.
			rail.RailResult result = playerAchievement.CancelAchievement(id);
			if (result == rail.RailResult.kSuccess)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// 讀取WeGame 雲端
		/// </summary>
		public AchievementSaveData LoadAchievementFile(string filename)
		{
			// Returns null when the file is absent or when opening or reading fails. Otherwise the
			// whole file is read into one buffer of its reported size and parsed as UTF-8 JSON.
			// Each path after OpenFile closes and releases the handle.
			rail.IRailStorageHelper storage_helper = rail.rail_api.RailFactory().RailStorageHelper();
			if (!storage_helper.IsFileExist(filename))
			{
				return null;
			}

			rail.RailResult result;
			rail.IRailFile file = storage_helper.OpenFile(filename, out result);
			if (result != rail.RailResult.kSuccess)
			{
				file.Close();
				file.Release();
				return null;
			}

			byte[] data = new byte[file.GetSize()];
			file.Read(data, file.GetSize(), out result);

			if (result != rail.RailResult.kSuccess)
			{
				file.Close();
				file.Release();
				return null;
			}

			file.Close();
			file.Release();
			// Exceptions thrown by Newtonsoft.Json on malformed JSON are not caught here and reach
			// the caller.
			return Newtonsoft.Json.JsonConvert.DeserializeObject<AchievementSaveData>(Encoding.UTF8.GetString(data));
		}

		/// <summary>
		/// 存檔至WeGame 雲端
		/// </summary>
		public bool SaveAchievementFile(AchievementSaveData data, string filename)
		{
			// Replaces the file rather than overwriting it: an existing file is removed first, and
			// a failed removal returns false before anything is created.
			rail.IRailStorageHelper storage_helper = rail.rail_api.RailFactory().RailStorageHelper();
			rail.RailResult result = rail.RailResult.kFailure;
			if (IsSaveFileExist(filename))
			{
				result = storage_helper.RemoveFile(filename);
				if (result != rail.RailResult.kSuccess)
				{
					return false;
				}
			}
			rail.IRailFile file = storage_helper.CreateFile(filename, out result);
			if (result != rail.RailResult.kSuccess)
			{
				file.Close();
				file.Release();
				return false;
			}

			string str_data = Newtonsoft.Json.JsonConvert.SerializeObject(data);
			byte[] bytes = Encoding.UTF8.GetBytes(str_data);
			file.Write(bytes, (uint)bytes.Length);

			file.Close();
			file.Release();
			return true;
		}
		/// <summary>
		/// Pumps the SDK's event queue once per frame. Without this, none of the registered
		/// callbacks in this class, including those that complete the mod-sync tasks, would be
		/// invoked.
		/// </summary>
		private void Update()
		{
			rail.rail_api.RailFireEvents();
		}

		/// <summary>
		/// Shuts the SDK down when this persistent object is destroyed, normally at application
		/// exit.
		/// </summary>
		private void OnDestroy()
		{
			rail.rail_api.RailFinalize();
		}

		/// <summary>
		/// 監聽 WeGame 離開事件
		/// </summary>
		private void OnRailEventSystemChange(rail.RAILEventID id, rail.EventBase data)
		{
			// Events with a failed result are ignored, so only a successfully reported state
			// change can quit the game.
			if(data.result != rail.RailResult.kSuccess)
			{
				return;
			}
			if (id == rail.RAILEventID.kRailEventSystemStateChanged)
			{
				rail.RailSystemStateChanged data1 = (rail.RailSystemStateChanged)data;
				// Either the platform going offline or the platform exiting ends the game through
				// Application.Quit.
				if(data1.state == rail.RailSystemState.kSystemStatePlatformOffline
					|| data1.state == rail.RailSystemState.kSystemStatePlatformExit)
				{
					Logger.Log("WeGame Closed !!");
					Application.Quit();
				}
			}		
		}

		public int GetFileCount()
		{
			// The count comes from the SDK's storage helper and is cast from its unsigned type to
			// int.
			return (int)rail.rail_api.RailFactory().RailStorageHelper().GetFileCount();
		}
        /// <summary>
        /// Runs the word through the SDK filter and accepts it only when it is classified as normal
        /// allowed words. Any other classification counts as not legal.
        /// </summary>
        public bool CheckWordLegality(string word)
        {
            rail.RailDirtyWordsCheckResult daw = new rail.RailDirtyWordsCheckResult();
            rail.rail_api.RailFactory().RailUtils().DirtyWordsFilter(word, true, daw);
            return daw.dirty_type == rail.EnumRailDirtyWordsType.kRailDirtyWordsTypeNormalAllowWords;
        }

		/// <summary>
		/// Reads the whole save into memory and hands the bytes to GameDataHepler.GetTitleSave.
		/// Returns null when the file is missing or cannot be opened or read.
		/// </summary>
		public TitleSave GetFileInfo(string filename)
		{
			if(!IsSaveFileExist(filename))
			{
				return null;
			}
			rail.RailResult result = rail.RailResult.kFailure;

			rail.IRailFile file = rail.rail_api.RailFactory().RailStorageHelper().OpenFile(filename, out result);
			if (result != rail.RailResult.kSuccess)
			{
				file.Close();
				file.Release();
				return null;
			}

			byte[] data = new byte[file.GetSize()];
			file.Read(data, file.GetSize(), out result);

			if (result != rail.RailResult.kSuccess)
			{
				file.Close();
				file.Release();
				return null;
			}

			TitleSave sdata = GameDataHepler.GetTitleSave(data);
			
			file.Close();
			file.Release();
			return sdata;
		}

		public bool IsSaveFileExist(string filename)
		{
			rail.IRailStorageHelper storage_helper = rail.rail_api.RailFactory().RailStorageHelper();
			return storage_helper.IsFileExist(filename);
		}

		/// <summary>
		/// Copies in 64 KiB chunks (0x10000 bytes) until Read returns 0. For example, a 150000-byte
		/// file is read as 65536, 65536 and 18928 bytes, then 0. An existing target is opened
		/// instead of created. No SDK result codes are checked.
		/// </summary>
		public void CopyFile(string oldFilename, string newFilename)
		{
			rail.IRailStorageHelper storage_helper = rail.rail_api.RailFactory().RailStorageHelper();

			rail.IRailFile fileRead = storage_helper.OpenFile(oldFilename);
			rail.IRailFile fileWrite = storage_helper.IsFileExist(newFilename) ? storage_helper.OpenFile(newFilename) : storage_helper.CreateFile(newFilename);
			byte[] buffer = new byte[0x10000];
			uint readSize = fileRead.Read(buffer, (uint)buffer.Length);

			while (readSize > 0)
			{
				fileWrite.Write(buffer, readSize);
				readSize = fileRead.Read(buffer, (uint)buffer.Length);
			}

			fileRead.Close();
			fileWrite.Close();
			fileRead.Release();
			fileWrite.Release();
		}

		/// <summary>
		/// Opens each listed file and keeps those that GameDataHepler.GetTitleSave turns into a
		/// non-null TitleSave. Files that fail to open are skipped. An exception while reading or
		/// parsing one file is logged so the remaining files still load.
		/// </summary>
		public IList<TitleSave> ListFile()
		{
			rail.IRailStorageHelper storage_helper = rail.rail_api.RailFactory().RailStorageHelper();
			List<string> query_list = new List<string>();
			List<TitleSave> data_list = new List<TitleSave>();

			rail.RailResult result = rail.RailResult.kFailure;
			bool failed = storage_helper.ListFiles(query_list);
			if(!failed)
			{
				for (int i = 0; i < query_list.Count; i++)
				{
					rail.IRailFile file = storage_helper.OpenFile(query_list[i], out result);
					if (result == rail.RailResult.kSuccess)
					{
						try
						{
							byte[] data = new byte[file.GetSize()];
							file.Read(data, (uint)data.Length);
							TitleSave sdata = GameDataHepler.GetTitleSave(data);
							if (sdata != null) data_list.Add(sdata);
						}
						catch(Exception e)
						{
							Logger.LogError(e);
						}
					}
					// Close and Release run for each listed file, whether or not the open
					// succeeded.
					file.Close();
					file.Release();
				}
			}
			return data_list;
		}

		/// <summary>
		/// Returns null when opening or reading fails. Otherwise GameDataHepler.LoadFile builds the
		/// GameData from the raw bytes, using the injected Kernel.
		/// </summary>
		public GameData LoadFile(string filename)
		{
			rail.RailResult result = rail.RailResult.kFailure;

			rail.IRailFile file = rail.rail_api.RailFactory().RailStorageHelper().OpenFile(filename, out result);
			if (result != rail.RailResult.kSuccess)
			{
				file.Close();
				file.Release();
				return null;
			}

			GameData data = null;
			uint size = file.GetSize();
			byte[] file_data = new byte[size];
			file.Read(file_data, size, out result);

			if (result == rail.RailResult.kSuccess)
			{
				data = GameDataHepler.LoadFile(file_data, Kernel);
			}

			file.Close();
			file.Release();
			return data;
		}

		/// <summary>
		/// Unlike LoadFile, this closes and releases the file before the await, so the SDK handle
		/// is not held while GameDataHepler.LoadFileAsync runs.
		/// </summary>
		public async Task<GameData> LoadFileAsync(string filename)
		{
			rail.RailResult result = rail.RailResult.kFailure;

			rail.IRailFile file = rail.rail_api.RailFactory().RailStorageHelper().OpenFile(filename, out result);
			if (result != rail.RailResult.kSuccess)
			{
				file.Close();
				file.Release();
				return null;
			}

			uint size = file.GetSize();
			byte[] file_data = new byte[size];
			file.Read(file_data, size, out result);

			file.Close();
			file.Release();

			GameData data = null;
			if (result == rail.RailResult.kSuccess)
			{
				data = await GameDataHepler.LoadFileAsync(file_data, Kernel);
			}
			return data;
		}

		/// <summary>
		/// Removes any existing file before creating it. The removal result is then replaced by
		/// CreateFile's, so only a failed create or a failed write produces false.
		/// </summary>
		public bool SaveFile(GameData data, string filename)
		{
			rail.RailResult result = rail.RailResult.kFailure;
			rail.IRailStorageHelper storage_helper = rail.rail_api.RailFactory().RailStorageHelper();
			if (storage_helper.IsFileExist(filename))
			{
				result = storage_helper.RemoveFile(filename);
			}
			rail.IRailFile file = storage_helper.CreateFile(filename, out result);
			if (result != rail.RailResult.kSuccess)
			{
				Logger.LogError("WeGame 存檔失敗 !!");
				file.Close();
				file.Release();
				return false;
			}

			byte[] outdata = GameDataHepler.SaveFile(data, Kernel);
			file.Write(outdata, (uint)outdata.Length, out result);

			file.Close();
			file.Release();
			return result == rail.RailResult.kSuccess;
		}

		/// <summary>
		/// Follows the same sequence as SaveFile, but the bytes come from awaiting
		/// GameDataHepler.SaveFileAsync while the newly created file is held open.
		/// </summary>
		public async Task<bool> SaveFileAsync(GameData data, string filename)
		{
			rail.RailResult result = rail.RailResult.kFailure;
			rail.IRailStorageHelper storage_helper = rail.rail_api.RailFactory().RailStorageHelper();
			if (storage_helper.IsFileExist(filename))
			{
				result = storage_helper.RemoveFile(filename);
			}
			rail.IRailFile file = storage_helper.CreateFile(filename, out result);
			if (result != rail.RailResult.kSuccess)
			{
				Logger.LogError("WeGame 建立檔案 " + filename + " 失敗 !!");
				file.Close();
				file.Release();
				return false;
			}
			byte[] outdata = await GameDataHepler.SaveFileAsync(data, Kernel);
			file.Write(outdata, (uint)outdata.Length, out result);
			file.Close();
			file.Release();
			return result == rail.RailResult.kSuccess;
		}
		/// <summary>
		/// Bypasses the storage API and recursively scans the player's data folder on disk for
		/// *.save files whose name equals the file-name part of path. The last match enumerated
		/// wins. Returns DateTime.MinValue when the data path is unavailable or nothing matches.
		/// For example, "slots/auto.save" matches an auto.save in any subfolder.
		/// </summary>
		public DateTime GetFileTimeStamp(string path)
		{
			DateTime time = DateTime.MinValue;
			string player_data_path;
			if (rail.rail_api.RailFactory().RailPlayer().GetPlayerDataPath(out player_data_path) != rail.RailResult.kSuccess)
			{
				return time;
			}
			
			DirectoryInfo info = new DirectoryInfo(player_data_path);
			foreach(var file in info.EnumerateFiles("*.save", SearchOption.AllDirectories))
			{
				string name = Path.GetFileName(path);
				if(file.Name != name)
				{
					continue;
				}

				time = file.LastWriteTime;
			}
			
			return time;
		}

        /// <summary>
        /// The SDK's result is discarded, so a failed removal gives the caller no signal.
        /// </summary>
        public void DeleteFile(string path)
        {
            rail.rail_api.RailFactory().RailStorageHelper().RemoveFile(path);
        }

		/// <summary>
		/// Tells callers that this platform supports uploading and syncing mods remotely.
		/// </summary>
		public bool IsSupportRemoteMod { get => true; }

		/// <summary>
		/// Turns the callback-based UpdateMod into a Task. The Task completes when UpdateMod
		/// invokes the callback: after a missing config, a failed StartSync or a received sync
		/// result. It then resolves to the inverse of modUpdateFailed and clears the flag for the
		/// next call.
		/// </summary>
		public Task<bool> UpdateModAsync(ModInfo info, bool create = false)
		{
			TaskCompletionSource<bool> t = new TaskCompletionSource<bool>();
			UpdateMod(info, create, () => { t.SetResult(!modUpdateFailed); modUpdateFailed = false; });
			return t.Task;
		}

		/// <summary>
		/// Creates a new mod work or opens the existing one by UID, packages content only for
		/// local-only mods, and then starts a sync whose result arrives through an event. A missing
		/// config returns at once without setting modUpdateFailed, so the task reports true.
		/// </summary>
		private async void UpdateMod(ModInfo info, bool create = false, Action callback = null)
		{
			string config_path = Path.Combine(info.FolderPath, ModInfo.FileName);
			if(!File.Exists(config_path))
			{
				callback?.Invoke();
				return;
			}

			rail.IRailUserSpaceHelper helper = rail.rail_api.RailFactory().RailUserSpaceHelper();
			rail.IRailSpaceWork work = create ? helper.CreateSpaceWork(rail.EnumRailSpaceWorkType.kRailSpaceWorkTypeMod) : helper.OpenSpaceWork(new rail.SpaceWorkID(info.UID));

			// Only mods in the Local state get their content and metadata packaged. In other
			// states the opened work is just synced.
			if (info.State == ModState.Local)
			{
				// only local then update
				string save_path = Path.Combine(Path.GetTempPath(), "FenratroModUpload");
				if (Directory.Exists(save_path))
				{
					Directory.Delete(save_path, true);
				}
				Directory.CreateDirectory(save_path);

				bool has_preview = File.Exists(Path.Combine(info.FolderPath, "preview.png"));

				// Copying and zipping run on a worker task, keeping the main loop free. The
				// staging folder ends up holding the config, the optional preview, and Config.zip
				// containing the whole mod folder.
				await Task.Factory.StartNew(() =>
				{
					File.Copy(Path.Combine(info.FolderPath, ModInfo.FileName), Path.Combine(save_path, ModInfo.FileName));
					if (has_preview)
					{
						File.Copy(Path.Combine(info.FolderPath, "preview.png"), Path.Combine(save_path, "preview.png"));
					}
					// BestSpeed favours quick packaging over archive size, and entry names are
					// encoded as UTF-8.
					ZipFile file = new ZipFile(Encoding.UTF8) { CompressionLevel = Ionic.Zlib.CompressionLevel.BestSpeed };
					file.AddDirectory(info.FolderPath);
					file.Save(Path.Combine(save_path, "Config.zip"));
				});
				work.SetName(info.Name);
				work.SetDescription(info.Description);
				work.SetVersion(info.Version);
				// Author and Id are stored as custom metadata entries under these keys.
				work.SetMetadata("Author", info.Author);
				work.SetMetadata("Id", info.Id);
				work.SetContentFromFolder(save_path);
				if (has_preview)
				{
					work.SetPreviewImage(save_path + "\\" + "preview.png");
				}
			}

			// The handler unregisters itself for this event ID on its first call, so it serves a
			// single sync result. It is registered before StartSync so that it is in place when
			// the result is dispatched.
			rail.RailCallBackHelper.Instance.RegisterCallback(rail.RAILEventID.kRailEventUserSpaceSyncResult, ((eventId, e) =>
			{
				rail.RailCallBackHelper.Instance.UnregisterCallback(eventId);
				if (eventId == rail.RAILEventID.kRailEventUserSpaceSyncResult)
				{
					rail.SyncSpaceWorkResult result = e as rail.SyncSpaceWorkResult;
					if (result != null)
					{
						Logger.Log("SpaceWork ID = " + result.id);
						work.Close();
						if (result.result != rail.RailResult.kSuccess)
						{
							Logger.LogError("Sync error !!");
							modUpdateFailed = true;
							callback?.Invoke();
							return;
						}
						// On success the work's id is copied into info. For a newly created work,
						// the updated ModInfo is also written back to the mod's config, so a later
						// update can open the same work by UID.
						info.UID = result.id.id_;
                        if (create)
                        {
                            info.UID = result.id.id_;
                            string js = Newtonsoft.Json.JsonConvert.SerializeObject(info, Newtonsoft.Json.Formatting.Indented);
                            // Only the serializable fields are written; FolderPath, RemoteVersion,
                            // State and IsEditable are JsonIgnore and are left out.
                            string write_path = info.FolderPath + "\\" + ModInfo.FileName;
                            Logger.Log(info);
                            File.WriteAllText(write_path, js);
                        }
						callback?.Invoke();
					}
				}
			}));

			// If the sync cannot start, the pending result handler is removed and the work closed
			// before failure is reported through the callback.
			if (work.StartSync(string.Empty) != rail.RailResult.kSuccess)
			{
				Logger.LogError("StartSync error !!");
				rail.RailCallBackHelper.Instance.UnregisterCallback(rail.RAILEventID.kRailEventUserSpaceSyncResult);
				work.Close();
				modUpdateFailed = true;
				callback?.Invoke();
				return;
			}
		}


		/// <summary>
		/// 更新工作坊
		/// </summary>
		public Task<bool> SyncMods()
		{
			TaskCompletionSource<bool> t = new TaskCompletionSource<bool>();
			rail.IRailUserSpaceHelper helper = rail.rail_api.RailFactory().RailUserSpaceHelper();
			Queue<rail.IRailSpaceWork> queue = new Queue<rail.IRailSpaceWork>();

			// The single exit point: it removes all three handlers and is the only place the task
			// result is set.
			void CallBack(bool value)
			{
				rail.RailCallBackHelper.Instance.UnregisterCallback(rail.RAILEventID.kRailEventUserSpaceGetMySubscribedWorksResult, OnGetSubscribedWorksCallback);
				rail.RailCallBackHelper.Instance.UnregisterCallback(rail.RAILEventID.kRailEventUserSpaceUpdateMetadataResult, OnUpdateMetadataCallback);
				rail.RailCallBackHelper.Instance.UnregisterCallback(rail.RAILEventID.kRailEventUserSpaceSyncResult, OnSyncResultCallback);
				t.SetResult(value);
			}

			void OnGetSubscribedWorksCallback(rail.RAILEventID eventId, rail.EventBase e)
			{
				// Check Callef From This Method
				if (eventId == rail.RAILEventID.kRailEventUserSpaceGetMySubscribedWorksResult && e.result == rail.RailResult.kSuccess)
				{

					rail.AsyncGetMySubscribedWorksResult result = e as rail.AsyncGetMySubscribedWorksResult;
					if (result != null)
					{
						// An empty subscription list completes with false rather than true.
						if (result.spacework_descriptors.Count == 0)
						{
							Logger.Log("SpaceWork count = 0 !!");
							CallBack(false);
							return;
						}

						for (int i = 0; i < result.spacework_descriptors.Count; i++)
						{
							rail.RailSpaceWorkDescriptor descriptor = result.spacework_descriptors[i];
							rail.IRailSpaceWork work = helper.OpenSpaceWork(descriptor.id);
							Logger.Log(descriptor.id + ", " + descriptor.name + ", " + work.GetState());
							queue.Enqueue(work);
						}

						// Only the head of the queue is refreshed now; the remaining works are
						// started one by one from NextQueue.
						if (queue.Peek().AsyncUpdateMetadata(queue.Count.ToString()) != rail.RailResult.kSuccess)
						{
							Logger.LogError("AsyncUpdateMetadata error !!");
							CallBack(false);
						}
						return;
					}
				}
				Logger.LogError("OnGetSubscribedWorksCallback error !!");
				CallBack(false);
			}

			void OnUpdateMetadataCallback(rail.RAILEventID eventId, rail.EventBase e)
			{
				if (eventId == rail.RAILEventID.kRailEventUserSpaceUpdateMetadataResult)
				{
					rail.AsyncUpdateMetadataResult result = e as rail.AsyncUpdateMetadataResult;
					if (result != null)
					{
						// The result is taken to belong to the head of the queue, since only one
						// metadata refresh is outstanding at a time.
						rail.IRailSpaceWork work = queue.Peek();
						string version, localVersion, name;
						work.GetVersion(out version);
						work.GetLocalVersion(out localVersion);
						work.GetName(out name);

						// Example: remote version 1.2, local 1.1 and a non-zero file size start a
						// sync, and the chain continues in OnSyncResultCallback. Equal versions or
						// a size of 0 move straight to the next work.
						if (version != localVersion && work.GetWorkFileSize() > 0)
						{
							if (work.StartSync(string.Empty) != rail.RailResult.kSuccess)
							{
								NextQueue();
								Logger.LogError("StartSync " + name + " error !!");
							}
							else
							{
								Logger.Log("Start Sync " + name);
							}
						}
						else
						{
							Logger.Log("Work " + name + " not need to update");
							NextQueue();
						}
					}
				}
			}

			// Moves on whatever the sync result code was, so a failed sync of one work does not
			// stop the others.
			void OnSyncResultCallback(rail.RAILEventID eventId, rail.EventBase e)
			{
				if (eventId == rail.RAILEventID.kRailEventUserSpaceSyncResult)
				{
					rail.SyncSpaceWorkResult result = e as rail.SyncSpaceWorkResult;
					if (result != null)
					{
						Logger.Log("Update SpaceWork ID = " + result.id);
						NextQueue();
					}
				}
			}

			// Closes the finished head work, then either refreshes the next one or completes with
			// true when the queue is empty. A refresh that fails to start ends the whole run with
			// false.
			void NextQueue()
			{
				queue.Dequeue().Close();
				if (queue.Count > 0)
				{
					if (queue.Peek().AsyncUpdateMetadata(string.Empty) != rail.RailResult.kSuccess)
					{
						Logger.LogError("AsyncUpdateMetadata error !!");
						CallBack(false);
						return;
					}
				}
				else
				{
					CallBack(true);
				}
			}

			// Register call back
			rail.RailCallBackHelper.Instance.RegisterCallback(rail.RAILEventID.kRailEventUserSpaceGetMySubscribedWorksResult, OnGetSubscribedWorksCallback);
			rail.RailCallBackHelper.Instance.RegisterCallback(rail.RAILEventID.kRailEventUserSpaceUpdateMetadataResult, OnUpdateMetadataCallback);
			rail.RailCallBackHelper.Instance.RegisterCallback(rail.RAILEventID.kRailEventUserSpaceSyncResult, OnSyncResultCallback);

			// Async Get Info
			if (helper.AsyncGetMySubscribedWorks(0, 100, rail.EnumRailSpaceWorkType.kRailSpaceWorkTypeMod) != rail.RailResult.kSuccess)
			{
				Logger.LogError("AsyncGetMySubscribedWorks error !!");
				CallBack(false);
			}
			else
			{
				Logger.Log("AsyncGetMySubscribedWorks");
			}
			return t.Task;
		}

		/// <summary>
		/// Synchronously lists up to 100 subscribed mod works and returns a ModInfo for each one
		/// whose local folder has a parseable config. UID, FolderPath and the Remote state come
		/// from the work, not the file. Works with no config or with invalid JSON are skipped, and
		/// an SDK failure yields an empty list.
		/// </summary>
		public List<ModInfo> GetMods()
		{
			rail.QueryMySubscribedSpaceWorksResult result = new rail.QueryMySubscribedSpaceWorksResult();
			rail.IRailUserSpaceHelper helper = rail.rail_api.RailFactory().RailUserSpaceHelper();
			rail.RailResult re = helper.GetMySubscribedWorks(0, 100, rail.EnumRailSpaceWorkType.kRailSpaceWorkTypeMod, result);

			List<ModInfo> list = new List<ModInfo>();
			if (re != rail.RailResult.kSuccess)
			{
				return list;
			}

			for (int i = 0; i < result.spacework_descriptors.Count; i++)
			{
				rail.RailSpaceWorkDescriptor descriptor = result.spacework_descriptors[i];
				rail.IRailSpaceWork work = helper.OpenSpaceWork(descriptor.id);
				work.GetWorkLocalFolder(out string folder_path);
				// The path is concatenated, not combined, so it matches the config only when the
				// folder string ends in a separator.
				string config_path = folder_path + "Mod.config";
				if (File.Exists(config_path))
				{
					ModInfo info = null;
					try
					{
						info = Newtonsoft.Json.JsonConvert.DeserializeObject<ModInfo>(File.ReadAllText(config_path));
					}
					catch (Newtonsoft.Json.JsonException)
					{
					}
					if (info != null)
					{
						info.UID = work.GetSpaceWorkID().id_;
						info.FolderPath = folder_path;
						info.State = ModState.Remote;
						list.Add(info);
					}
				}
				// Each opened work is closed, whether or not it produced a ModInfo.
				work.Close();
			}
			return list;
		}
	}    
}
