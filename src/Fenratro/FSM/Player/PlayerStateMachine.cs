/*
 * Drives the player avatar: input callbacks are handed to the active PlayerState child, and the
 * results are applied to a Rigidbody each physics step. FixedUpdate probes for ground and water
 * and eases the run speed. It copies the state's horizontal velocity onto the body, then either
 * pins the body to the ground or adds extra gravity. Every 0.3 s a repeating poll picks the
 * nearest unobstructed, on-screen entity from the set kept by OnPlayerEnter/OnPlayerLeave and
 * drives the target UI. Pause and Resume switch input, polling and state events together. The
 * character's qinggong and neigong values set thrust time, jump limits and run clips, and a nested
 * SlopeDetection debounces slope contact.
 */
using Artemis;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Fenratro.Features;
using Fenratro.Features.Wearing;
using Fenratro.Utility;
using Fenratro.Controller;
using Fenratro.Events;
using BehaviourMachine;
using RootMotion.FinalIK;
using Fenratro.UI;
using Fenratro.Data;
using System.Linq;
using Ninject;
using Fenratro.Resource;
using HighlightingSystem;

namespace Fenratro.FSM.Player
{
    public class PlayerStateMachine : GameStateMachine, IPlayerInfo, Controller.IControllable
    {
        /// <summary>
        /// Event names for SendEvent; nameof makes each string equal to its identifier, so FALL is
        /// the string "FALL".
        /// </summary>
        public const string MOVE = nameof(MOVE);

        public const string FINISHED = nameof(FINISHED);
        public const string EMPTY = nameof(EMPTY);
        public const string STEAL = nameof(STEAL);
        public const string FALL = nameof(FALL);
        public const string JUMP = nameof(JUMP);
        public const string BRAKES = nameof(BRAKES);
        public const string SWIM = nameof(SWIM);
        public const string WATER = nameof(WATER);
        public const string EMPTY_FINISHED = nameof(EMPTY_FINISHED);
        /// <summary>
        /// Raised by OnPlayerFalled with the height it is given.
        /// </summary>
        public FloatEvent falled;

        private Character playerCharacter;

        #region Inject

        [Inject]
        public CharacterManager Character { private get; set; }

        [Inject]
        public IResourceProvider Resource { private get; set; }

        [Inject]
        public InputManager InputManager { private get; set; }

        #endregion Inject

        /// <summary>
        /// Can be assigned before Start; otherwise Start finds it by the "Player" tag, and all
        /// physics components are read from it.
        /// </summary>
        public GameObject Player { get; set; }
        /// <summary>
        /// Set in Start from Game.CameraController; GetForwardVector reads it, so that method needs
        /// Start to have run.
        /// </summary>
        private GameObject MainCamera { get; set; }

        /// <summary>
        /// Fetched from the player entity in Start; FixedUpdate, OnMove, Rotate and Pause write
        /// animation parameters to it.
        /// </summary>
        internal PlayerAnimationComponent animation;

        #region Component

        /// <summary>
        /// This and the other component fields are filled in Start only when Player is found;
        /// FixedUpdate and the Check methods use them without null checks.
        /// </summary>
        internal CapsuleCollider collider;

        internal Rigidbody target;

        internal GrounderFBBIK groundIK;
        internal FullBodyBipedIK bodyIK;
        internal Animator animator;

        #endregion Component

        [Header("Properties")]
        [DisplayName("旋轉速度")]
        [SerializeField]
        internal float rotateSpeed = 20f;                               // 玩家旋轉速度
        /// <summary>
        /// Eased each physics step toward forward1stSpeedMax, or toward forward2ndSpeedMax while
        /// thrust is consuming; it scales the animation Forward value and the jump height.
        /// </summary>
        [SerializeField]
        [DisplayName("目前速度")]
        internal float currentMoveSpeed = 5;                             // 目前速度
        [DisplayName("行走速度")]
        [SerializeField]
        internal float forwardWalkSpeed = 2.5f;                          // 行走速度
        /// <summary>
        /// Copied into forward1stSpeedMax on every AddSpeed press, so after the first press the
        /// first-stage target becomes 6.1 instead of 5.
        /// </summary>
        [SerializeField]
        [DisplayName("原始一段跑速")]
        internal float orignalForwardRunSpeed = 6.1f;                    // 原始的跑速
        [DisplayName("一段跑最大速度")]
        [SerializeField]
        internal float forward1stSpeedMax = 5;                           // 一段跑最大速度
        [SerializeField]
        [DisplayName("二段跑最大速度")]
        internal float forward2ndSpeedMax = 8;                           // 二段跑最大速度
        [SerializeField]
        internal float jumpMoveSpeed = 5;                                // 跳躍時的移動速度
        /// <summary>
        /// Written directly as vertical velocity in Jump, not applied as a force, after scaling by
        /// the speed-based modifier.
        /// </summary>
        [SerializeField]
        [DisplayName("跳躍力量")]
        internal float jumpForce = 300f;                                 // 跳躍力量
        /// <summary>
        /// Multiplies the whole current velocity at jump time; the y part is then overwritten.
        /// </summary>
        [SerializeField]
        [DisplayName("水平跳躍加成")]
        internal float horizontalJumpForce = 1f;                         // 水平跳躍加成
        /// <summary>
        /// Weights how far currentMoveSpeed differs from forward1stSpeedMax in the jump height
        /// modifier.
        /// </summary>
        [SerializeField]
        [DisplayName("垂直跳躍加成")]
        internal float verticalJumpForce = 0.3f;                         // 垂直跳躍加成
        [DisplayName("跳躍模式")]
        [SerializeField]
        internal ForceMode jumpForceMode;
        /// <summary>
        /// Multiplied by the body's height above the highest ground hit and subtracted from
        /// velocity each grounded step.
        /// </summary>
        [DisplayName("黏在地板上的力量")]
        [SerializeField]
        internal float downForce = 4f;                                   // 黏在地板上的力量
        [SerializeField]
        [DisplayName("跳躍前方限制")]
        internal float jumpForwardLimit = 0.2f;                          // 跳躍前方限制
        [SerializeField]
        [DisplayName("斜坡角度限制")]
        internal float slopeDegreeLimit = 60;                            // 斜坡角度限制
        /// <summary>
        /// While airborne or jumping, Physics.gravity times this factor is added as a force each
        /// step.
        /// </summary>
        [DisplayName("重力影響參數")]
        [SerializeField]
        internal float gravityFactor = 1.5f;
        [DisplayName("要播放煞車動作的速度")]
        [SerializeField]
        internal float brakesSpeed = 0.75f;
        /// <summary>
        /// Length of the downward ray in CheckSwim; no ground within this distance means swimming.
        /// </summary>
        [DisplayName("要游泳的水深")]
        [SerializeField]
        internal float swimWaterDepth = 0.8f;                            // 進入游泳狀態的水深條件

        [SerializeField]
        internal float forwardThreshold = 0.1f;                     // 前方閥值
        /// <summary>
        /// Length of the forward sphere cast in CheckForward.
        /// </summary>
        [SerializeField]
        internal float forwardRaycastDistance = 1f;                 // 前方射線距離
        /// <summary>
        /// Used only as the contact distance in CheckForwardResistenceVector; the forward cast
        /// itself uses the collider radius.
        /// </summary>
        [SerializeField]
        internal float forwardRaycastRadius = 0.5f;                 // 前方射線半徑
        /// <summary>
        /// Height above the body origin where the forward cast starts.
        /// </summary>
        [SerializeField]
        internal float forwardRaycastHeight = 1f;                   // 前方射線高度
        [SerializeField]
        internal float backward = .2f;
        /// <summary>
        /// Added to forwardRaycastRadius to give the distance at which forward hits start pushing
        /// back.
        /// </summary>
        [SerializeField]
        internal float forwardRadiusLimit = 0.05f;                  // 前方半徑限制
        [SerializeField]
        [Header("Forward Collision")]
        internal LayerMask forwardMask;                             // 前方碰撞過濾層
        /// <summary>
        /// CheckForward fills these buffers; only the first forwardHitCount entries are valid, and
        /// at most 10 hits are kept.
        /// </summary>
        internal int forwardHitCount;                               // 前方碰撞數
        internal Ray forwardRay;                                    // 前方射線
        internal RaycastHit[] forwardHit = new RaycastHit[10];      // 前方碰撞

        /// <summary>
        /// Sets both the start height of the ground cast and how far below the body the highest hit
        /// may lie while still counting as grounded.
        /// </summary>
        [SerializeField]
        internal float groundThreshold = 0.25f;                     // 地板閥值(p + c)
        [SerializeField]
        internal float groundRaycastDistance = 1f;                  // 地板射線距離
        [SerializeField]
        internal float groundRaycastRadius = 0.1f;                  // 地板射線半徑
        [SerializeField]
        [Header("Ground Collision")]
        internal LayerMask groundMask;                              // 地板碰撞過濾層
        /// <summary>
        /// CheckGround fills these; FirstHit and ClosetHit read only the first groundHitCount
        /// entries.
        /// </summary>
        internal int groundHitCount;                                // 地板碰撞數
        internal RaycastHit[] groundHit = new RaycastHit[10];       // 地板碰撞
        /// <summary>
        /// The direction stays down; CheckGround moves the origin each step, and CheckWater reuses
        /// that origin.
        /// </summary>
        internal Ray groundRay = new Ray() { direction = Vector3.down }; // 地板射線
        /// <summary>
        /// Awake replaces these four materials with code-built ones, so inspector values are
        /// discarded.
        /// </summary>
        [DisplayName("移動摩擦力")]
        [SerializeField]
        internal PhysicMaterial moveFriction;
        [DisplayName("Idle 摩擦力")]
        [SerializeField]
        internal PhysicMaterial idleFriction;
        [DisplayName("掉落摩擦力")]
        [SerializeField]
        internal PhysicMaterial fallFriction;
        /// <summary>
        /// Assigned to the collider in Pause so the paused body resists sliding.
        /// </summary>
        [DisplayName("暫停狀態機的摩擦力")]
        internal PhysicMaterial pauseFriction;

        [Header("Water Detection")]
        [SerializeField]
        internal LayerMask waterLayer;
        /// <summary>
        /// Filled by CheckWater with the water surface hit.
        /// </summary>
        internal RaycastHit waterHit;

        [Header("其他")]
        [DisplayName("衝刺")]
        [SerializeField]
        internal bool isThrust = false;
        [SerializeField]
        [DisplayName("自動前進")]
        internal bool isAutoRun = false;
        [SerializeField]
        [DisplayName("偷竊")]
        internal bool isSteal = false;
        [DisplayName("可進行互動的距離")]
        [SerializeField]
        private float actionDistance = 2.5f;
        [SerializeField]
        [DisplayName("螢幕內顯示可互動物件的誤差值")]
        private float screenOffset = 50;
        [DisplayName("提示藥草")]
        [SerializeField]
        internal bool isShowHerb = false;
        [SerializeField]
        [DisplayName("在地板上")]
        internal bool isGrounded;
        [SerializeField]
        [DisplayName("在水中")]
        internal bool isWater;
        [SerializeField]
        [DisplayName("在斜坡上")]
        internal bool isSlope { get { return slopeDetection.isDelaySlope; } }
        internal Vector3 slopeNormal { get { return slopeDetection.slopeNormal; } }
        /// <summary>
        /// Taken from this GameObject in Awake; OnQinggongNeigoneChange and Pause dereference it.
        /// </summary>
        internal Thrust thrust;

        //slopeDetection
        private SlopeDetection slopeDetection;

        //水波
        private WaterRipple waterRipple;

        #region Component

        private PositionComponent positionComponent;

        #endregion Component

        /// <summary>
        /// Found in Start with FindObjectOfType and may be missing, so each use is guarded by a
        /// Unity object truth check.
        /// </summary>
        public com.ootii.Input.UnityInputSource CameraInputSourse
        {
            get;
            private set;
        }

        /// <summary>
        /// 在碰撞內 y 值最高的碰撞點
        /// </summary>
        public RaycastHit FirstHit
        {
            get
            {
                // The search starts at y = float.MinValue so any real hit is higher. With hits at
                // y 0.2 and 0.5 it returns the 0.5 hit, and with no hits it returns this sentinel.
                RaycastHit hit = new RaycastHit
                {
                    point = Vector3.up * float.MinValue
                };
                for (int i = 0; i < groundHitCount; ++i)
                {
                    if (groundHit[i].point.y > hit.point.y)
                    {
                        hit = groundHit[i];
                    }
                }
                return hit;
            }
        }

        /// <summary>
        /// Picks the ground hit with the smallest cast distance; with no hits it returns a default
        /// hit whose distance is float.MaxValue.
        /// </summary>
        public RaycastHit ClosetHit
        {
            get
            {
                RaycastHit hit = new RaycastHit()
                {
                    distance = float.MaxValue
                };

                for (int i = 0; i < groundHitCount; ++i)
                {
                    if (groundHit[i].distance < hit.distance)
                    {
                        hit = groundHit[i];
                    }
                }

                return hit;
            }
        }

        /// <summary>
        /// Set in OnEnableState; while it is null, FixedUpdate stops after syncing the position
        /// component.
        /// </summary>
        private PlayerState currentState;

        [HideInInspector]
        public Vector3 Forward
        {
            get
            {
                // Logs and returns a zero vector instead of throwing when Player has not been
                // resolved.
                if (Player == null)
                {
                    Logger.LogError($"Get player forward fail!");
                    return Vector3.zero;
                }
                else
                {
                    return Player.transform.forward;
                }
            }
        }

        [HideInInspector]
        public string Id
        {
            // The same tag key that Initialize uses to look up the player character.
            get { return GameConfig.PlayerTag; }
        }

        [HideInInspector]
        public string Name
        {
            // A fixed display string, independent of the player's position.
            get { return "現在位置"; }
        }

        [HideInInspector]
        public Vector3 Position
        {
            get
            {
                if (Player == null)
                {
                    Logger.LogError($"Get player position fail!");
                    return Vector3.zero;
                }
                else
                {
                    return Player.transform.position;
                }
            }
        }

        /// <summary>
        /// Filled by OnPlayerEnter and drained by OnPlayerLeave and by FindNearestEntity when an
        /// entity throws a NullReferenceException; Start replaces it with an empty set.
        /// </summary>
        internal HashSet<Artemis.Entity> NearEntities { get; private set; } = new HashSet<Artemis.Entity>();

        /// <summary>
        /// The current UI target, chosen by FindNearestEntity and cleared when the UI is hidden, on
        /// Pause, or when that entity leaves.
        /// </summary>
        internal Artemis.Entity NearestEntity { get; private set; }

        private UITargetEntity ui;

        /// <summary>
        /// True when NearestEntity is within actionDistance; recomputed on every poll.
        /// </summary>
        internal bool isCloseEntity { get; private set; } = false;

        private Fenratro.Utility.LogTimer findEntityTimer;
        private Coroutine findEntityCoroutine;
        /// <summary>
        /// Limits the "steal too far" hint to one per 3 s.
        /// </summary>
        private bool stealHintDelay = false;

        private bool IsShowHerb
        {
            get { return isShowHerb; }
            // Keeps the flag and the main camera's HighlightingRenderer in step; the renderer is
            // left alone when the camera has none.
            set
            {
                isShowHerb = value;
                if (Camera.main.GetComponent<HighlightingRenderer>() != null)
                {
                    Camera.main.GetComponent<HighlightingRenderer>().enabled = value;
                }
            }
        }

        /// <summary>
        /// Builds the friction materials in code. Move and Fall have zero friction and bounce with
        /// Minimum combine, so the other collider cannot raise them. Idle uses friction 1 and Pause
        /// uses 100 to hold the body still.
        /// </summary>
        private void Awake()
        {
            idleFriction = new PhysicMaterial
            {
                name = "Idle",
                dynamicFriction = 1f,
                staticFriction = 1f
            };
            moveFriction = new PhysicMaterial
            {
                name = "Move",
                dynamicFriction = 0f,
                staticFriction = 0f,
                frictionCombine = PhysicMaterialCombine.Minimum,
                bounciness = 0f,
                bounceCombine = PhysicMaterialCombine.Minimum
            };
            fallFriction = new PhysicMaterial()
            {
                name = "Fall",
                dynamicFriction = 0f,
                staticFriction = 0f,
                frictionCombine = PhysicMaterialCombine.Minimum,
                bounciness = 0f,
                bounceCombine = PhysicMaterialCombine.Minimum
            };
            pauseFriction = new PhysicMaterial
            {
                name = "Pause",
                dynamicFriction = 100f,
                staticFriction = 100f
            };

            thrust = GetComponent<Thrust>();
        }

        /// <summary>
        /// Unsubscribes from the previous character before subscribing again, so repeated calls
        /// keep a single handler. It then runs the handler once to apply the current values.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            if (playerCharacter != null)
            {
                playerCharacter.PropertyChanged -= OnPropChange;
            }

            playerCharacter = Character[GameConfig.PlayerTag];
            playerCharacter.PropertyChanged += OnPropChange;

            OnPropChange(playerCharacter, null);
        }

        private void OnPropChange(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Ignores which property changed and recomputes from both values on every
            // notification.
            int qinggong = playerCharacter.Data[CharacterProperty.Qinggong].Value;
            int neigong = playerCharacter.Data[CharacterProperty.Neigong].Value;


            OnQinggongNeigoneChange(qinggong, neigong);
        }

        private void OnQinggongNeigoneChange(int qinggong, int neigong)
        {
            // A qinggong of 70 or more turns on the thrust ground-layer change and, below,
            // switches to the alternative run clips.
            thrust.changeGroundLayer = qinggong >= 70;

            // Thrust duration grows linearly with neigong; for example, neigong 50 gives 3 + 8.5 =
            // 11.5.
            thrust.SetMaxTime(3 + neigong * 0.17f);

            var bully = LoadRunClips("ml_run002", "ml_run002TurnRight001", "ml_run002TurnLeft001");

            if (qinggong >= 70)
            {
                bully = LoadRunClips("ml_run003", "ml_run003TurnRight001", "ml_run003TurnLeft001");
            }

            // Replaces the clips behind the ml_run002 state names, so the animator states keep
            // their names while the motion changes.
            animation.OverrideAnimaiton((PlayerAnimationComponent.State.ml_run002.ToString(), bully.s),
                    (PlayerAnimationComponent.State.ml_run002TurnRight001.ToString(), bully.r),
                    (PlayerAnimationComponent.State.ml_run002TurnLeft001.ToString(), bully.l));

            (AnimationClip s, AnimationClip r, AnimationClip l) LoadRunClips(string sprint, string turnRight, string turnLeft)
            {
                return (Resource.Load<AnimationClip>(GameConfig.NpcAnimationPath + sprint + ".anim"),
                        Resource.Load<AnimationClip>(GameConfig.NpcAnimationPath + turnRight + ".anim"),
                        Resource.Load<AnimationClip>(GameConfig.NpcAnimationPath + turnLeft + ".anim"));
            }
        }

        private void Start()
        {
            // Replaces any set built by field initialization, so entities added before Start are
            // dropped.
            NearEntities = new HashSet<Artemis.Entity>();

            MainCamera = Game.CameraController.Camera.gameObject;

            ui = Game.UI.Open<UITargetEntity>();

            Artemis.Entity player = Game.EntityManager.GetPlayerEntity();

            animation = player.GetComponent<PlayerAnimationComponent>();
            positionComponent = player.GetComponent<PositionComponent>();

            if (Player == null)
            {
                Player = GameObject.FindGameObjectWithTag("Player");
            }

            if (Player != null)
            {
                groundIK = Player.GetComponentInChildren<GrounderFBBIK>();
                bodyIK = Player.GetComponentInChildren<FullBodyBipedIK>();
                collider = Player.GetComponent<CapsuleCollider>();
                animator = Player.GetComponentInChildren<Animator>();
                target = Player.GetComponent<Rigidbody>();
                waterRipple = Player.GetComponent<WaterRipple>();

                // Added at runtime to the capsule's object so its collision callbacks receive the
                // capsule's contacts; its limit is set from slopeDegreeLimit, 60, replacing its
                // own default of 45.
                slopeDetection = collider.gameObject.AddComponent<SlopeDetection>();
                slopeDetection.slopeLimit = slopeDegreeLimit;

                groundIK.enabled = bodyIK.enabled = Game.Setting.Graphics.PlayerIK;

                // Advances the state machine out of its initial state before the saved transform
                // is restored.
                SendEvent(FINISHED);

                // A zero vector is treated as "no saved position"; otherwise both position and yaw
                // are restored.
                if (Game.PlayData.PlayerPostioion != Vector3.zero)
                {
                    Player.transform.position = Game.PlayData.PlayerPostioion;
                    Player.transform.eulerAngles = new Vector3(0f, Game.PlayData.PlayerDirection, 0f);
                }
            }

            CameraInputSourse = FindObjectOfType<com.ootii.Input.UnityInputSource>();

            // 找附近Entity
            InvokeRepeating(nameof(FindNearestEntity), 0.3f, 0.3f);
        }

        /// <summary>
        /// Order matters here: ground and water probes, then speed easing, then the state's
        /// horizontal velocity, and finally down force or gravity. The position component is synced
        /// at both ends, so entity data matches the body before and after the velocity changes.
        /// </summary>
        private void FixedUpdate()
        {
            if (positionComponent != null)
            {
                positionComponent.Position = target.position;
                positionComponent.Forward = target.transform.forward;
            }

            if (currentState == null) { return; }

            isGrounded = CheckGround();
            // CheckWater reuses the ray origin that CheckGround just set, so it must run after it.
            isWater = CheckWater();

            animation.Grounded = isGrounded;
            if (waterRipple != null)
            {
                waterRipple.isGround = isGrounded;
            }
            animation.AirHeight = currentState.AirHeight;
            animation.Upside = target.velocity.y;

            // Speed is not eased in airborne states, so a jump keeps its take-off speed. With a
            // factor of 0.1, easing from 5 toward 8 gives 5.3 on the first step.
            if (!(currentState is Fall) && !(currentState is Jump) && !(currentState is BeginJump))
            {
                currentMoveSpeed = Mathf.Lerp(currentMoveSpeed,
                                            thrust.status == Thrust.Status.Consume ? forward2ndSpeedMax : forward1stSpeedMax,
                                            0.1f);
            }

            // Only x and z come from the state; y keeps the physics result so gravity and jumps
            // carry over.
            Vector3 velocity = target.velocity;
            velocity.x = currentState.velocity.x;
            velocity.z = currentState.velocity.z;
            target.velocity = velocity;

            // Fall 強迫 Jump 狀態也不能加下落力
            if (isGrounded && !(enabledState is Jump))
            {
                // down force 的計算位置參考腳底射線地形疊合點
                float delta = target.position.y - FirstHit.point.y;
                // Pulls the body toward the highest ground hit. With downForce 4 and the body 0.1
                // above it, 0.4 is removed from velocity this step; a ground point above the body
                // gives a negative delta and an upward push.
                target.velocity += Vector3.down * downForce * delta;
            }
            else
            {
                // Applied only when not grounded or while the Jump state is enabled.
                target.AddForce(Physics.gravity * gravityFactor);
            }

            if (positionComponent != null)
            {
                positionComponent.Position = target.position;
                positionComponent.Forward = target.transform.forward;
            }
        }

        private void OnApplicationQuit()
        {
            CancelInvoke();
            ui?.Close();
        }

        private void FindNearestEntity()
        {
            // While an EmptyState or SchedulerMove is enabled, the poll returns early and leaves
            // the current UI target and closeness unchanged.
            if (enabledState is EmptyState || enabledState is SchedulerMove ||
                enabledState.GetType() == typeof(EmptyState) || enabledState.GetType() == typeof(SchedulerMove))
            {
                return;
            }

            isCloseEntity = false;

            if (NearEntities.Count > 0)
            {
                Artemis.Entity nearestEntity = null;
                float distance = float.MaxValue;

                // Iterates a copy so that entities can be removed from the set inside the loop.
                foreach (var entity in NearEntities.ToList())
                {
                    try
                    {
                        var targetComponent = entity.GetComponent<TargetComponent>();

                        var heading = targetComponent.Position - Player.transform.position;
                        float dist = heading.magnitude;

                        if (dist < distance)
                        {
                            // 射線檢查，確認沒有擋住
                            Ray ray = new Ray(Player.transform.position + Vector3.up * GameConfig.NpcCapsuleHeight, heading);
                            // Casts from capsule height toward the entity over the exact distance.
                            // A hit on a transform not positioned exactly at the target counts as
                            // blocked, and the entity is skipped.
                            if (Physics.Raycast(ray, out RaycastHit hit, dist, (int)forwardMask)
                                && !hit.transform.position.Equals(targetComponent.Position))
                            {
                                continue;
                            }

                            Vector3 point = Camera.main.WorldToScreenPoint(targetComponent.TopPoint);
                            // The rectangle starts at -screenOffset and has size screen +
                            // screenOffset, so it spans x from -50 to Screen.width and y from -50
                            // to Screen.height.
                            Rect screen = new Rect(-screenOffset, -screenOffset, Screen.width + screenOffset, Screen.height + screenOffset);

                            if (screen.Contains(point))
                            {
                                distance = dist;
                                nearestEntity = entity;
                            }
                        }
                    }
                    catch (NullReferenceException e)
                    {
                        NearEntities.Remove(entity);
                        Logger.LogError($"移除有問題的Entity. 詳細訊息:{e}");
                    }
                    catch (Exception e)
                    {
                        Logger.LogError($"不明原因，附近有Entity壞掉，詳細訊息: {e}");
                    }
                }

                if (nearestEntity != null)
                {
                    // The UI is reshown only when the target changes, but the close flag is pushed
                    // to it on every poll.
                    if (nearestEntity != NearestEntity)
                    {
                        NearestEntity = nearestEntity;
                        var difficulty = Game.PlayData.Difficulty;
                        ui.Show(NearestEntity, difficulty);
                    }

                    if (distance < actionDistance)
                    {
                        isCloseEntity = true;
                    }
                    else
                    {
                        isCloseEntity = false;
                    }

                    ui.OnEntityClose(isCloseEntity);

                    return;
                }
            }

            // Reached when the set is empty or no entity passed the checks.
            ui.Hide();

            NearestEntity = null;
        }

        internal void OnPlayerFalled(float height)
        {
            falled?.Invoke(height);
        }

        public void OnPlayerEnter(Artemis.Entity e)
        {
            NearEntities.Add(e);
        }

        public void OnPlayerLeave(Artemis.Entity e)
        {
            // Hides the UI only when the leaving entity is the current target.
            if (e == NearestEntity)
            {
                ui.Hide();

                NearestEntity = null;
            }

            NearEntities.Remove(e);
        }

        public void OnDrawGizmos()
        {
        }

        /// <summary>
        /// Pops this controller from input and stops the entity poll. It sends FINISHED then EMPTY
        /// to move the machine into its empty state, zeroes animation and velocity, applies the
        /// high-friction material and switches to UI mode.
        /// </summary>
        public void Pause()
        {
            Game.Input.Pop(this);
            CancelInvoke();

            NearestEntity = null;
            isThrust = false;
            thrust.enabled = false;
            IsShowHerb = false;
            ui.Hide();

            SendEvent(FINISHED);
            SendEvent(EMPTY);

            animation.Turn = 0f;
            animation.Forward = 0f;

            target.velocity = Vector3.zero;
            collider.material = pauseFriction;
            if (CameraInputSourse)
            {
                CameraInputSourse.RightJoyStickMove = Vector2.zero;
            }

            if (!InputManager.UIMode)
            {
                InputManager.UIMode = true;
            }
        }

        /// <summary>
        /// Reverses Pause: sends EMPTY_FINISHED, restarts the 0.3 s poll and pushes input. For 1 s
        /// the resuming flag makes key callbacks return early; OnMove is not blocked.
        /// </summary>
        public void Resume()
        {
            SendEvent(EMPTY_FINISHED);
            InvokeRepeating(nameof(FindNearestEntity), 0.3f, 0.3f);

            Game.Input.Push(this);
            if (CameraInputSourse)
            {
                CameraInputSourse.RightJoyStickMove = Vector2.zero;
            }

            var avatarComp = Game.EntityManager.GetPlayerEntity().GetComponent<AvatarComponent>();
            avatarComp.SetIK(Game.Setting.Graphics.PlayerIK);
            avatarComp.SetDynaminBone(true);

            thrust.enabled = true;
            resuming = true;
            StartCoroutine(WaitAndResume(1, () => resuming = false));
        }

        IEnumerator WaitAndResume(float sec, Action action)
        {
            yield return new WaitForSeconds(sec);
            action?.Invoke();
        }

        protected override void OnEnableState(InternalStateBehaviour childState)
        {
            base.OnEnableState(childState);
            // currentState becomes null when the enabled child is not a PlayerState.
            currentState = childState as PlayerState;
        }

        public void OnKeyUp(InputEventArgs e)
        {
            if (resuming) { return; }
            if (isSteal)
            {
                // The release is consumed while stealing, and the flag is cleared 0.1 s later.
                new Timer(0.1f, () => isSteal = false).Start();
                return;
            }

            // Assumes a state is active; a null currentState throws here.
            currentState.OnKeyUp(e);
            switch (e.Key)
            {
                case Key.AddSpeed:
                    isThrust = false;
                    break;

                case Key.ShowHerb:
                    IsShowHerb = false;
                    break;

                case Key.LT:
                case Key.RT:
                    if (CameraInputSourse)
                    {
                        CameraInputSourse.LTRTValue = 0f;
                    }
                    break;

                case Key.Steal:
                    isSteal = false;
                    break;
            }
        }

        private bool resuming = false;

        public void OnKeyDown(InputEventArgs e)
        {
            if (resuming) { return; }

            if (isSteal)
            {
                new Timer(0.1f, () => isSteal = false).Start();
                return;
            }

            // screenshot start
            if (e.Key == Key.ScreenShot)
            {
                // The file goes under the parent of the data folder, with the counter padded to
                // four digits, so 7 becomes "0007". The loop skips numbers that already have
                // files.
                var fileName = Path.GetDirectoryName(Application.dataPath) + "/" + string.Format(GameConfig.ScreenShotPath, GameConfig.ScreenShotCount.ToString("0000"));
                string directoryPath = Path.GetDirectoryName(fileName);
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                while (File.Exists(fileName))
                {
                    GameConfig.ScreenShotCount++;
                    fileName = Path.GetDirectoryName(Application.dataPath) + "/" + string.Format(GameConfig.ScreenShotPath, GameConfig.ScreenShotCount.ToString("0000"));
                }

                ScreenCapture.CaptureScreenshot(fileName);
                GameConfig.ScreenShotCount++;
            }
            // screenshot end

            currentState.OnKeyDown(e);

            switch (e.Key)
            {
                case Key.AddSpeed:
                    isThrust = true;
                    // Restores the first-stage maximum to the original run speed.
                    forward1stSpeedMax = orignalForwardRunSpeed;
                    break;

                case Key.AutoRun:
                    isAutoRun = true;
                    break;

                case Key.Confrim:
                    if (NearestEntity != null && isCloseEntity && Game.UI.Get<UITargetEntity>() != null)
                    {
                        // 執行
                        Game.UI.Get<UITargetEntity>().ExecuteAction();
                        // Marks the player busy for 1 s after an action, which makes Steal presses
                        // return early.
                        isBuzy = true;
                        new Timer(1f, () =>
                        {
                            BuzyReset();
                        }).Start();
                    }
                    break;

                case Key.ShowHerb:
                    IsShowHerb = true;
                    break;

                case Key.System:
                    Game.UI.Open<UISystem>();
                    break;

                case Key.ShowCursor:
                    InputManager.UIMode = !InputManager.UIMode;
                    break;

                case Key.Ambush:
                    if (NearestEntity != null)
                    {
                        if (!isCloseEntity)
                        {
                            // Returns from the whole method, so CameraControl is skipped for this
                            // press.
                            return;
                        }

                        Game.Event.Send(new AmbushEventArgs { TargetEntity = NearestEntity });
                    }
                    break;

                case Key.Steal:
                    if (NearestEntity != null)
                    {
                        if (isBuzy)
                        {
                            return;
                        }

                        if (!isCloseEntity)
                        {
                            // A steal out of range shows a hint at most once every 3 s and does
                            // not start the steal.
                            if (!stealHintDelay)
                            {
                                stealHintDelay = true;
                                Game.Event.Send(new HintEventArgs { Type = HintType.StealTooFar });
                                new Timer(3f, () => stealHintDelay = false).Start();
                            }
                            return;
                        }

                        isSteal = true;

                        // Sent through the global PlayerFSM rather than this instance's SendEvent.
                        Game.PlayerFSM.SendEvent(STEAL);
                    }
                    break;
            }

            CameraControl(e);
        }

        public void OnKeyHeld(InputEventArgs e)
        {
            if (resuming) { return; }

            CameraControl(e);
        }

        public void OnMove(Vector2 direction)
        {
            // Real stick input cancels auto-run and leaves UI mode; zero input while auto-running
            // becomes (0, 1).
            if (direction != Vector2.zero)
            {
                isAutoRun = false;
                if (InputManager.UIMode)
                {
                    InputManager.UIMode = false;
                }
            }
            else if (isAutoRun)
            {
                // 如果沒有移動方向，需要給自動前進的訊號
                direction.y = 1;
            }

            // Full stick input at speed 5 gives an animation Forward of 5.
            animation.Forward = direction.magnitude * currentMoveSpeed;

            currentState?.OnMove(direction);
        }

        public void OnRightStickMove(Vector2 direction)
        {
            if (CameraInputSourse)
            {
                CameraInputSourse.RightJoyStickMove = (direction);
            }
        }

        public void OnMouseControl(bool isControl)
        {
        }

        private void CameraControl(InputEventArgs e)
        {
            // LT sets the camera LT/RT value to +0.1 and RT sets it to -0.1. Mouse events are
            // ignored, and key release resets the value to 0 in OnKeyUp.
            if (CameraInputSourse && e.Type != InputType.Mouse)
            {
                float change = 0f;
                switch (e.Key)
                {
                    case Key.LT:
                        change = 0.1f;
                        break;

                    case Key.RT:
                        change = -0.1f;
                        break;
                }

                if (change != 0f)
                {
                    CameraInputSourse.LTRTValue = change;
                }
            }
        }

        private bool isBuzy = false;

        private void BuzyReset()
        {
            isBuzy = false;
            Logger.Log($"Set isBuzy {isBuzy}");
        }

        /// <summary>
        /// Flattens the camera forward onto the ground plane and normalizes it before scaling by
        /// input.y, then adds the camera right vector scaled by input.x. Input (0, 1) gives a unit
        /// horizontal forward vector.
        /// </summary>
        internal Vector3 GetForwardVector(Vector2 input)
        {
            Vector3 forwardVector = MainCamera.transform.forward;
            forwardVector = Vector3.ProjectOnPlane(forwardVector, Vector3.up);
            forwardVector = forwardVector.normalized * input.y;
            forwardVector += MainCamera.transform.right * input.x;
            return forwardVector;
        }

        /// <summary>
        /// Clears run flags and animation speed, and returns to UI mode so the cursor is available.
        /// </summary>
        internal void StopMoving()
        {
            isAutoRun = false;
            isThrust = false;
            animation.Forward = 0f;
            currentState?.velocity.Set(0f, 0f, 0f);
            if (CameraInputSourse)
            {
                CameraInputSourse.RightJoyStickMove = Vector2.zero;
            }

            if (!InputManager.UIMode)
            {
                InputManager.UIMode = true;
            }
        }

        internal void Rotate(Vector3 vector)
        {
            // The turn per step is fixedDeltaTime × angle × rotateSpeed, so a 90° gap with a 0.02
            // step turns 36°. The sign of the dot product with the player's right vector picks the
            // direction.
            float angle = Vector3.Angle(Player.transform.forward, vector);
            float deltaTurn = Time.fixedDeltaTime * angle * rotateSpeed;
            float cross = Vector3.Dot(Player.transform.right, vector);
            if (cross > 0f)
            {
                animation.Turn = Mathf.LerpAngle(animation.Turn, deltaTurn, Time.fixedDeltaTime * rotateSpeed);
                Player.transform.Rotate(Vector3.up, deltaTurn);
            }
            else
            {
                animation.Turn = Mathf.LerpAngle(animation.Turn, -deltaTurn, Time.fixedDeltaTime * rotateSpeed);
                Player.transform.Rotate(Vector3.up, -deltaTurn);
            }
        }

        public void FaceTo(Vector3 pos)
        {
            // Drops the height difference so only yaw changes.
            Vector3 direction = pos - target.transform.position;
            direction.y = 0;
            target.transform.forward = direction.normalized;
        }

        public void FaceTo(Artemis.Entity entity)
        {
            // Does nothing when the entity or its PositionComponent is missing.
            if (entity == null) { return; }
            var position = entity.GetComponent<PositionComponent>();
            if (position == null) { return; }
            Vector3 direction = position.Position - target.position;
            direction.y = 0;
            target.transform.forward = direction.normalized;
        }

        /// <summary>
        /// Counts Jump calls and is compared against the qinggong-based limit.
        /// </summary>
        public int jumpCount;

        internal void Jump()
        {
            var qinggong = playerCharacter.Data[CharacterProperty.Qinggong].Value;
            // Integer division gives 1 jump below qinggong 100 and 2 at 100–199; a
            // fm_jumpcount_limit formula replaces this when present.
            var maxJumpCount = 1 + qinggong / 100;
            if (Game.Data.Get<FormulaItem>("fm_jumpcount_limit") is FormulaItem fjc)
            {
                maxJumpCount = fjc.EvaluateToInt(("Qinggong", qinggong));
            }

            // The counter is raised even when the jump is refused.
            jumpCount++;
            if (jumpCount > maxJumpCount) { return; }

            // qinggong 限制在 50-100 之間
            int grade = Mathf.Clamp(qinggong, 50, 100) - 50;
            if (Game.Data.Get<FormulaItem>("fm_jumpforce") is FormulaItem fjf)
            {
                grade = fjf.EvaluateToInt(("Qinggong", qinggong));
            }
            float increase = 1 + grade * 0.2f * 0.02f;

            // 垂直方向
            float moveModify = 1 + (currentMoveSpeed / forward1stSpeedMax - 1) * verticalJumpForce * increase;

            Vector3 vel = target.velocity;
            vel *= horizontalJumpForce * increase;
            vel.y = jumpForce * moveModify;

            target.velocity = vel;
            SendEvent(JUMP);
        }

        internal void Fall()
        {
            SendEvent(FALL);
        }

        internal bool Check()
        {
            // Tests a sphere of collider radius resting at the body origin against groundMask,
            // ignoring triggers.
            return Physics.CheckSphere(target.position + Vector3.up * (collider.radius), collider.radius, groundMask.value, QueryTriggerInteraction.Ignore);
        }

        /// <summary>
        /// 檢查地板
        /// </summary>
        /// <returns>Ground or Not</returns>
        internal bool CheckGround()
        {
            // The cast starts rayLength above the body and travels twice that, so it reaches as
            // far below as it starts above. Grounded means the highest hit is no more than
            // groundThreshold below the body origin.
            float rayLength = groundThreshold + collider.radius;
            groundRay.origin = target.position + Vector3.up * rayLength;
            groundHitCount = Physics.SphereCastNonAlloc(groundRay, groundRaycastRadius, groundHit, rayLength * 2f, groundMask, QueryTriggerInteraction.Ignore);
            if (groundHitCount > 0)
            {
                return FirstHit.point.y - target.position.y > (-groundThreshold);
            }

            return false;
        }

        /// <summary>
        /// 檢查是否踩在水上
        /// </summary>
        /// <returns></returns>
        internal bool CheckWater()
        {
            // Uses the water layer with the ground ray's current origin, so it depends on
            // CheckGround running first in the same step.
            float rayLength = groundThreshold + collider.radius;
            return Physics.SphereCast(groundRay, groundRaycastRadius, out waterHit, rayLength * 2f, waterLayer.value, QueryTriggerInteraction.Ignore);
        }

        /// <summary>
        /// 檢查是否下水
        /// </summary>
        /// <returns></returns>
        internal bool CheckSwim()
        {
            // True when no ground lies within swimWaterDepth straight below the body origin.
            return Physics.Raycast(target.position, Vector3.down, swimWaterDepth, groundMask, QueryTriggerInteraction.Ignore) == false;
        }

        /// <summary>
        /// 檢查前方碰撞
        /// </summary>
        /// <returns>撞到與否</returns>
        internal bool CheckForward()
        {
            // Casts a sphere of collider radius forward from forwardRaycastHeight against
            // groundMask and stores the hits for CheckForwardResistenceVector.
            forwardRay.origin = target.position + Vector3.up * forwardRaycastHeight;
            forwardRay.direction = target.transform.forward;
            forwardHitCount = Physics.SphereCastNonAlloc(forwardRay, collider.radius, forwardHit, forwardRaycastDistance, groundMask.value, QueryTriggerInteraction.Ignore);
            return forwardHitCount > 0;
        }

        internal Vector3 CheckForwardResistenceVector(Vector3 dir, float speed = 0f)
        {
            return CheckForwardResistenceVector(target.position, dir, speed);
        }

        /// <summary>
        /// Works on the hits from the last CheckForward. Each hit nearer than forwardRaycastRadius
        /// + forwardRadiusLimit (0.55) adds its flattened normal scaled by the overlap, so a hit
        /// 0.35 away adds 0.2 × normal. The hit's height is set to the body's y, not pos.y.
        /// </summary>
        internal Vector3 CheckForwardResistenceVector(Vector3 pos, Vector3 dir, float speed = 0f)
        {
            Vector3 res = Vector3.zero;

            for (int i = 0; i < forwardHitCount; i++)
            {
                var hit = forwardHit[i];
                Vector3 p = hit.point;
                p.y = target.position.y;
                float distance = Vector3.Distance(p, pos);

                float length = forwardRaycastRadius + forwardRadiusLimit;
                if (distance < length)
                {
                    Vector3 normal = hit.normal;
                    normal.y = 0f;
                    res += normal.normalized * (length - distance);
                }
            }

            return res;
        }

        /// <summary>
        /// Tracks each touching collider and whether all of its contacts are steeper than
        /// slopeLimit. isSlope is true when every tracked collider is steep. isDelaySlope becomes
        /// true only after isSlope has stayed true past thresholdTime, but follows a change back to
        /// false immediately.
        /// </summary>
        public class SlopeDetection : MonoBehaviour
        {
            public event Action<bool> SlopeChangeEvent;

            /// <summary>
            /// Compared in degrees against the angle between each contact normal and world up.
            /// </summary>
            public float slopeLimit = 45;

            [SerializeField]
            internal bool isSlope;
            [SerializeField]
            internal bool isDelaySlope;
            [SerializeField]
            internal Vector3 slopeNormal;

            public float thresholdTime = 0.5f;
            private float timer = 0;

            /// <summary>
            /// Maps each touching collider to whether it is fully steep.
            /// </summary>
            private Dictionary<Collider, bool> collided = new Dictionary<Collider, bool>();

            private void OnCollisionEnter(Collision collision)
            {
                if (collided.ContainsKey(collision.collider))
                {
                    return;
                }

                // New colliders start as not steep until OnCollisionStay evaluates them; duplicate
                // enters are ignored.
                collided.Add(collision.collider, false);
            }

            private void OnCollisionStay(Collision collision)
            {
                bool temp = CheckSlope(collision);
                collided[collision.collider] = temp;

                CheckAllSlope();
            }

            private void OnCollisionExit(Collision collision)
            {
                collided.Remove(collision.collider);

                // When the last collider leaves, SlopeChangeEvent(false) is raised directly and
                // CheckAllSlope is skipped.
                if (collided.Count == 0)
                {
                    SlopeChangeEvent?.Invoke(false);
                    return;
                }

                CheckAllSlope();
            }

            private bool CheckSlope(Collision collision)
            {
                int count = 0;
                // Adds every steep contact normal into slopeNormal, so it sums across all
                // colliders seen this step.
                for (int i = 0; i < collision.contacts.Length; i++)
                {
                    if (Vector3.Angle(Vector3.up, collision.contacts[i].normal) > slopeLimit)
                    {
                        slopeNormal += collision.contacts[i].normal;
                        count++;
                    }
                }

                // True only when every contact is steep; a collision with no contacts also yields
                // true, since 0 == 0.
                return count == collision.contacts.Length;
            }

            private void CheckAllSlope()
            {
                int count = 0;
                foreach (var c in collided)
                {
                    // Destroyed colliders are not counted as steep but still add to
                    // collided.Count, so they make the overall result false.
                    if (c.Key == null) { continue; }
                    if (c.Value)
                    {
                        count++;
                    }
                }

                bool temp = count == collided.Count;

                if (temp != isSlope)
                {
                    isSlope = temp;
                }
            }

            private void FixedUpdate()
            {
                // The sum gathered from the collision callbacks is normalized here and zeroed at
                // the end of this method, so each step starts a fresh sum.
                slopeNormal.Normalize();

                if (isSlope != isDelaySlope)
                {
                    if (isSlope)
                    {
                        // With a 0.5 s threshold and 0.02 s steps, the delayed flag turns on after
                        // about 26 consecutive steep steps; any flat step resets the timer.
                        timer += Time.fixedDeltaTime;

                        if (timer > thresholdTime)
                        {
                            isDelaySlope = isSlope;
                            timer = 0;
                            SlopeChangeEvent?.Invoke(isDelaySlope);
                        }
                    }
                    else
                    {
                        isDelaySlope = isSlope;
                        timer = 0;
                        SlopeChangeEvent?.Invoke(isDelaySlope);
                    }
                }

                slopeNormal = Vector3.zero;
            }
        }

        public enum MoveType
        {
            Walk,
            Run,
            Sprint
        }
    }
}
