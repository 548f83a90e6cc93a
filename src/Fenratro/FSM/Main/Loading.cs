/*
 * Runs the game-world load whenever this main state is entered. OnEnable defers Loadasync to the
 * frame updater. Loadasync restores characters, time, flags and the player, registers the Lua
 * event buffers, and builds the scene, NPCs, event cubes, areas and unlocked items from the save
 * data. It then starts the EndState coroutine, which ends in OnLoadEnd; that releases the player,
 * restores audio and signals FINISHED. The four event-handler fields pass between states:
 * OnDisable attaches them when the state is left, and the next Loadasync detaches them before
 * reloading.
 */
using Artemis.Blackboard;
using Fenratro.Audio;
using Fenratro.Battle;
using Fenratro.Components;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Features;
using Fenratro.Map;
using Fenratro.Resource;
using Fenratro.UI;
using Fenratro.Utility;
using Ninject;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Fenratro.FSM.Main
{
	public class Loading : MainState
	{
		[Inject]
		public IKernel Kernel { private get; set; }

		[Inject]
		public IDataProvider Data { private get; set; }

		[Inject]
		public IEntityManager EntityManager { private get; set; }

		[Inject]
		public ITimeSystem Time { private get; set; }

		[Inject]
		public UpdaterManager Updater { private get; set; }

		[Inject]
		public GameData PlayData { private get; set; }

		[Inject]
		public EventRouter Event { private get; set; }

		[Inject]
		public BlackBoard Blackboard { private get; set; }

		[Inject]
		public UIManager UI { private get; set; }

		[Inject]
		public IAudioManager Audio { private get; set; }

		[Inject]
		public ITeammate Teammates { private get; set; }

		[Inject]
		public FenratroSceneManager Map { private get; set; }

		[Inject]
		public ResourceManager Resource { private get; set; }

		[Inject]
		public AchievementManager Achievement { private get; set; }

		[Inject]
		public NormalEventController normalEvent { private get; set; }

		[Inject]
		public CharacterManager Character { private get; set; }

		private UILoading uiLoading;
		/// <summary>
		/// Each handler is created lazily in OnDisable and detached and nulled at the start of
		/// Loadasync, so a fresh instance is registered after each load.
		/// </summary>
		private QuestHandler questHandler;
		private NpcExpEventHandler npcExpHandler;
		private HearsayEventHandler hearsayEventHandler;
		private AmbushEventHandler ambushEventHandler;

		protected override void OnEnable()
		{
			// Loadasync is async void, so OnEnable returns before loading finishes; completion is
			// reported only through OnLoadEnd.
			Updater.Frame.RunOnce(Loadasync);
		}

		async void Loadasync()
		{
			// Character data is reset from the save before the player's entry is read from
			// Character below.
			Character.Reset(PlayData.Character);
			// The mask uses a random loading image and is shown only if one is not already open;
			// OnLoadEnd closes it.
			if (UI.Get<UIMask>() == null)
			{
				UI.ShowMask(GameConfig.LoadingImage.Random(), true);
			}
			Time.SetTime(PlayData.GameWorldTime);
			await AsyncTools.Main;
			var player = EntityManager.GetPlayerEntity();
			if(null == player)
            {
				player = EntityManager.CreatePlayerEntity();
			}
			// The first load builds the player FSM; later loads keep it and assign a new
			// CharacterData built from the stored player entry.
			if (Game.PlayerFSM == null)
			{
				var playerData = Character[GameConfig.PlayerTag];
				Game.PlayerFSM = PlayData.CreatePlayer(player, playerData);
			}
			else
			{
				var playerData = new CharacterData(Character[GameConfig.PlayerTag]);
				PlayData.SetPlayer(player, playerData);
			}
			var rig = Game.PlayerFSM.Player.GetComponent<Rigidbody>();
			// FreezeAll holds the player still while the world is built; OnLoadEnd relaxes this to
			// FreezeRotation and turns on gravity.
			rig.constraints = RigidbodyConstraints.FreezeAll;
			Logger.Log("PlayerPosition = " + PlayData.PlayerPostioion);
			// A zero vector means no saved position. A saved position such as (10, 0, 5) places
			// the player at (10, 0.1, 5), lifted slightly above the ground. Otherwise the current
			// transform is written back to PlayData, so CreateScene has a position to work from.
			if (PlayData.PlayerPostioion != Vector3.zero)
			{
				Game.PlayerFSM.Player.transform.position = PlayData.PlayerPostioion + Vector3.up * 0.1f;
				Game.PlayerFSM.Player.transform.eulerAngles = new Vector3(0, PlayData.PlayerDirection, 0);
			}
            else
            {
				var positionComponent = player.GetComponent<PositionComponent>();
				if (positionComponent != null)
				{
					positionComponent.Position = Game.PlayerFSM.Player.transform.position;
					positionComponent.Forward = Game.PlayerFSM.Player.transform.forward;
					PlayData.PlayerPostioion = positionComponent.Position;
				}
			}
			// Detaching the handlers that OnDisable attached keeps events raised during loading
			// from being handled, and it stops listeners from piling up when OnDisable adds them
			// again.
			if (questHandler != null)
			{
				Event.RemoveListener(questHandler);
				questHandler = null;
			}
			if (ambushEventHandler != null)
			{
				Event.RemoveListener(ambushEventHandler);
				ambushEventHandler = null;
			}
			if (hearsayEventHandler != null)
			{
				Event.RemoveListener(hearsayEventHandler);
				// Undoes the RegisterTimeEvent(true) made when this handler was created in
				// OnDisable.
				hearsayEventHandler.RegisterTimeEvent(false);
				hearsayEventHandler = null;
			}
			if (npcExpHandler != null)
			{
				Event.RemoveListener(npcExpHandler);
				npcExpHandler = null;
			}
			Time.SetTimeTable(PlayData.TimeTokens);
			foreach (var flag in PlayData.Flag)
			{
				Blackboard.SetEntry(flag.Key, flag.Value);
			}
			if (Achievement != null)
            {
				Achievement.InitTrigger(AchievementMode.OneGame);
				Achievement.ApplyGameFlag();
			}
			// Two Lua scripts are wrapped as BattleBuffers, bound to their managers and added to
			// PlayData as Lua events.
			var achievementLUA = Resource.LoadString("Config/Achievement.txt");
			var achievementBuffer = new BattleBuffer(nameof(AchievementManager), achievementLUA);
			achievementBuffer.SetAchievementManager(Achievement);
			PlayData.AddLuaEvnet(achievementBuffer);
			var normalEventLua = Resource.LoadString("Config/NormalEventLUA.txt");
			var normalEventbuffer = new BattleBuffer("NormalEventController", normalEventLua);
			normalEventbuffer.SetNormalEventContriller(normalEvent);
			PlayData.AddLuaEvnet(normalEventbuffer);
			// The scene is built here only when both asset-bundle flags are on.
			if (GameConfig.IsAssetBundleLoadScene && GameConfig.IsResourcesLoadFromAssetBundle)
			{
				await CreateScene();
			}
			if (GameConfig.IsLoadNpc)
			{
				await AsyncTools.Main;
				CreateNpc();
			}
			if (GameConfig.IsLoadEventCube)
			{
				await AsyncTools.Main;
				CreateEventCube();
			}
			// CreateArea runs on every load, but it returns early if its area objects already
			// exist.
			CreateArea();
			// With every teleporter opened, each definition is enabled and its key is added to the
			// saved list only if missing, so repeated loads add no duplicates. Otherwise only
			// saved ids are enabled, and ids with no definition are skipped.
			if (GameConfig.IsOpenAllTeleporters)
			{
				Data.Get<TeleporterItem>().ForEach(kvp =>
				{
					kvp.Value.isAvailable = true;
					if (!PlayData.AvailableTeleporters.Contains(kvp.Key))
					{
						PlayData.AvailableTeleporters.Add(kvp.Key);
					}
				});
			}
			else if (PlayData.AvailableTeleporters.Count > 0)
			{
				foreach (var teleporterId in PlayData.AvailableTeleporters)
				{
					var item = Data.Get<TeleporterItem>(teleporterId);
					if (item != null)
					{
						item.isAvailable = true;
					}
				}
			}
			if (PlayData.AvailableNicknames.Count > 0)
			{
				// Restored nicknames are marked available and not new, so they do not show as
				// fresh unlocks after loading.
				foreach (var nicknameId in PlayData.AvailableNicknames)
				{
					var item = Data.Get<NicknameItem>(nicknameId);
					if (item != null)
					{
						item.isAvailable = true;
						item.isNew = false;
					}
				}
			}
			Map.NavMeshManager.CreateEntity(EntityManager);
			Game.UnloadInternal();
			await AsyncTools.Main;
			// EndState is started only after all building steps have been awaited.
			this.StartCoroutine(EndState());
		}

		protected override void OnDisable()
		{
			// Listeners are attached as the state is left, so they are active only while the world
			// is running.
			base.OnDisable();
			if (questHandler == null)
			{
				questHandler = new QuestHandler();
			}
			Event.AddListener<QuestEventArgs>(questHandler);
			if (ambushEventHandler == null)
			{
				ambushEventHandler = new AmbushEventHandler(PlayData);
			}
			Event.AddListener<AmbushEventArgs>(ambushEventHandler);
			if (npcExpHandler == null)
			{
				npcExpHandler = Kernel.Get<NpcExpEventHandler>();
			}
			Event.AddListener<NpcExpEventArgs>(npcExpHandler);
			if (hearsayEventHandler == null)
			{
				// The time-event registration happens only when the handler is created, and
				// Loadasync unregisters it before dropping the instance.
				hearsayEventHandler = new HearsayEventHandler(Event, Data, Time, PlayData, PlayData.Hearsay);
				hearsayEventHandler.RegisterTimeEvent(true);
			}
			Event.AddListener<HearsayEventArgs>(hearsayEventHandler);
		}

		/// <summary>
		/// Builds one NPC per NpcItem definition. A key with exactly one save entry is restored
		/// from that entry. Any other count (for example 0 or 2) logs an error and creates a
		/// default NPC. A missing key also creates a default NPC. Every list and the whole save
		/// dictionary are then cleared, so the save data is used once. Teammates come from the
		/// save, or the player alone if none were saved, and that list is then cleared.
		/// </summary>
		private void CreateNpc()
		{
			Logger.Log("開始載入 NPC !!");
			var npcEntitiesSaveData = PlayData.NpcEntitiesSaveData;
			var npcDatas = Data.Get<NpcItem>();
			var entitys = EntityManager.GetEntities(EntityType.NPC);
			foreach (var npcData in npcDatas)
			{
				if (npcEntitiesSaveData.ContainsKey(npcData.Key))
				{
					if (npcEntitiesSaveData[npcData.Key].Count == 1)
					{
						foreach (var entitySaveData in npcEntitiesSaveData[npcData.Key])
						{
							EntityManager.CreateEntity(EntityType.NPC, npcData.Value, entitySaveData, Game.Updater.Frame);
						}
					}
					else
					{
						Logger.LogError($"ID{npcData.Key}存檔內 EntityCount = " + npcEntitiesSaveData[npcData.Key].Count);
						EntityManager.CreateEntity(EntityType.NPC, npcData.Value, null, Game.Updater.Frame);
					}
				}
				else
				{
					EntityManager.CreateEntity(EntityType.NPC, npcData.Value, null, Game.Updater.Frame);
					npcEntitiesSaveData.Add(npcData.Key, new List<EntitySaveData>());
				}
				npcEntitiesSaveData[npcData.Key].Clear();
			}
			var teammates = PlayData.Teammates;
			if (teammates.Count > 0)
			{
				foreach (var teammate in teammates)
				{
					Teammates.AddByEntityID(teammate);
				}
			}
			else
			{
				Teammates.AddByEntityID(GameConfig.PlayerTag);
			}
			PlayData.Teammates.Clear();
			npcEntitiesSaveData.Clear();
			Logger.Log("結束載入 NPC !!");
		}

		/// <summary>
		/// Event cubes are built from EventCubeItem definitions. A key that is present but empty
		/// creates no cube, and a missing key creates a default cube.
		/// </summary>
		private void CreateEventCube()
		{
			Logger.Log("開始載入 EventCube !!");
			// This branch creates one cube per saved entry at its saved position and then loads
			// its state. It leaves the save data in place.
			if (GameConfig.IsLoadTriggerCubeOnStart)
			{
				var triggerCubeEntitiesSaveData = PlayData.EventCubeEntitiesSaveData;
				var eventCubeDatas = Data.Get<EventCubeItem>();
				foreach (var cubeData in eventCubeDatas)
				{
					if (triggerCubeEntitiesSaveData.ContainsKey(cubeData.Key))
					{
						if (triggerCubeEntitiesSaveData[cubeData.Key].HasData())
						{
							for (int i = 0; i < triggerCubeEntitiesSaveData[cubeData.Key].Count; i++)
							{
								var data = triggerCubeEntitiesSaveData[cubeData.Key][i];
								EntityManager.CreateEntity(EntityType.EVENT_CUBE, cubeData.Value, data.position).Load(data);
							}
						}
					}
					else
					{
						EntityManager.CreateEntity(EntityType.EVENT_CUBE, cubeData.Value);
					}
				}
			}
			else
			{
				// This branch creates cubes without a position, loads each one from its save
				// entry, then clears the lists and the dictionary.
				var npcEntitiesSaveData = PlayData.EventCubeEntitiesSaveData;
				var npcDatas = Data.Get<EventCubeItem>();
				foreach (var npcData in npcDatas)
				{
					if (npcEntitiesSaveData.ContainsKey(npcData.Key))
					{
						if (npcEntitiesSaveData[npcData.Key].Count > 0)
						{
							for (int i = 0; i < npcEntitiesSaveData[npcData.Key].Count; i++)
							{
								var id = npcDatas[npcData.Key].Id;
								var entitySaveData = npcEntitiesSaveData[npcData.Key][i];
								EntityManager.CreateEntity(EntityType.EVENT_CUBE, npcData.Value).Load(entitySaveData);
							}
						}
					}
					else
					{
						EntityManager.CreateEntity(EntityType.EVENT_CUBE, npcData.Value);
						npcEntitiesSaveData.Add(npcData.Key, new List<EntitySaveData>());
					}
					npcEntitiesSaveData[npcData.Key].Clear();
				}
				npcEntitiesSaveData.Clear();
			}
			Logger.Log("結束載入 EventCube !!");
		}

		/// <summary>
		/// Builds trigger boxes for the AreaItem definitions under one parent. The parent object's
		/// name works as the "already built" marker checked on the next line.
		/// </summary>
		private void CreateArea()
		{
			var used = GameObject.Find("AreaItem");
			// 已載入區域
			if (used)
			{
				return;
			}
			var go = new GameObject("AreaItem");
			var areaItems = Data.Get<AreaItem>();
			var e = areaItems.GetEnumerator();
			while(e.MoveNext())
			{
				var item = e.Current;
				// Each area becomes a trigger BoxCollider on the EventCube layer that reacts only
				// to the player tag. Enter and exit send AreaEventEventArgs with Enter set to true
				// or false.
				GameObject areaGO = new GameObject(item.Key);
				var boxCollider = areaGO.AddComponent<BoxCollider>();
				var trigger = areaGO.AddComponent<Components.Trigger>();
				areaGO.transform.position = item.Value.Position;
				areaGO.transform.eulerAngles = item.Value.Rotation;
				areaGO.layer = LayerMask.NameToLayer("EventCube");
				boxCollider.size = item.Value.Size;
				boxCollider.isTrigger = true;
				trigger.detectTag = GameConfig.PlayerTag;
				trigger.triggerEnter = new TriggerEvent();
				// item is declared inside the loop, so each lambda captures its own area and not
				// the last one.
				trigger.triggerEnter.AddListener((c) => {
					Event.Send(new AreaEventEventArgs { Item = item.Value, Enter = true});
				});
				trigger.triggerExit = new TriggerEvent();
				trigger.triggerExit.AddListener((c) => {
					Event.Send(new AreaEventEventArgs { Item = item.Value, Enter = false});
				});
				areaGO.transform.SetParent(go.transform);
			}
		}

		/// <summary>
		/// Any failure while building the scene is logged and swallowed, so Loadasync goes on to
		/// create NPCs and the rest.
		/// </summary>
		private async Task CreateScene()
		{
			try
			{
				var tiles = Map.Analyze(PlayData.PlayerPostioion, 3).ToList();
				await Map.LoadMesh();
				Logger.Log("~~~~~~~~~~~~~~~~~~~~~等待場景建立~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
				await Game.Map.TransitionsPlayer(PlayData.PlayerPostioion);
				Logger.Log("~~~~~~~~~~~~~~~~~~~~~場景建立完畢~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
			}
			catch(Exception e)
            {
				Logger.LogError("CreateScene Error :  " + e);

            }
		}

		/// <summary>
		/// Waits in 2-second steps, at least once, and repeats while a UIVideo is open. It then
		/// waits for the end of the frame before finishing, either directly or through the world
		/// preloader's completion callback.
		/// </summary>
		IEnumerator EndState()
		{
			var waitTime = new WaitForSeconds(2);
			do
			{
				yield return waitTime;
			} while (UI.Get<UIVideo>() != null);
			yield return new WaitForEndOfFrame();
			if (GameConfig.PreLoadScene)
			{
				Game.WorldPreLoader.RegisteredCompleted(OnLoadEnd);
			}
			else
			{
				OnLoadEnd();
			}
		}

		/// <summary>
		/// Ends loading. It sends FINISHED, switches the audio to the player's area BGM, closes the
		/// mask, injects and resumes the player FSM and unfreezes its movement.
		/// </summary>
		void OnLoadEnd()
		{
			SendEvent(BehaviourMachine.GlobalBlackboard.FINISHED);
			Audio.SetPlayingVideo(false);
			Audio.StopAllBGM();
			Audio.PlayAreaBGM(PlayData.PlayerAreaId);
			UI.Close<UIMask>();
			Kernel.Inject(Game.PlayerFSM);
			Game.PlayerFSM.Resume();
			var rigidbody = Game.PlayerFSM.Player.GetComponent<Rigidbody>();
			if (rigidbody)
			{
				rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
				rigidbody.useGravity = true;
			}
			if (GameConfig.PreLoadScene)
			{
				// Unregistering stops the preloader from calling OnLoadEnd again on a later
				// completion.
				Game.WorldPreLoader.UnRegisteredCompleted(OnLoadEnd);
			}
		}
	}
}
