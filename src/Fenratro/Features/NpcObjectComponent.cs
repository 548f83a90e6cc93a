/*
 * Keeps one NPC entity's scene presence in step with the game clock and camera distance. Game.Time
 * callbacks registered by RegisterBehavior feed nodes to TimeEvnet, which either moves the NPC at
 * once or parks the move in timeDelayEvnet while the camera could see it vanish or appear. SetData
 * applies a node's status, talk, appearance and schedule. Culling crossings show, hide, create or
 * destroy the GameObject, and partner NPCs appear together. Creation goes through the world
 * preloader or a CreateObjectEventArgs event, then OnLoadSucceed and Applied add collider,
 * animation, avatar, movement and state machine, and ObjectDestroy removes them.
 */
using Artemis;
using BehaviourMachine;
using Fenratro.Animation;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.FSM.NPC;
using Fenratro.FSM.Main;
using Fenratro.Flow;
using Fenratro.Features.Wearing;
using Fenratro.UI;
using Fenratro.Utility;
using Fenratro.Utility.Pool;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Fenratro.Features
{
    public class NpcObjectComponent : ObjectComponent {
        public NPCStateMachine FSM { get; set; }
		/// <summary>
		/// Set by PauseScheduler, and by Applied when the main FSM is not InGame. ResumeScheduler
		/// only acts while it is true, so a resume without a prior pause does nothing.
		/// </summary>
		public bool isPasue;
		public NpcItem Npc { get; private set; }
		public BehaviourItem CurrentBehavior { get; set; }
		/// <summary>
		/// Starts true, so GetRecentBehaviour, UpdateBehavior and TimeEvnet do nothing until
		/// RegisterBehavior has registered the nodes with Game.Time. RegisterBehavior itself only
		/// runs while this is true, so a second call does not register again.
		/// </summary>
		public bool isRemove = true;
		/// <summary>
		/// Id of the node last applied or requested. TimeEvnet compares against it to skip a node
		/// that is already current.
		/// </summary>
		string behaviourID = string.Empty;
		/// <summary>
		/// Holds a relocation that TimeEvnet deferred because the camera would see the NPC vanish
		/// or appear. OnCullingLevelIncrease discards this NPC's own pending move when it re-enters
		/// the visible band, but runs a partner's pending move.
		/// </summary>
		private Action timeDelayEvnet;
		/// <summary>
		/// Closure built on each TimeEvnet call that applies the node and moves the NPC. It nulls
		/// itself on its first run, so a second invoke from the direct path or a deferred path does
		/// nothing.
		/// </summary>
		private Action levealEvent;
		NpcAnimationComponent animation;

		/// <summary>
		/// Seeds the four steal and ambush flags with 0 only where they are missing, so values
		/// already stored on the NpcItem survive. The PropertyChanged subscription keeps click
		/// actions in step with status changes.
		/// </summary>
		public NpcObjectComponent(NpcItem npc) {
			Npc = npc;
			var flags = new string[] { "f_Stolen", "f_TodayDontSteal", "f_Ambushed", "f_TodayDontAmbush" };
			foreach (var flag in flags) {
				if (!Npc.Flag.ContainsKey(flag))
					Npc.Flag.Add(flag, 0);
			}
			Npc.PropertyChanged += Npc_PropertyChanged;
		}

		private void Npc_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			string name = e.PropertyName;
			if (name == "CurrentStatus") {
				InitialTargetComponent();
			}
		}

		/// <summary>
		/// Rebuilds the NPC's click actions on TargetComponent. All four NPC-related entries are
		/// removed first, so each call starts from a clean set, and then at most one entry is added
		/// back. Dead NPCs and NPCs without a TalkItem get none.
		/// </summary>
		public void InitialTargetComponent() {
			TargetComponent target = Owner.GetComponent<TargetComponent>();
            target.ActionList.Remove(MouseClickType.NpcTalk);
            target.ActionList.Remove(MouseClickType.Catch);
            target.ActionList.Remove(MouseClickType.Poaching);
            target.ActionList.Remove(MouseClickType.Capture);
            if (Npc.CurrentStatus == NpcStatus.Dead || Npc.TalkItem == null) {
                return;
            }
            //如果是只能獵殺或者捕獲的npc
            if (Npc.Area != null && Npc.Area.Count == 1) {
                if (Npc.Area[0] == Area.獵物 || Npc.Area[0] == Area.家畜) {
                    var clickType = (Npc.Area[0] == Area.獵物 ? MouseClickType.Poaching : MouseClickType.Capture);
                    target.ActionList.Add(clickType, new TargetAction(clickType, OnPrey));
                    return;
                }
            }
            // The talk graph gets the owning entity as its Entity variable and TalkAction as its
            // output. A click evaluates it through GetValue.
            var f = new BaseFlowGraph();
			f.AddVariableIfNotFound<Entity>().SetValue(Owner);
			f.Output = new TalkAction();
            target.ActionList.Add(MouseClickType.NpcTalk, new TargetAction(MouseClickType.NpcTalk, f.GetValue));
		}

        /// <summary>
        /// Runs the TalkItem's action flow with Entity bound to this NPC only for the length of the
        /// call. The variable is removed afterwards, so the flow is left without it for its next
        /// caller.
        /// </summary>
        private object OnPrey() {
            var flow = Npc.TalkItem.Action;
            flow.SetVariable("Entity", Owner);
            var result = flow.GetValue();
            flow.RemoveVariable("Entity");
            return result;
        }

        #region Scheduler
        /// <summary>
        /// Stops whichever part drives the NPC's motion: the SchedulerComponent when it has a
        /// SchedulerId, otherwise the NPC state machine through INTERRUPT.
        /// </summary>
        public void PauseScheduler() {
            isPasue = true;
            var component = Owner?.GetComponent<SchedulerComponent>();
			if (component != null && !component.SchedulerId.IsNullOrEmpty()) {
				component?.Pause();
			} else {
				PauseMove();
			}
		}

		/// <summary>
		/// Counterpart of PauseScheduler. It only resumes while the main FSM is InGame, the NPC was
		/// paused, and its GameObject exists and is active. Otherwise isPasue stays true, so a
		/// later call can still resume.
		/// </summary>
		public void ResumeScheduler() {
			if (!(Game.FSM.enabledState is InGame)) {
				return;
			}
			if (!isPasue) {
				return;
			}
			if (Object == null || !Object.activeSelf) {
				return;
			}
			isPasue = false;
			var component = Owner?.GetComponent<SchedulerComponent>();
			if (component != null && !component.SchedulerId.IsNullOrEmpty()) {
				component?.Resume();
			} else {
				ResumeMove();
			}
		}

		/// <summary>
		/// PauseMove and ResumeMove do nothing before Applied has created the FSM or after
		/// ObjectDestroy has cleared it.
		/// </summary>
		public void PauseMove() {
			if (FSM != null) {
				FSM.SendEvent("INTERRUPT");
			}
		}

		public void ResumeMove() {
			if (FSM != null) {
				FSM.SendEvent("MOVE");
			}
        }
        #endregion
		/// <summary>
		/// Among nodes with no Condition or a Condition that is true, picks the one whose hour most
		/// recently passed today. Example: at hour 14, passing nodes at 8, 12 and 20 give 12. At
		/// hour 6 none has passed, so the latest node of the day, 20, is taken as still running
		/// from the evening before. On equal hours the node earlier in the list wins, because
		/// OrderByDescending is stable.
		/// </summary>
		public BehaviourItem GetRecentBehaviour() {
			if (isRemove) {
                return null;
            }
            BehaviourItem behaviour = null;
			if (Npc.BehaviourNodes == null) {
				return behaviour;
			}
			int currentHour = Game.Time.CurrentTime.Hour;
			var before = new List<BehaviourItem>();
			var after = new List<BehaviourItem>();
			for (int i = 0; i < Npc.BehaviourNodes.Count; i++) {
				var item = Npc.BehaviourNodes[i];
				if (item.Condition == null || item.Condition.GetValue<bool>()) {
					if (item.Hour <= currentHour) {
						before.Add(item);
					} else {
						after.Add(item);
					}
				}
			}
			if (before.Count > 0) {
				behaviour = before.OrderByDescending(x => x.Hour).FirstOrDefault();
			} else if (after.Count > 0) {
				behaviour = after.OrderByDescending(y => y.Hour).FirstOrDefault();
			}
			before = null;
			after = null;
			return behaviour;
		}

		/// <summary>
		/// Snaps the NPC to the current node at once, with no visibility check, unlike TimeEvnet.
		/// The Y rotation in degrees becomes a forward vector; for example, 90 gives +X. When no
		/// node matches, only the click actions are refreshed.
		/// </summary>
		public void UpdateBehavior() {
			if (isRemove) {
                return;
            }
            var recentBehavior = GetRecentBehaviour();
			if (recentBehavior != null) {
				var pc = Owner.GetComponent<PositionComponent>();
				var forward = (Quaternion.Euler(0, recentBehavior.Rotation, 0) * Vector3.forward);
				SetData(recentBehavior);
				pc.Position = recentBehavior.Position;
				pc.Forward = forward;
                var move = Owner.GetComponent<NpcMoveComponent>();
				if (Object != null && move != null) {
					// The object and NpcMoveComponent are moved only when both exist. When the
					// object is not loaded, only PositionComponent changes, and Applied later
					// places the object from it.
					Object.transform.position = move.Position = recentBehavior.Position;
					Object.transform.forward = move.Forward = forward;
				}
			} else {
				InitialTargetComponent();
			}
		}

		/// <summary>
		/// Registers one Game.Time callback per node at the node's hour under the token
		/// NpcId_NodeId, for example n1_b2. A token already registered for that hour is skipped.
		/// Each callback evaluates the node's Condition again when it fires, with Entity bound to
		/// this NPC, and then hands the node to TimeEvnet.
		/// </summary>
		public void RegisterBehavior() {
			if (!isRemove) {
				return;
			}
            var behaviorNodes = Npc?.BehaviourNodes;
			if (behaviorNodes == null || behaviorNodes.Count <= 0) {
				return;
			}
			foreach (var behaviorItem in behaviorNodes) {
				if (behaviorItem.Condition != null)
					behaviorItem.Condition.AddVariableIfNotFound<Entity>().SetValue(Owner);
				// The lambda captures the foreach variable. From C# 5 on, each iteration has its
				// own copy, so each callback sees its own node.
				Action task = () =>{
					if (behaviorItem.Condition == null || behaviorItem.Condition.GetValue<bool>()) {
						TimeEvnet(behaviorItem);
					}
				};
				var token = Npc?.Id + "_" + behaviorItem.Id;
				// IsBehaviorTokenExist returns an int, and any value of -1 or below is treated as
				// not registered.
				if (Game.Time.IsBehaviorTokenExist(token, behaviorItem.Hour) <= -1) {
					Game.Time.NpcRegister(token, behaviorItem.Hour, task);
				}
			}
			isRemove = false;
		}



		/// <summary>
		/// Applies the current node again and places PositionComponent, the GameObject and
		/// NpcMoveComponent there before the base reset runs. While isRemove is true,
		/// GetRecentBehaviour returns null and only the base reset happens.
		/// </summary>
		public override void ObjectReset() {
            BehaviourItem currentNode = GetRecentBehaviour();
			if (currentNode != null) {
				SetData(currentNode);
				var pc = Owner.GetComponent<PositionComponent>();
				pc.Position = currentNode.Position;
				pc.Forward = Quaternion.Euler(0, currentNode.Rotation, 0) * Vector3.forward;
				if (Object != null) {
					Object.transform.position = pc.Position;
					Object.transform.forward = pc.Forward;
					var move = Owner?.GetComponent<NpcMoveComponent>();
					if (move != null) {
						move.Position = pc.Position;
						move.Forward = pc.Forward;
					}
				}
			}
			base.ObjectReset();
		}

		/// <summary>
		/// Entry point of the schedule callbacks. CurrentBehavior is updated even when the node
		/// equals behaviourID, but the relocation only runs for a new node. Any earlier deferred
		/// relocation is discarded before a new one is built.
		/// </summary>
		public void TimeEvnet(BehaviourItem node) {
            if (isRemove) {
                return;
            }
			CurrentBehavior = node;
			if (behaviourID.Equals(node.Id)) {
				return;
			}
			behaviourID = node.Id;

			timeDelayEvnet = null;

			// levealEvent nulls itself first, so this closure runs at most once even if both the
			// direct path and a deferred timeDelayEvnet reach it. The delayed call also clears
			// timeDelayEvnet 0.2 s after the move.
			levealEvent = () =>{
				levealEvent = null;
				Game.Updater.DelayInvoke(() =>
				{
					timeDelayEvnet = null;
				}, 0.2f);

				var pc = Owner.GetComponent<PositionComponent>();
				var forward = (Quaternion.Euler(0, node.Rotation, 0) * Vector3.forward);

				SetData(node);
				pc.Position = node.Position;
				pc.Forward = forward;

				var move = Owner.GetComponent<NpcMoveComponent>();
				if (Object != null && move != null) {
					Object.transform.position = move.Position = node.Position;
					Object.transform.forward = move.Forward = forward;
				}
			};

			//如果screen正在做事情
			if (Game.UI.Get<UIRest>() != null || Game.FSM.enabledState is FSM.Main.Performance) {
				// While UIRest is open or the main FSM is in Performance, the move happens at once
				// with no camera checks.
				levealEvent?.Invoke();
				return;
			}
            var CameraController = Game.CameraController;
            // Distances are measured from the camera to the destination raised by one unit, and to
            // the NPC's current position. The vectors' y is zeroed only afterwards, so the 40 unit
            // tests use full 3D length, while the later direction tests use the flattened vectors.
            var DistanceC2P = (node.Position + Vector3.up) - CameraController.transform.position;
			var distanceC2P = DistanceC2P.magnitude;
			var DistanceC2Player = Owner.GetComponent<PositionComponent>().Position - CameraController.transform.position;
			var distanceC2Player = DistanceC2Player.magnitude;

			DistanceC2P.y = 0;
			DistanceC2Player.y = 0;

			//最現實的距離判斷都是 40 公尺內
			var blockCameraToPlayer = distanceC2Player < 40;
			// Example: a camera 30 units from the current position counts as near. At 45 units the
			// NPC may vanish without any sight check.
			var blockCameraToPosition = distanceC2P < 40;

			bool canSwitchRegion = true;
			//試圖讓NPC消失
			var mask = LayerMask.GetMask("Default", "Walkable", "Not Walkable", "uNature_Terrain", "Building", "Ground", "uNature_Collider", "ForBushBend", "FogVolumeShadowCaster", "FogVolume", "FogVolumeSurrogate", "SmallObjects", "BigObjects", "ForSmallObjNoCollider", "RockWithCollider", "SkyDoom", "FarBigObject", "BigObjectNoGrass");

			//消失需要通過的判斷
			if (blockCameraToPlayer) {
				//在視線內
				if (Vector3.Dot(CameraController.transform.forward, DistanceC2Player.normalized) >= 0.5f) {
					// A dot of 0.5 or more between the camera's forward and the unit direction
					// means the spot lies within 60 degrees of the view axis. Only then is a
					// line-of-sight raycast made against the listed layers.
					RaycastHit hit;
					//判斷有沒有被其他障礙物遮住
					if (Physics.Raycast(new Ray(Camera.main.transform.position, 
                        DistanceC2Player), out hit, distanceC2Player, mask)) {
						// A hit means something blocks the view of the current spot, so the code
						// goes on to the appearance check instead of deferring.
						Logger.Log(Npc.Id + "可以去下一個作息的地方了，因為原本的的位置被" + hit.transform.root.name + "遮蔽");
					} else {
						// The NPC is in plain view where it stands, so the move is parked and the
						// method returns. It runs only if a partner's culling check invokes it,
						// and it is dropped if this NPC re-enters the visible band.
						timeDelayEvnet = () =>{
							timeDelayEvnet = null;
							levealEvent?.Invoke();
						};
						Logger.Log(Npc.Id + "本來要去下一個作息的地方，但是不能突然不見，等你離開再回來就會消失了！");
						return;
					}
				}
			}


			//試圖讓NPC在你面前出現
			//出現需要通過的判斷
			if (blockCameraToPosition && canSwitchRegion && Vector3.Dot(CameraController.transform.forward, DistanceC2P.normalized) >= 0.5f) {

				// The destination gets the same 40 unit, 60 degree and raycast test, so the NPC
				// does not pop in where the camera is looking.
				RaycastHit hit;
				//判斷有沒有被其他障礙物遮住
				if (Physics.Raycast(new Ray(Camera.main.transform.position, DistanceC2P), out hit, distanceC2P, mask)) {
					Logger.Log(Npc.Id + "可以來到你面前了，因為出現的位置被" + hit.transform.root.name + "遮蔽");
				} else {
					// The destination is in plain view, so the move is parked the same way as for
					// the current spot.
					timeDelayEvnet = () =>{
						timeDelayEvnet = null;
						levealEvent?.Invoke();
					};
					Logger.Log(Npc.Id + "本來要來到你面前，但是不能突然出現，等你離開再回來就會出來了！");
					return;
				}
			}
			//然後讓他
			if (canSwitchRegion) {
				// Reached when the camera sees neither spot, so the relocation is applied at once.
				levealEvent?.Invoke();
			}
		}

		/// <summary>
		/// Applies a node to the NpcItem and components in this order: status, weapon mode unless
		/// Default, talk data, turning, and then a MultiAction flow with Entity bound to the owner.
		/// The flow sets appearance and default animation and starts the node's schedule. The old
		/// scheduler is stopped before the new id is stored, so a node without a SchedulerId leaves
		/// no schedule running.
		/// </summary>
		public void SetData(BehaviourItem node) {
			Npc.CurrentStatus = node.Status;
			CharacterData cd = Owner.GetComponent<CharacterData>();
            if (cd != null && node.TakeWeaponMode != TakeWeaponMode.Default) {
                cd.TakeWeaponMode = node.TakeWeaponMode;
            }
            Npc.TalkID = node.TalkID.IsNullOrEmpty() ? string.Empty : node.TalkID;
			Npc.TalkItem = node.TalkItem == null ? null : node.TalkItem;
			// Called again after TalkItem is assigned, because any rebuild triggered by the
			// CurrentStatus change above saw the old TalkItem.
			InitialTargetComponent();
			Npc.IsTurn = node.IsTurn;
			if (FSM != null)
				FSM.IsTurn = node.IsTurn;
			var flow = new BaseFlowGraph();
			flow.AddVariableIfNotFound<Entity>().SetValue(Owner);
			var ma = new MultiAction();
			if (node.Appearance != null) {
				ma.Add( new SetNpcAppearanceAction() {
						item = node.Appearance
					});
			}
			if (!node.DefaultAnimation.IsNullOrEmpty()) {
				ma.Add(new SetNpcDefaultAnimationAction() {
						clipName = node.DefaultAnimation
					});
			}

			var scheduler = Owner.GetComponent<SchedulerComponent>();
			if (scheduler != null) {
				scheduler.Stop();
			}
			Npc.DefScheduleId = node.SchedulerId;
			if (!Npc.DefScheduleId.IsNullOrEmpty()) {
				ma.Add(new RunScheduleAction() {
						scheduleId = Npc.DefScheduleId
					});
			}

			// behaviourID and CurrentBehavior are set here too, so a node applied through
			// UpdateBehavior or ObjectReset is not run again by TimeEvnet when its timer fires.
			behaviourID = node.Id;
			CurrentBehavior = node;
			Owner.GetComponent<InteractiveComponent>().ReSetBehaviour(node.Behaviour);

			flow.Output = ma;
			flow.GetValue();
		}
		/// <summary>
		/// Runs as the camera distance shrinks. Each block fires only when the distance crosses its
		/// threshold from above. Example: with a Mid threshold of 30, going from 35 to 28 fires the
		/// Mid block, but going from 28 to 20 does not.
		/// </summary>
		public override void OnCullingLevelIncrease(float prevDistance, float currDistance) {
			if (prevDistance > CullValue(CullingLevel.Mid) && CullValue(CullingLevel.Mid) >= currDistance) {
				if (Object != null) {
					// Dynamic bones are turned on only for models without the al prefix, which are
					// the ones OnLoadSucceed gives an AvatarComponent.
					if (!Npc.Appearance.ModelName.StartsWith(nameof(ModelTag.al))) {
                        var avatar = Owner.GetComponent<AvatarComponent>();
                        if (avatar != null) {
                            avatar.SetDynaminBone(true);
                        } else {
                            Logger.LogError(Npc.Id + " avatar is null");
                        }
					}
				}
			}
			if (prevDistance > CullValue(CullingLevel.NpcVisible) && CullValue(CullingLevel.NpcVisible) >= currDistance) {
				// InCulling is the value CheckPartners reads when this NPC is someone else's
				// partner.
				InCulling = true;
				// A relocation deferred by TimeEvnet is dropped here, and the object is neither
				// shown nor created on this crossing.
				if (timeDelayEvnet != null) {
					timeDelayEvnet = null;
					return;
				}
                // The object is shown only when AppearCondition, AppearTimes and the blackboard
                // timer all allow it. Otherwise a loaded object is destroyed.
                if (CheckCondition()) {
                    var partners = Npc.Patrners;
                    var noPatners = partners == null || partners.Count == 0;
                    if (noPatners) {
                        if (Object != null) {
                            Object.SetActive(true);
                            ResumeScheduler();
                        } else {
                            CreateObject();
                        }
                    } else {
                        // With partners, every partner must exist and already be InCulling. A
                        // partner holding a deferred relocation has it run, and this NPC waits for
                        // a later crossing. A partner failing its own CheckCondition stops the
                        // group. Otherwise this NPC and every partner are shown or created
                        // together.
                        if (CheckPartners(partners)) {
                            foreach (var item in partners) {
                                var instance = Game.EntityManager.GetComponent<NpcObjectComponent>(item);
                                if (instance != null && instance.timeDelayEvnet != null) {
                                    instance.timeDelayEvnet?.Invoke();
                                    return;
                                } else {
                                    if (!instance.CheckCondition()) {
                                        return;
                                    }
                                }
                            }
                            if (Object != null) {
                                Object.SetActive(true);
                                ResumeScheduler();
                            } else {
                                CreateObject();
                            }
                            foreach (var item in partners) {
                                var partner = Game.EntityManager.GetComponent<NpcObjectComponent>(item);
                                if (partner != null && partner.Object != null) {
                                    partner.Object.SetActive(true);
                                    partner.ResumeScheduler();
                                } else {
                                    partner.CreateObject();
                                }
                            }
                        }
                    }
				} else {
					if (Object != null) {
						ObjectDestroy();
					}
				}
			}
			// Entering the Near band adds a TriggerEventCompoonent tied to the player, but only
			// during InGame. It then raises PlayerEnter and seats the object on the terrain at its
			// stored position.
			if (prevDistance > CullValue(CullingLevel.Near) && CullValue(CullingLevel.Near) >= currDistance) {
				if (Object != null) {
					if (Game.FSM.enabledState is InGame) {
						var com = new TriggerEventCompoonent(Game.PlayerFSM.Player, Npc.Gender);
						Owner.AddComponent<TriggerEventCompoonent>(com);
					}
					PlayerEnter?.Invoke(Owner);
					var pc = Owner.GetComponent<PositionComponent>();
					Object.SetOnTerrain(pc.Position);
				}
			}
		}

		/// <summary>
		/// Undoes the increase steps as thresholds are crossed outward. The test uses &lt;= on the
		/// old distance and &lt; on the new one, so a distance equal to a threshold still counts as
		/// inside. Leaving NpcPool destroys the object outright.
		/// </summary>
		public override void OnCullingLevelDecrease(float prevDistance, float currDistance) {
			if (prevDistance <= CullValue(CullingLevel.Near) && CullValue(CullingLevel.Near) < currDistance) {
				Owner.RemoveComponent<TriggerEventCompoonent>();
				PlayerLeave?.Invoke(Owner);
			}
			if (prevDistance <= CullValue(CullingLevel.Mid) && CullValue(CullingLevel.Mid) < currDistance) {
				Owner.GetComponent<AvatarComponent>()?.SetDynaminBone(false);
			}
			if (prevDistance <= CullValue(CullingLevel.NpcVisible) && CullValue(CullingLevel.NpcVisible) < currDistance) {
				InCulling = false;
				if (Object != null) {
					PauseScheduler();
					Object.SetActive(false);
				}
			}
			if (prevDistance <= CullValue(CullingLevel.NpcPool) && CullValue(CullingLevel.NpcPool) < currDistance) {
				ObjectDestroy();
			}
		}

		/// <summary>
		/// AppearTimes ranges include both end hours and are combined with Any. With (8, 18), the
		/// NPC may appear from hour 8 through hour 18. A missing condition or an empty range list
		/// counts as true.
		/// </summary>
		protected override bool CheckCondition() {
			bool result = true;
			//先判斷是否有指定Condition才會出現
			bool case1 = true;
			bool case2 = true;
			if (Npc.AppearCondition != null) {
				case1 = Npc.AppearCondition.GetValue<bool>();
			}

			if (Npc.AppearTimes != null && Npc.AppearTimes.Count > 0) {
				int current = Game.Time.CurrentTime.Hour;
				case2 = Npc.AppearTimes.Any(range => range.Item1 <= current && range.Item2 >= current);
			}

			result = (case1 && case2);
			return result && CheckTimer();
		}

		/// <summary>
		/// Stops at the first partner id that has no entity, which is logged, or whose
		/// NpcObjectComponent is not InCulling. An empty list returns true.
		/// </summary>
		private bool CheckPartners(List<string> partners) {
			bool flag = true;
			foreach (var item in partners) {
				var entity = Game.EntityManager.GetEntity(item);
				if (entity == null) {
					Logger.LogError($"NPC{Npc.Id} 找不到ID = {item}的夥伴");
					flag = false;
					break;
				} else {
					flag = entity.GetComponent<NpcObjectComponent>().InCulling;
					if (!flag) {
						break;
					}
				}
			}
			return flag;
		}

		private bool CheckTimer() {
			// The blackboard key is the NPC id followed by Time, for example n1Time. When the key
			// is present, CheckTimeBlackboardAction decides; without it there is no timer gate.
			var name = Npc.Id + "Time";
			var hasKey = Game.Blackboard.EntryList().ContainsKey(name);
			//如果本來就有 time 這個flag，代表他有計時相關的事件
			if (hasKey) {
				var checkAction = new CheckTimeBlackboardAction() {
					flagName = name
				};
				return checkAction.CheckTime();

			}
			//若無，則可以正常被Culling
			return true;

		}

		//背景創造NPC
		public void CreateObjectPreload() {
			// Runs as the preloader callback, with objLoading and Object guarding against a second
			// load. Path choice: no appearance or an empty ModelName uses the human format with
			// ma00000, the al prefix uses animal, at uses static, and anything else uses human.
			if (objLoading || Object != null)
				return;
			objLoading = true;
			var path = string.Empty;

			//為了不要讓非要讓NPC的預設姿態不正確，因此把玩家當作標準動畫範例
			if (Npc.Appearance == null || Npc.Appearance.ModelName == string.Empty) {
				path = string.Format(GameConfig.HumanModelPathFormat, "ma00000");
			} else if (Npc.Appearance.ModelName.StartsWith(nameof(ModelTag.al))) {
				path = string.Format(GameConfig.AnimalModelPathFormat, Npc.Appearance.ModelName);
			} else if (Npc.Appearance.ModelName.StartsWith(nameof(ModelTag.at))) {
				path = string.Format(GameConfig.StaticModelPathFormat, Npc.Appearance.ModelName);
			} else {
				path = string.Format(GameConfig.HumanModelPathFormat, Npc.Appearance.ModelName);
			}

			// A pooled object is used synchronously. On a miss, the default-model load starts and
			// the loader's OnCompele is invoked right away, without waiting for that async load.
			var obj = ObjectPoolManager.Instance.GetObjectFromPool(path);
			if (obj != null) {
				OnLoadSucceed(path, obj);
			} else {
				OnLoadDefault(path);
				loader?.OnCompele?.Invoke();
			}
		}

        //移到場景創造NPC
        public override void CreateObject() {
            // With PreLoadNPC, the NPC is queued with the world preloader and prioritised by its
            // distance to the stored player position; a non-null loader marks it as already
            // queued. Otherwise the same path is chosen and an event is sent whose callback
            // accepts only a GameObject and falls back to the default model.
            if (GameConfig.PreLoadNPC) {
                if (loader != null) {
                    return;
                }
                var d = Vector3.Distance(Owner.GetComponent<PositionComponent>().Position, Game.PlayData.PlayerPostioion);
                loader = Game.WorldPreLoader.Registered(PreLoaderType.Character, d, CreateObjectPreload);
            } else {
                if (objLoading || Object != null) {
                    return;
                }
                Logger.Log("npc id : " + Npc.Id + "被創造~~~~");
                objLoading = true;
                var path = string.Empty;

                //為了不要讓非要讓NPC的預設姿態不正確，因此把玩家當作標準動畫範例
                if (Npc.Appearance == null || Npc.Appearance.ModelName == string.Empty) {
                    path = string.Format(GameConfig.HumanModelPathFormat, "ma00000");
                } else if (Npc.Appearance.ModelName.StartsWith(nameof(ModelTag.al))) {
                    path = string.Format(GameConfig.AnimalModelPathFormat, Npc.Appearance.ModelName);
                } else if (Npc.Appearance.ModelName.StartsWith(nameof(ModelTag.at))) {
                    path = string.Format(GameConfig.StaticModelPathFormat, Npc.Appearance.ModelName);
                } else {
                    path = string.Format(GameConfig.HumanModelPathFormat, Npc.Appearance.ModelName);
                }
                Game.Event.Send(new CreateObjectEventArgs() {
                    Path = path,
                    Completed = (object obj) => {
                        if (obj is GameObject) {
                            var go = obj as GameObject;
                            OnLoadSucceed(path, go);
                        } else {
                            OnLoadDefault(path);
                        }
                    }
                });
            }
		}
		
		/// <summary>
		/// Models named with ka00000, ma00000 or wa00000 get needFSM for their AvatarComponent. For
		/// al models, the collider height is the world y of the highest child transform, measured
		/// before the object is moved to the origin.
		/// </summary>
		private void OnLoadSucceed(string name, GameObject go) {
            float raduis = 0.35f;
            float height = 1.8f;
            string layerName = nameof(Layer.NPC);

            bool needFSM = false;

			if (go.name.Contains(nameof(OriginalModelID.ka00000)) ||
			    go.name.Contains(nameof(OriginalModelID.ma00000)) || 
			    go.name.Contains(nameof(OriginalModelID.wa00000)))
			{
				needFSM = true;
			}

			if (Npc.Appearance != null && Npc.Appearance.ModelName.StartsWith(nameof(ModelTag.al))) {
				height = go.transform.GetComponentsInChildren<Transform>().OrderBy(t => t.position.y).Last().position.y;
			}

			go.transform.position = Vector3.zero;
			go.name = Npc.Id;
			go.tag = layerName;
			go.layer = LayerMask.NameToLayer(layerName);
			// A capsule is added only when the model has no collider. Its centre at half height
			// puts its base at the model origin; for example, a height of 1.8 gives a centre at
			// 0.9.
			if (go.GetComponent<Collider>() == null) {
				var cc = go.AddComponent<CapsuleCollider>();
				cc.height = height;
				cc.radius = raduis;
				cc.center = new Vector3(0, height / 2);
			}
			// The Rigidbody is frozen on all axes, so physics does not move the NPC; placement
			// comes from the position and move components.
			var rb = go.AddComponentIfNotExist<Rigidbody>();
			if(rb){
				rb.constraints = RigidbodyConstraints.FreezeAll;
			}

			var interactiveCom = Owner.GetComponent<InteractiveComponent>(); 
			if (interactiveCom != null) {
				var mouseInteractive = go.AddComponent<MouseInteractive>();
				if (mouseInteractive != null) {
					mouseInteractive.Click = new MouseInteractive.MouseEvent();
					mouseInteractive.Click.AddListener(interactiveCom.OnClick);
				}
			}
			// The override controller is installed only when both it and an Animator exist. The
			// default clip is added first under the Idle state name, and the collected pairs go to
			// NpcAnimationComponent.
			var overrideController = Game.Resource.Load<AnimatorOverrideController>(Npc.AnimatorControllerPath);
			var animator = go.GetComponent<Animator>();
			if (overrideController && animator) {
				var list = new List<(string, AnimationClip)>();
				animator.runtimeAnimatorController = overrideController;
				if (!Npc.DefaultAnimation.IsNullOrEmpty()) {
					var defPath = GameConfig.NpcAnimationPath + Npc.DefaultAnimation + ".anim";
					try {
                        var def = Game.Resource.Load<AnimationClip>(defPath);
                        list.Add((NpcAnimationComponent.State.Idle.ToString(), def));
                    } catch (Exception e) {
                        Logger.LogError(e);
                    }

                }
                var Data = Game.Data;
                //1. 試了解N
                var mapping = Npc.Appearance != null ? Data.Get<AnimationMappingItem>(Npc.Appearance.ModelName) : null;
                if (mapping != null) {
                    OverrideAnimation(mapping, list);
                } else {
                    //2.如果沒有找到指定模型的解 對象
                    //則尋找該NPC的初始裝備的解對象
                    //例如社生
                    mapping = Owner.GetComponent<CharacterData>()?.Character?.AnimationMapping;
                    if (mapping != null) {
                        OverrideAnimation(mapping, list);
                    } else {
                        //3. 直接使用NPCID當KEY找資料
                        mapping = Data.Get<AnimationMappingItem>(Npc.Id);
                        if (mapping != null) {
                            OverrideAnimation(mapping, list);
                        }
                    }
                }
                animation = new NpcAnimationComponent(animator, list.ToArray());
                Owner.AddComponent<NpcAnimationComponent>(animation);
                // The mapping that was finally found also decides whether the UseAdvanceWalk
                // parameter is set, which needs both BeginWalk and EndWalk.
                if (mapping != null &&
                    !mapping.BeginWalk.IsNullOrEmpty() &&
                    !mapping.EndWalk.IsNullOrEmpty()) {
                    animator.SetBool(NpcAnimationComponent.Params.UseAdvanceWalk, true);
                }
            }
            go.AddComponentIfNotExist<AnimatorEventPlayer>();
			
            // Models without the al prefix get an AvatarComponent. When an appearance exists,
            // Applied waits for ApplyAsync, so Object is set only after the appearance and weapon
            // are in place.
            if (Npc.Appearance == null || !Npc.Appearance.ModelName.StartsWith(nameof(ModelTag.al))) {
				var avatar = Owner.GetComponent<AvatarComponent>();
				if (avatar == null) {
					try {
						avatar = new AvatarComponent(go, needFSM);
						Owner.AddComponent<AvatarComponent>(avatar);
						if (Npc.Appearance == null) {
							Applied(go);
						} else {
							avatar.ApplyAsync(Npc.Appearance, () =>
							{
								avatar.SetDynaminBone(false);
								SetAvatarWeapon(avatar);
								Applied(go);
							});
						}
					} catch (Exception e) {
						Logger.LogError(e);
					}
				}
			} else {
				Applied(go);
			}
		}

		/// <summary>
		/// Sets Object, seats it on the terrain with the stored facing, adds NpcMoveComponent, and
		/// instantiates an NPCStateMachine prefab under Game.MainObject, which is sent FINISHED.
		/// </summary>
		private void Applied(GameObject go) {
			Object = go;
			var pc = Owner.GetComponent<PositionComponent>();
			if (Object != null) {
				Object.SetOnTerrain(pc.Position);
				Object.transform.forward = pc.Forward;
			}
			var moveItem = Owner.GetComponent<MoveItemComponent>();
			var move = new NpcMoveComponent(Owner, pc.Position, moveItem);
			move.Forward = pc.Forward;
			Owner.AddComponent<NpcMoveComponent>(move);

			GameObject fsm = Game.Resource.Load<GameObject>("FSM/NPCStateMachine.prefab");
			if (fsm) {
				fsm = fsm.Instantiate() as GameObject;
				fsm.transform.parent = Game.MainObject.transform;
				fsm.name = Npc.Id + " FSM";
				var fsmIsntance = fsm.GetComponent<NPCStateMachine>();
				Owner.AddComponent<NPCStateMachine>(fsmIsntance);
				fsmIsntance.SendEvent(GlobalBlackboard.FINISHED);
				FSM = fsmIsntance;
			}
			//讀取Scheuler，如果有，則正常排程
			//如果沒有則，判斷NPC是否是有MoveItem，有的話就正常走
			isPasue = !(Game.FSM.enabledState is InGame);
			// An existing SchedulerId resumes the schedule at the saved NextIndex and NodeGUID.
			// Without one, an NPC with a MoveItem is sent MOVE on the new FSM.
			var scheduler = Owner.GetComponent<SchedulerComponent>();
			var nextIndex = scheduler.NextIndex;
			var uid = scheduler.NodeGUID;
			if (!string.IsNullOrEmpty(scheduler.SchedulerId)) {
				var flow = new RunScheduleAction() {
					scheduleId = scheduler.SchedulerId,
					npcId = Npc.Id,
					NextIndex = nextIndex,
					NodeGUID = uid
				};
				flow.GetValue();
			} else {
                if (Npc.MoveItem != null) {
                    FSM.SendEvent("MOVE");
                }
            }
			OnCreated?.Invoke(Npc.Id, Owner);
			// objLoading is cleared here, or when the default load fails. Until then, a second
			// CreateObject call returns early.
			objLoading = false;
            if (GameConfig.PreLoadNPC) {
                if (loader != null) {
                    loader.OnCompele?.Invoke();
                }
            }

            //如果剛加入Culling，就先做最低限度的讀取動作
            //就是行為是不是可以被喚醒
			var currentIndex = Owner.GetComponent<CullingComponent>().CurrentLevelIndex;

			// A CurrentLevelIndex of int.MaxValue stops here.
			if (currentIndex == int.MaxValue) {
				return;
			}

			var currentValue = (int)CullingManager.GetValueByIndex(currentIndex);

			// When the current level's value lies between Closest and Near (Between with its third
			// argument true), PlayerEnter is raised. An NPC created already near the player then
			// gets the event a culling crossing would have sent.
			if (currentValue > 0) {
                var closest = (int)CullingManager.GetValueByLevel(CullingLevel.Closest);
                var near = (int)CullingManager.GetValueByLevel(CullingLevel.Near);
                if (currentValue.Between(closest, near, true)) {
                    PlayerEnter?.Invoke(Owner);
                }
            }
		}

		/// <summary>
		/// Adds one pair of state name and clip for each mapping entry that has a clip name. The
		/// name is resolved under NpcAnimationPath with .anim appended, and entries whose clip does
		/// not load are skipped.
		/// </summary>
		private void OverrideAnimation(AnimationMappingItem mapping, List<(string, AnimationClip)> list) {
      foreach (var item in mapping) {
				if (!item.Item2.IsNullOrEmpty()) {
					var path = GameConfig.NpcAnimationPath + item.Item2 + ".anim";
					var clip = Game.Resource.Load<AnimationClip>(path);
					if (clip == null)
						continue;
					list.Add((item.Item1, clip));
				}
			}
		}

		private void SetAvatarWeapon(AvatarComponent avatar) {
			if (Owner.HasComponent<CharacterData>()) {
				var data = Owner.GetComponent<CharacterData>();
				avatar.SetCharacterData(data.Character);
			}
		}

		/// <summary>
		/// Being async void, it runs synchronously up to the await, so callers continue before the
		/// fallback model arrives. On failure, objLoading is reset, so a later CreateObject can try
		/// again.
		/// </summary>
		private async void OnLoadDefault(string name) {
			if (Object != null)
				return;
			Logger.LogWarning(name + " load failed, Try to load default character !!");
			Task<GameObject> objTask = Game.Resource.LoadAsync<GameObject>(GameConfig.DefaultBaseModelPath);
			await objTask;
			if (objTask.Result != null) {
                OnLoadSucceed(GameConfig.DefaultBaseModelPath, objTask.Result);
			} else {
                OnLoadFailed(GameConfig.DefaultBaseModelPath);
				objLoading = false;
			}
		}

		private void OnLoadFailed(string name) {
			Logger.LogError(name + " load failed !!");
		}

        /// <summary>
        /// Pauses scheduling, then either removes the AvatarComponent or returns the bare object to
        /// the pool. It then drops the FSM, move, trigger and animation components and raises
        /// PlayerLeave and OnDestroy. Object, objLoading and FSM are reset so CreateObject can load
        /// again. Under PreLoadNPC the loader is unregistered, so a later CreateObject queues the
        /// NPC again.
        /// </summary>
        internal override void ObjectDestroy() {
            if (Object != null) {
                PauseScheduler();
                if (Owner.HasComponent<AvatarComponent>()) {
                    Owner.RemoveComponent<AvatarComponent>();
                } else {
                    ObjectPoolManager.Instance.ReturnObjectToPool(Object);
                }
                Owner.RemoveComponent<NPCStateMachine>();
                Owner.RemoveComponent<NpcMoveComponent>();
                Owner.RemoveComponent<TriggerEventCompoonent>();
                Owner.RemoveComponent<NpcAnimationComponent>();
                PlayerLeave?.Invoke(Owner);
                OnDestroy?.Invoke(Npc.Id, Owner);
                Object = null;
                objLoading = false;
                FSM = null;
                if (GameConfig.PreLoadNPC) {
                    Game.WorldPreLoader.UnRegistered(loader);
                    loader = null;
                }
            }
            
		}

	}
}
