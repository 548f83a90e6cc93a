/*
 * Runs a battle as a main state. OnEnable settles the battle position in up to three passes: onto
 * shore when the player is in water, down onto the floor, and toward the nearest visible character
 * over the NavMesh. After a short await it suspends the map NavMesh, changes the camera input
 * mode, and creates an injected copy of the battle state machine tied to OnEndBattle. It also
 * hooks effect targeting, plays battle music, forces avatar overrides and hides the player.
 * OnDisable undoes these steps; OnGUI and GenerateBattleCreateInfo are debug tools that read the
 * running copy.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

using Artemis.System;

using Ninject;

using BehaviourMachine;

using Fenratro.Audio;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Features;
using Fenratro.Features.Wearing;
using Fenratro.FSM.Battle;
using Fenratro.FSM.Player;
using Fenratro.Map;
using Fenratro.Resource;
using Fenratro.UI;
using Fenratro.Utility;

namespace Fenratro.FSM.Main
{
	public partial class Battle : MainState
	{
		/// <summary>
		/// Template only: OnEnable clones it into runtimeBattleStateMachine, and its groundMask
		/// filters the floor linecast.
		/// </summary>
		[SerializeField]
    	private BattleStateMachine battleStateMachine;

		/// <summary>
		/// The floor linecast runs from one unit above Config.Position to this far below it, so the
		/// default spans 16 units.
		/// </summary>
		[SerializeField]
		private float floorDetectDistance = 15.0f;

		/// <summary>
		/// Exists only between OnEnable's Instantiate and OnDisable's Destroy.
		/// </summary>
		private BattleStateMachine runtimeBattleStateMachine;

		[Inject]
		public IKernel Kernel { private get; set; }

		[Inject]
		public IDataProvider Data { private get; set; }

		[Inject]
		public ITimeSystem Time { private get; set; }

		[Inject]
		public ICullingManager Culler { private get; set; }

		[Inject]
		public IAudioManager Audio { private get; set; }

		[Inject]
		public IResourceProvider Resource { private get; set; }

		[Inject]
		public IEntityManager EntityManager { private get; set; }

		[Inject]
		public ITeammate Teammate { private get; set; }

		[Inject]
		public EventRouter EventRouter { private get; set; }

		[Inject]
		public FenratroSceneManager Map { private get; set; }

		[Inject]
		public UIManager UI { private get; set; }

		[Inject]
		public GameData PlayData { private get; set; }

		/// <summary>
		/// Set by the caller before the state is enabled; a null value becomes a default with Id
		/// "b00000", and OnDisable clears it so each battle needs a fresh one.
		/// </summary>
		public BattleConfig Config { private get; set; }

		/// <summary>
		/// Holds the camera input's ViewActivator from before the battle so OnDisable can put it
		/// back.
		/// </summary>
		private int originalViewActivator;

    	/// <summary>
    	/// Being async void, the code before the await runs inside the enable call, while the
    	/// camera, state machine, audio and avatar setup run only after the awaited 0.1f.
    	/// </summary>
    	protected override async void OnEnable ()
		{
			Game.UnloadInternal();
			Culler.Enabled = false;

			if (Config == null) 
			{
				Config = new BattleConfig() { Id = "b00000" };
			}

			// 檢查 Config 的戰鬥位置是否合理
			PositionComponent playerPosComp = EntityManager.GetComponent<PositionComponent>(GameConfig.PlayerTag);
			// With no player PositionComponent, Config keeps the position and forward it came
			// with.
			if (playerPosComp != null)
			{
				Config.Position = playerPosComp.Position;
				Config.Forward = playerPosComp.Forward;
				PlayerStateMachine player = Game.PlayerFSM;
				// A water hit on the player's first raycast means the battle would start in water,
				// so the position is moved to the nearest shore.
				if (player.isWater) 
				{
					var firstHit = player.FirstHit;
					if (firstHit.collider != null) 
					{
						firstHit = player.FirstHit;
						if (firstHit.collider.gameObject.layer == player.waterLayer) 
						{
							Config.Position = CheckShore(Config.Position, player.Player.transform.rotation);
						}
					}
				}
			}
			if (Config.IncludeAroundUnit)
			{
				// On a miss the position is left unchanged and only an error is logged.
				if (Physics.Linecast(Config.Position + Vector3.up, Config.Position + Vector3.down * floorDetectDistance, out RaycastHit raycastHit, battleStateMachine.groundMask, QueryTriggerInteraction.Ignore))
				{
					Config.Position = raycastHit.point;
				}
				else
				{
					Logger.LogError("真的太高了，找不到地版 !!");
				}

				// Picks the visible far-culling entry that has both a PositionComponent and
				// CharacterData and lies horizontally closest to the battle position; with no
				// match, FirstOrDefault gives a tuple whose data is null.
				var minHDistCharacterPos = 
					Culler.Query(CullingLevel.Far)
						.Select(culling => new
						{
							culling,
							entity = culling.Owner
						})
						.Select(a => new
						{
							a,
							pos = a.entity?.GetComponent<PositionComponent>()
						})
						.Select(a => new
						{
							a,
							data = a.a.entity?.GetComponent<CharacterData>()
						})
						.Where(a => a.a.a.culling.Visible && a.data != null && a.a.pos != null)
						.OrderBy(a => Config.Position.HorizontalDistance(a.a.pos.Position))
						.Select(a => (a.a.pos.Position, a.data))
						.FirstOrDefault();

				NavMeshPath path = new NavMeshPath();
				if (minHDistCharacterPos.data != null)
				{
					Logger.Log("最近的敵人為 " + minHDistCharacterPos.data.Id + ", " + minHDistCharacterPos.Position);
					// A hit means a NavMesh edge lies between the character and the battle
					// position, so the battle moves to that edge.
					if (NavMesh.Raycast(minHDistCharacterPos.Position, Config.Position, out NavMeshHit navHit, BattleController.AreaMask))
					{
						Config.Position = navHit.position;
					}
					bool isNavMesh = NavMesh.CalculatePath(minHDistCharacterPos.Position, Config.Position, BattleController.AreaMask, path);
					if (isNavMesh)
					{
						// For a partial path the last corner is the closest reachable point, and
						// the battle is moved there.
						if (path.status == NavMeshPathStatus.PathPartial)
						{
							Logger.Log("將戰鬥發生位置 " + Config.Position + " 重新定位至 " + path.corners.Last());
							Config.Position = path.corners.Last();
						}
						else 
						{
							Logger.Log("可以到達敵方位置，所以不必移動 !!");
						}
					}
					else 
					{
						Logger.LogError("敵人在 " + minHDistCharacterPos.Position + " 無法到達主角位置 " + playerPosComp.Position + " !!");
					}					
				}
			}

			await 0.1f;

			Map.NavMeshManager.Suspend();

			// battle 的 camera 的 隱藏模式
			var unityInput = Game.CameraController.InputSource as com.ootii.Input.UnityInputSource;
			if (unityInput)
			{
				originalViewActivator = unityInput.ViewActivator;
				unityInput.ViewActivator = 2;
			}

			battleStateMachine.cameraController = Game.CameraController;
			// 實例化戰鬥狀態機
			runtimeBattleStateMachine = battleStateMachine.Instantiate();
			// 添加戰鬥結束事件處理
			runtimeBattleStateMachine.EndBattle += OnEndBattle;
			// 初始化戰鬥配置
			runtimeBattleStateMachine.Config = Config;
			// 注入
			Kernel.Inject(runtimeBattleStateMachine);			

			var battleNavMeshUpdater = runtimeBattleStateMachine.GetComponent<BattleNavMeshUpdater>();

			// Lets the battle controller choose every effect's targets; OnDisable removes this
			// handler.
			EventRouter.EffectHandler.EffectPostProcess += OnEffectPostProcess;

			// Config.BGM wins when set, otherwise the default battle track; both are prefixed with
			// GameConfig.BGMPath.
			string bgm = Config.BGM.IsNullOrEmpty() ? GameConfig.BattleBGM : Config.BGM;
			bgm = GameConfig.BGMPath + bgm;
			Audio.Play(GameAudioType.Bgm, bgm);

			// 強制換裝系統
			AvatarSystem avatarSystem = EntityManager.GetSystem<AvatarSystem>();
			avatarSystem.IsEnabled = true;
			avatarSystem.ForceOverride = true;
			avatarSystem.DynamicBoneEnabled = true;
			avatarSystem.IKEnabled = false;

			// The player is paused and hidden for the battle; OnDisable only reactivates the
			// object.
			Game.PlayerFSM.Pause();
			Game.PlayerFSM.Player.SetActive(false);

			Logger.Log("BeginBattle");
		}
		
		/// <summary>
		/// Tries eight directions around pos, turned by the player's rotation, scaled by 7.5 and
		/// snapped onto the NavMesh. Diagonals are not normalized, so (1,0,1)*7.5 reaches about
		/// 10.6 units. The first raycast back toward pos that hits an edge marks the shore. A
		/// second raycast from 7.5 units along the reversed edge normal refines it. If no direction
		/// hits, pos is returned unchanged.
		/// </summary>
		private Vector3 CheckShore(Vector3 pos, Quaternion rotation)
		{
			var offsets = new Vector3[]
			{
				Vector3.forward,
				Vector3.forward + Vector3.right,
				Vector3.forward + Vector3.left,
				Vector3.left,
				Vector3.right,
				Vector3.back + Vector3.right,
				Vector3.back + Vector3.left,
				Vector3.back
			};
			for (int i = 0; i < offsets.Length; ++i) 
			{
				var heightenPos = pos + rotation * (offsets[i] * 7.5f);
				if (NavMesh.SamplePosition(heightenPos, out NavMeshHit hit, 7.5f, BattleController.AreaMask)) 
				{
					heightenPos = hit.position;
				}
				if (NavMesh.Raycast(heightenPos, pos, out hit, BattleController.AreaMask)) 
				{
					heightenPos = hit.position;
					var normal = -hit.normal.normalized;
					if (NavMesh.Raycast(pos + normal * 7.5f, pos, out hit, BattleController.AreaMask))
					{
						return hit.position;
					}
					else 
					{
						Logger.LogWarning("戰鬥發生地 " + pos + " 有找到岸邊，但作二次搜尋時找不到");
						return heightenPos;
					}
				}
			}
			Logger.LogError("戰鬥發生地 " + pos + " 找不到岸邊 !!");
			return pos;
		}

		/// <summary>
		/// Shows the mask and loads the movie script; a missing or empty script ends the battle
		/// through BATTLE_END instead of handing the JSON to the main FSM as PERFORMANCE.
		/// </summary>
		private void PlayMovie(string movieId)
		{
			UI.ShowMask(string.Empty, true, false);
			string path = string.Format(GameConfig.MovieEventPathFormat, movieId);
			string json = Resource.LoadString(path);
			if (json.IsNullOrEmpty())
			{
				Logger.Log("找不到 Movie " + movieId + "，直接結束戰鬥 !!");
				SendEvent("BATTLE_END");
				return;
			}
			PerformanceEventArgs movieEvent = new PerformanceEventArgs() { Json = json };
			Game.FSM.SendEvent("PERFORMANCE", movieEvent);
			Logger.Log("進入 Movie " + movieId + " !!");
		}

    	/// <summary>
    	/// Reverses OnEnable; runtimeBattleStateMachine and Config must still be set here, since
    	/// Config is only cleared near the end.
    	/// </summary>
    	protected override void OnDisable ()
		{
			Culler.Enabled = true;

			Destroy(runtimeBattleStateMachine.gameObject);
			
			// battle 的 camera 的 隱藏模式
			var unityInput = Game.CameraController.InputSource as com.ootii.Input.UnityInputSource;
			if (unityInput)
			{
				unityInput.ViewActivator = originalViewActivator;
			}

			// 恢復原本的 NavMesh 設定
			Map.NavMeshManager.Restore();

			// 移除 Event Handler
			EventRouter.EffectHandler.EffectPostProcess -= OnEffectPostProcess;
			
			// 先暫時停止BGM播放
			Audio.StopAllBGM();
			// 播放原地圖BGM
			if (Config.AfterMovieId.IsNullOrEmpty())
				Audio.PlayAreaBGM();

			UI.Close<UINotice>();

			Game.PlayerFSM.Player.SetActive(true);
			Config = null;

			// Holds the reactivated player's body kinematic for 0.1 seconds before physics takes
			// it back.
			Game.PlayerFSM.target.isKinematic = true;
			new Timer(0.1f, () => Game.PlayerFSM.target.isKinematic = false).Start();
			Logger.Log("EndBattle");
		}

		/// <summary>
		/// Debug button that logs the Ids the factory builds from Config and the NPC-visible
		/// culling entries; it needs a running battle.
		/// </summary>
		[Button]
		public void GenerateBattleCreateInfo()
		{
			foreach (var info in runtimeBattleStateMachine.Factory.GenerateBattleCreateInfo(Config, Culler.Query(CullingLevel.NpcVisible)))
			{
				Logger.Log(info.Id);
			}
		}

		private void OnGUI()
		{
			// Drawn only with debug tools on and a live runtime state machine.
			if (GameConfig.OpenDebugTools && runtimeBattleStateMachine)
			{
				GUILayout.BeginVertical();
				GUILayout.Space(30);

				runtimeBattleStateMachine.Controller.isLockHP = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isLockHP, "鎖血");
				runtimeBattleStateMachine.Controller.isLockAP = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isLockAP, "鎖 AP");
				runtimeBattleStateMachine.Controller.isLockMP = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isLockMP, "鎖 MP");
				runtimeBattleStateMachine.Controller.isPlayByAI = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isPlayByAI, "AI 控制");
				runtimeBattleStateMachine.Controller.isUseOldAI = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isUseOldAI, "舊 AI");

				GUILayout.Space(10.0f);

				GUILayout.Label("以下為強制發動");
				runtimeBattleStateMachine.Controller.isForceCounterAttack = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isForceCounterAttack, "反擊");
				runtimeBattleStateMachine.Controller.isForceCritical = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isForceCritical, "爆擊");
				runtimeBattleStateMachine.Controller.isForceDodge = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isForceDodge, "閃避");
				runtimeBattleStateMachine.Controller.isForceTrick = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isForceTrick, "虛招");
				runtimeBattleStateMachine.Controller.isForceCombo = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isForceCombo, "連擊");
				runtimeBattleStateMachine.Controller.isForcePushing = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isForcePushing, "擊退");
				runtimeBattleStateMachine.Controller.isForceRelease = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isForceRelease, "洩勁");

				// The NavMesh updater is written only when the toggle changes, keeping its
				// showDebugMesh in step with the controller flag.
				bool oldshowDebug = runtimeBattleStateMachine.Controller.isShowDebugNavMesh;
				bool showDebug = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isShowDebugNavMesh, "NavMesh");
				if (showDebug != oldshowDebug) 
				{
					runtimeBattleStateMachine.Controller.isShowDebugNavMesh = showDebug;
					runtimeBattleStateMachine.GetComponent<BattleNavMeshUpdater>().showDebugMesh = showDebug;
				}

				if (GUILayout.Button("Buffer"))
				{
					runtimeBattleStateMachine.Controller.PrintBuffer();
				}

				if (GUILayout.Button("ShowHatred"))
				{
					foreach (var unit in runtimeBattleStateMachine.Controller.Unit)
					{
						// Units whose AI does not implement IHatredAI are skipped.
						if (unit.AI is IHatredAI ai)
						{
							Logger.Log(unit + " 的仇恨");
							foreach (var item in ai.Hatred)
							{
								Logger.Log(item.Key + " : " + item.Value);
							}
						}
					}
				}

				GUILayout.EndVertical();
			}
		}

		/// <summary>
		/// Overwrites whatever targets the effect came with by the battle controller's current
		/// EffectTargets.
		/// </summary>
		private void OnEffectPostProcess(EffectEventArgs e)
		{
			e.Target = runtimeBattleStateMachine.Controller.EffectTargets;
		}
	}
}
