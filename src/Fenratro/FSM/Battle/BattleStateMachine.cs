/*
 * Runs a battle as a state machine layered on the scene. Start resolves a BattleController from
 * the injection kernel and wires its events to script globals, talk and unit-creation transitions,
 * area decals and camera moves, then opens the battle UI, whose callbacks become FSM events such
 * as MOVE, USE_ITEM and FINISHED. OnEnable points the camera at a battle anchor and zoom range,
 * saving the old values in a tuple that OnDisable restores before it destroys unit objects and
 * disposes buffers and the controller. CreateBattleUnits turns create infos into entities with
 * models, AI, ground-snapped positions and HP widgets, and OnDestroy puts back each character's
 * saved weapon mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BehaviourMachine;
using DG.Tweening;
using Fenratro;
using Fenratro.Battle;
using Fenratro.Components;
using Fenratro.Data;
using static Fenratro.Data.Formula;
using Fenratro.Events;
using Fenratro.Features;
using Fenratro.Features.Wearing;
using Fenratro.Flow.Battle;
using Fenratro.Resource;
using Fenratro.UI;
using Fenratro.UI.Battle;
using Fenratro.Utility;
using MoonSharp.Interpreter;
using ThreeEyedGames;
using UnityEngine;
using UnityEngine.AI;
using Logger = Fenratro.Logger;
using Object = UnityEngine.Object;
using Ninject;
using Ninject.Parameters;

namespace Fenratro.FSM.Battle
{
    /// <summary>
    /// Battle-specific GameStateMachine; its states read shared battle data through this instance
    /// and move between states only by the event names declared below.
    /// </summary>
    public class BattleStateMachine : GameStateMachine
    {
        public BattleConfig Config { get; set; } = new BattleConfig();

        /// <summary>
        /// Event names passed to SendEvent; state transitions in the blackboard are matched against
        /// these strings.
        /// </summary>
        public const string FINISHED = "FINISHED";
        public const string FORCE_FINISH = "FORCE_FINISH";
        public const string MOVE = "MOVE";
        public const string ATTACK = "ATTACK";
        public const string AI_USE_ITEM = "AI_USE_ITEM";
        public const string NEXT = "NEXT";
        public const string SKIP_UNIT = "SKIP_UNIT";
        public const string USE_ITEM = "USE_ITEM";
        public const string CHANGE_SKILL = "CHANGE_SKILL";
        public const string TALK = "TALK";
        public const string CREATE = "CREATE";

        public const string OPEN_OVERLAY = "OPEN_OVERLAY";
        public const string OPEN_SKILL_UI = "OPEN_SKILL_UI";


        /// <summary>
        /// A state that implements this picks the event sent when a talk opened from it ends; any
        /// other state gets FINISHED.
        /// </summary>
        public interface INextEvent
        {
            string GetNextState();
        }

        public class BattleState : GameState<BattleStateMachine>
        {
            /// <summary>
            /// Waits 0.3 seconds before sending, so the state's current work finishes before the
            /// transition fires.
            /// </summary>
            protected async void DelaySendEvent(string eventName)
            {
                await AsyncTools.WaitForSeconds(0.3f);
                SendEvent(eventName);
            }
        }

        public event Action<BattleResult> EndBattle;

        [Inject] public IEventRouter eventRouter { internal get; set; }
        [Inject] public UIManager uiManager { internal get; set; }
        [Inject] public IDataProvider data { internal get; set; }
        [Inject] public IResourceProvider resource { internal get; set; }
        [Inject] public IEntityManager entityManager { internal get; set; }
        [Inject] public GameData playData { internal get; set; }
        [Inject] public IBattleFactory Factory { internal get; set; }
        [Inject] public AchievementManager Achievement { internal get; set; }

        [SerializeField]
        internal DottedLine line;
        [SerializeField]
        internal Projector battlefieldProjector;
        [SerializeField]
        internal GameObject battlefieldIndicator;
        internal MeshRenderer battlefieldRenderer;
        private int tintColorId;
        [SerializeField]
        private float indicatorRotateSpeed = 1f;
        [SerializeField]
        private float indicatorDistanceLimit = 4f;
        [SerializeField]
        private float indicatorAlphaLimit = 0.3f;

        [SerializeField]
        internal Transform cameraTarget;
        [SerializeField]
        public com.ootii.Cameras.CameraController cameraController;
        [SerializeField]
        private DecaliciousRenderer decalRenderer;
        [SerializeField]
        internal LayerMask groundMask;
        [SerializeField]
        internal LayerMask visibilityMask;

        private BattleController controller;
        /// <summary>
        /// Setting through the property also hands the controller to the UI, so ui must already
        /// exist; Start writes the backing field directly and OpenUI sets ui.Controller itself.
        /// </summary>
        internal BattleController Controller
        {
            get => controller;
            private set
            {
                controller = value;
                ui.Controller = value;
            }
        }

        internal EnemyAI AI { get; set; }

        internal List<BattleCreateInfo> preCreateInfos = new List<BattleCreateInfo>();

        internal UIBattle ui;

        internal BattleUnit CurrentUnit => controller.Current;

        internal BattleResult result;

        (Transform, float, float, string, float) orignalCameraProperty;

        /// <summary>
        /// True when there is no current unit, the current unit is not in the Player party, or the
        /// controller's isPlayByAI flag is set.
        /// </summary>
        internal bool IsAI => Controller.Current == null || Controller.Current.UnitParty != Party.Player || controller.isPlayByAI;

        /// <summary>
        /// Method form of IsAI, handed to the UI's UseAI callback.
        /// </summary>
        private bool GetAI() => IsAI;

        /// <summary>
        /// Set by OpenTalk and reset to null inside its callback, so HasTalk is true only while a
        /// talk is pending.
        /// </summary>
        internal TalkEventArgs talkArgs;
        internal bool HasTalk => talkArgs != null;

        /// <summary>
        /// Holds each character's weapon mode from the first time it is seen, so later creations
        /// never overwrite the saved value.
        /// </summary>
        Dictionary<Character, TakeWeaponMode> orignalTakeMode = new Dictionary<Character, TakeWeaponMode>();

        internal bool HasCreateInfo => preCreateInfos.HasData();

        [SerializeField]
        private LayerMask mask;
        [SerializeField]
        private GameObject projector;

        /// <summary>
        /// Created in Start by AddFSMEvent; their ids key the temporary transitions added in
        /// OpenTalk and CreateNewInfo.
        /// </summary>
        private FsmEvent TalkEvent;
        private FsmEvent CreateEvent;

        /// <summary>
        /// Area decals keyed by area name, all parented under areaRoot so OnDisable can destroy
        /// them together.
        /// </summary>
        private Dictionary<string, GameObject> areaObjects = new Dictionary<string, GameObject>();
        private GameObject areaRoot;

        void Awake()
        {
            // Cached shader id for _TintColor, read and written every frame in Update.
            tintColorId = Shader.PropertyToID("_TintColor");
            battlefieldRenderer = battlefieldIndicator.GetComponentInChildren<MeshRenderer>();
            areaRoot = new GameObject("AreaPoint");
        }

        private void Start()
        {
            // Any blackboard event already named TALK or CREATE is replaced, so each Start works
            // with fresh event ids.
            TalkEvent = AddFSMEvent(TALK);
            CreateEvent = AddFSMEvent(CREATE);

            // Config reaches the controller as the constructor argument named "config".
            controller = kernel.Get<BattleController>(
                new ConstructorArgument("config", Config)
            );
            controller.GroundMask = groundMask;
            controller.VisibilityMask = visibilityMask;
            // Keeps the script globals Turn, UnitCount and CurrentUnitAP in step with the
            // controller.
            controller.TurnChange += (turn) => { SharedScript.Globals.Set("Turn", DynValue.NewNumber(turn)); };
            controller.UnitAdd += (unit) => { SharedScript.Globals.Set("UnitCount", DynValue.NewNumber(controller.Unit.Count)); };
            controller.UnitChange += (unit) => { SharedScript.Globals.Set("CurrentUnitAP", DynValue.NewNumber(controller.Current.AP)); };
            controller.UnitRemove += OnUnitRemove;
            controller.OpenTalk += OpenTalk;
            controller.OnResult += OnResult;
            controller.OnCreaterInfo += CreateNewInfo;
            controller.CreateArea += CreateArea;
            controller.RemoveArea += RemoveArea;
            controller.CameraPos += CameraPos;
            controller.GameDifficulty = playData.Difficulty;

            // Built after the controller is configured because the AI reads from it.
            AI = new EnemyAI(controller);

            // Uses the renderer on the active camera and empties its exclusion list;
            // CreateBattleUnits adds each unit object back.
            decalRenderer = cameraController.Camera.GetComponent<DecaliciousRenderer>();
            decalRenderer.ClearExcludeObject();

            // OpenUI is async: ui is assigned at once, but its callbacks are hooked only after the
            // end of the frame.
            OpenUI(controller);
        }

        void CreateArea(string areaName, Vector3 pos, float radius)
        {
            // A name that already exists is ignored and the first area stays. Scale is the
            // diameter, so radius 2 gives 4 x 1 x 4; areaRoot is a new object at the origin, so
            // the local position equals the world position.
            if (!areaObjects.ContainsKey(areaName))
            {
                var area = Instantiate(projector);
                area.transform.SetParent(areaRoot.transform);
                area.transform.localScale = new Vector3(radius * 2f, 1f, radius * 2f);
                area.transform.localPosition = pos;
                area.transform.localRotation = Quaternion.identity;
                area.SetActive(true);
                var d = area.GetComponentInChildren<Decal>();
                if (d)
                {
                    // Copies the material so changes to one decal do not spread through the shared
                    // material.
                    d.Material = new Material(d.Material);
                }
                areaObjects.Add(areaName, area);
            }
        }

        void RemoveArea(string areaName)
        {
            // Unknown names are ignored; the object is moved to the origin before it is destroyed
            // immediately.
            if (areaObjects.ContainsKey(areaName))
            {
                var area = areaObjects[areaName];
                area.transform.position = Vector3.zero;
                area.DestoryImmediate();
                areaObjects.Remove(areaName);
            }
        }

        FsmEvent AddFSMEvent(string name)
        {
            // Removes any event with the same name, then adds a new one and names it; the returned
            // event's id is used for transitions.
            var e = blackboard.GetFsmEvent(name);
            if (e != null)
            {
                blackboard.RemoveFsmEvent(e.id);
            }
            e = blackboard.AddFsmEvent();
            e.name = name;
            return e;
        }

        /// <summary>
        /// Rebuilds the decal exclusion list from every current unit after any unit changes
        /// equipment.
        /// </summary>
        void OnUnitEquipChange()
        {
            decalRenderer.ClearExcludeObject();
            for (int i = 0; i < controller.Unit.Count; i++)
            {
                decalRenderer.AddExcludedObject(controller.Unit[i].Object);
            }
        }

        /// <summary>
        /// The decal renderer check covers calls made after it is gone; the handler detaches the
        /// EquipChange subscription added in CreateBattleUnits.
        /// </summary>
        void OnUnitRemove(BattleUnit unit)
        {
            if (decalRenderer)
            {
                decalRenderer.RemoveExcludeObject(unit.Object);
            }
            unit.EquipChange -= OnUnitEquipChange;
        }

        public override void OnEnable()
        {
            base.OnEnable();

            // Starts each activation with no saved weapon modes.
            orignalTakeMode.Clear();

            // Anchor, zoom limits, zoom alias and motor distance are saved here and written back
            // in OnDisable.
            this.orignalCameraProperty = (
                cameraController.Anchor,
                cameraController.ZoomMin,
                cameraController.ZoomMax,
                cameraController.ZoomActionAlias,
                cameraController.ActiveMotor.Distance
            );

            cameraController.Anchor = this.cameraTarget;
            // Battle view: zoom range 20 to 80 and a camera distance of 16.
            cameraController.ZoomMin = 20;
            cameraController.ZoomMax = 80;
            cameraController.ActiveMotor.Distance = 16;
            // The battle target starts where the old anchor was, so the view does not jump; an
            // AudioListener is added to it on each enable.
            cameraTarget.position = orignalCameraProperty.Item1.position;
            cameraTarget.gameObject.AddComponent<AudioListener>();
        }

        void CreateNewInfo(string id, Party party, Vector3 position)
        {
            // An unknown entity id is logged and dropped without changing any state.
            var e = entityManager.GetEntity(id);
            if (e == null)
            {
                Logger.LogError("創立戰鬥單位 找不到 編號 " + id + " !!");
                return;
            }
            try
            {
                var infor = Factory.GenerateBattleCreateInfo(e);
                infor.SetId(id);
                infor.UnitParty = party;
                infor.Position = position;
                preCreateInfos.Add(infor);
                // Copies the current state's transitions onto CreateUnit so the events the current
                // state answered still work from there, then adds CREATE from the current state to
                // CreateUnit. Any exception is logged; if it comes after the Add, the info stays
                // queued.
                var createState = GetComponent<CreateUnit>();
                foreach (var transition in enabledState.transitions)
                {
                    createState.AddTransition(transition.eventID).destination = transition.destination;
                }
                enabledState.AddTransition(CreateEvent.id).destination = createState;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "CreateNewInfo");
            }
        }

        internal IList<BattleUnit> CreateBattleUnits(List<BattleCreateInfo> list, bool init = true)
        {
            // Chooses the model path by name prefix: "al" uses the animal format, "at" the static
            // format, anything else the human format.
            string GetModelPathFormat(string modelName)
            {
                if (modelName.StartsWith("al"))
                {
                    return GameConfig.AnimalModelPathFormat;
                }
                else if (modelName.StartsWith("at"))
                {
                    return GameConfig.StaticModelPathFormat;
                }
                else
                {
                    return GameConfig.HumanModelPathFormat;
                }
            }
            List<BattleUnit> units = new List<BattleUnit>();
            // A null or empty list returns an empty list.
            if (!list.HasData())
            {
                return units;
            }
            // If this buffer item exists, each created unit gets it.
            var unusual = data.Get<BufferItem>("UnusualValueEx");
            for (int i = 0; i < list.Count; i++)
            {
                var b = list[i];
                // Skips an info whose NpcId appears inside the Id of a unit already in the
                // controller; this is a substring test, not equality.
                if (controller.Unit.FindIndex(u => (u.Id.Contains(b.NpcId))) > -1)
                {
                    Logger.LogError("有重複的戰鬥人員 :  " + b.Id);
                    continue;
                }
                if (!orignalTakeMode.ContainsKey(b.Character))
                {
                    orignalTakeMode.Add(b.Character, b.Character.TakeWeaponMode);
                }
                // Weapon mode is recomputed from current equipment; the earlier value is kept in
                // orignalTakeMode.
                b.Character.TakeWeaponMode = Weapon.CheckWeapon(b.Character.Equip);
                var p = string.Format(GetModelPathFormat(b.Appearance.ModelName), b.Appearance.ModelName);
                var model = resource.Load<GameObject>(p);
                // If the created entity is not an Artemis.Entity, the info is skipped without a
                // log.
                var e = entityManager.CreateEntity(EntityType.BATTLEUNIT, b, model, this) as Artemis.Entity;
                if (e != null)
                {
                    var unit = e.GetComponent<BattleUnit>();
                    // Head height defaults to 2; for non-"at" models it is the head attach point's
                    // height above the unit. Errors there are logged, and dynamic bones are still
                    // turned on.
                    float headHight = 2;
                    if (e.GetComponent<AvatarComponent>() is AvatarComponent avatar)
                    {
                        try
                        {
                            if (!(b.Appearance.ModelName.StartsWith("at")))
                            {
                                avatar.Apply(b.Appearance);
                                headHight = avatar[AttachPointType.ha_Head_F].position.y - unit.Position.y;
                            }
                            avatar.SetCharacterData(b.Character);
                        }
                        catch (Exception ex) { Logger.Log(ex); }
                        avatar.SetDynaminBone(true);
                    }
                    unit.HeadHight = headHight;
                    // Empty CharacteristicId uses MotivationalAI; otherwise the Lua script at
                    // BattleAIScriptPath plus id plus ".txt" is loaded, and a missing file or a
                    // failing LuaAI constructor falls back to MotivationalAI.
                    string codeName = unit.Character.CharacteristicId;
                    if (codeName.IsNullOrEmpty())
                    {
                        unit.AI = new MotivationalAI(unit, controller);
                        Logger.Log(unit.Id + " 使用預設 AI !!");
                    }
                    else
                    {
                        string aiCode = resource.LoadString($"{GameConfig.BattleAIScriptPath}{codeName}.txt");
                        if (!aiCode.IsNullOrEmpty())
                        {
                            try
                            {
                                unit.AI = new LuaAI(unit, controller, aiCode);
                                Logger.Log($"{unit.Id} 使用 AI {codeName} !!");
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError(ex);
                                unit.AI = new MotivationalAI(unit, controller);
                                Logger.LogError(unit.Id + " AI " + codeName + " 有錯誤，將使用預設 AI !!");
                            }
                        }
                        else
                        {
                            unit.AI = new MotivationalAI(unit, controller);
                            Logger.LogError("找不到 " + unit.Character.CharacteristicId + " 的 AI 檔案 !!");
                        }
                    }
                    if (unusual != null)
                    {
                        unit.Buffer.Add(unusual);
                    }
                    // Casts down from the capsule height above the initial position over twice
                    // that height; on a hit the unit stands on the hit point, otherwise its
                    // position stays and an error is logged.
                    if (Physics.Raycast(new Ray(unit.InitialPosition + Vector3.up * GameConfig.NpcCapsuleHeight, Vector3.down), out var hit, GameConfig.NpcCapsuleHeight * 2f, mask, QueryTriggerInteraction.Ignore))
                    {
                        unit.Object.transform.position = hit.point;
                    }
                    else
                    {
                        Logger.LogError($"{unit} 在位置 {unit.InitialPosition} 找不到地板站 !!");
                    }
                    unit.Projector = Instantiate(projector);
                    unit.Projector.transform.SetParent(unit.Object.transform);
                    // Cancels the unit's own scale: with object scale 2 and radius 0.5, local
                    // scale is 1 x 0.5 = 0.5, giving a world diameter of 1. Only the x scale is
                    // used.
                    var scale = 1 / unit.Object.transform.localScale.x;
                    unit.Projector.transform.localScale = new Vector3(unit.Radius * 2 * scale, 1f, unit.Radius * 2 * scale);
                    unit.Projector.transform.localPosition = Vector3.zero;
                    unit.Projector.transform.localRotation = Quaternion.identity;


                    // Removed again in OnUnitRemove.
                    unit.EquipChange += OnUnitEquipChange;
                    var d = unit.Projector.GetComponentInChildren<Decal>();
                    if (d)
                    {
                        d.Material = new Material(d.Material);
                    }
                    this.Controller.Add(unit);
                    decalRenderer.AddExcludedObject(unit.Object);
                    // The HP widget may be null; when present, its visibility follows the UI's
                    // wgUnitHpOpen flag.
                    var wgUnit = ui.CreateWgUnitHP();
                    if (wgUnit != null)
                    {
                        wgUnit.gameObject.SetActive(ui.wgUnitHpOpen);
                        wgUnit.name = "WgUnitHP_" + unit.Id;
                        unit.WgUnitHP = wgUnit;
                        wgUnit.Unit = unit;
                    wgUnit.CameraController = cameraController;
                    }
                    // With init false the unit is still added to the controller but is not faced,
                    // placed, announced or returned.
                    if (init)
                    {
                        controller.FacedToNearestEnemy(unit);
                        controller.OnEvent(BattleEventType.UnitAdd, unit);
                        RearrangeUnitPosition(controller.Unit, unit);
                        units.Add(unit);
                    }
                }
            }
            return units;
        }

        /// <summary>
        /// Rebuilds the nav mesh in a 10 x 5 x 10 box around the unit, then moves the unit to a
        /// reachable spot on the ground.
        /// </summary>
        public void RearrangeUnitPosition(List<BattleUnit> list, BattleUnit unit)
        {
            GetComponent<BattleNavMeshUpdater>().Build(list, unit, unit.Position, new Vector3(10f, 5, 10f));
            var pos = unit.Position;
            // For teammate setup with surrounding units included, the position first becomes the
            // end of the path from the battle origin.
            if (Config.PlayerUnitSettingType == Fenratro.Battle.PlayerUnitSettingType.Teammate && Config.IncludeAroundUnit)
            {
                var p = new NavMeshPath();
                if (NavMesh.CalculatePath(Config.Position, pos, BattleController.AreaMask, p))
                {
                    pos = p.corners.Last();
                }
            }
            // The sample radius is 10, or the gap to a ceiling above minus 1: a ceiling 4 units up
            // gives 3.
            float distance = 10f;
            if (Physics.Linecast(pos, pos + Vector3.up * distance, out var hit, mask, QueryTriggerInteraction.Ignore))
            {
                distance = hit.distance - 1;
            }
            // Takes the nearest nav mesh point, and for non-teammate setups the end of the path
            // from the battle origin; if nothing is within range, the nearest edge and its path
            // end are used.
            if (NavMesh.SamplePosition(pos, out var navHit, distance, BattleController.AreaMask))
            {
                pos = navHit.position;
                if (Config.PlayerUnitSettingType != PlayerUnitSettingType.Teammate)
                {
                    var p = new NavMeshPath();
                    if (NavMesh.CalculatePath(Config.Position, pos, BattleController.AreaMask, p))
                    {
                        pos = p.corners.Last();
                    }
                    else
                    {
                        Logger.LogError($"{unit} {pos} 無法到達戰鬥發生點 {Config.Position}");
                    }
                }
            }
            else if (NavMesh.FindClosestEdge(pos, out navHit, BattleController.AreaMask))
            {
                pos = navHit.position;
                var p = new NavMeshPath();
                if (NavMesh.CalculatePath(Config.Position, pos, BattleController.AreaMask, p))
                {
                    pos = p.corners.Last();
                }
                else
                {
                    Logger.LogError(unit.Id + " 無法到達戰鬥發生點 " + Config.Position);
                }
            }
            // Final ground snap: casts 2 units down from half a unit above; on a miss the position
            // is used unchanged.
            if (Physics.Raycast(new Ray(pos + Vector3.up * 0.5f, Vector3.down), out var raycastHit, 2f, mask, QueryTriggerInteraction.Ignore))
            {
                Logger.LogError($"{unit} Raycast   {raycastHit.collider.name}  {raycastHit.point}");
                pos = raycastHit.point;
            }
            else
            {
                Logger.LogError(unit + "pos : " + pos);
            }
            unit.Object.transform.position = pos;
        }

        private void OnResult(BattleResult result)
        {
            // The result is stored before ForceFinish so OnEndBattle can pass it on.
            this.result = result;
            ForceFinish();
        }

        public override void OnDestroy()
        {
            // Restores each character's weapon mode saved in CreateBattleUnits.
            foreach (var v in orignalTakeMode)
            {
                v.Key.TakeWeaponMode = v.Value;
            }
            base.OnDestroy();
        }

        void OpenTalk(string talkid, Action callback)
        {
            // An unknown talk id returns with no transition added and the callback not called.
            var talkItem = data.Get<NpcTalkItem>(talkid);
            if (talkItem == null)
            {
                return;
            }
            var talkState = GetComponent<Talk>();
            // Same transition copying as CreateNewInfo, but to the Talk state through the TALK
            // event.
            foreach (var transition in enabledState.transitions)
            {
                talkState.AddTransition(transition.eventID).destination = transition.destination;
            }
            var eventT = enabledState.AddTransition(TalkEvent.id);
            eventT.destination = talkState;

            // When the talk ends it removes the TALK transition from the state that was active
            // before Talk, clears talkArgs, sends the INextEvent choice or FINISHED from the talk
            // state, then calls the caller's callback.
            talkArgs = new TalkEventArgs
            {
                TalkItem = talkItem,
                CallBack = () =>
                {
                    lastEnabledState.RemoveTransition(eventT);
                    var st = string.Empty;
                    talkArgs = null;
                    if (lastEnabledState is INextEvent next)
                    {
                        st = next.GetNextState();
                    }
                    else
                    {
                        st = BattleStateMachine.FINISHED;
                    }
                    talkState.SendEvent(st);
                    callback?.Invoke();
                }
            };
        }

        public override void OnDisable()
        {
            base.OnDisable();
            if (controller != null)
            {
                controller.TurnChange -= (turn) => { SharedScript.Globals.Set("Turn", DynValue.NewNumber(turn)); };
                controller.UnitAdd -= (unit) => { SharedScript.Globals.Set("UnitCount", DynValue.NewNumber(controller.Unit.Count)); };
                controller.UnitChange -= (unit) => { SharedScript.Globals.Set("CurrentUnitAP", DynValue.NewNumber(controller.Current.AP)); };
                controller.UnitRemove -= OnUnitRemove;
                controller.OpenTalk -= OpenTalk;
                controller.OnResult -= OnResult;
                controller.OnCreaterInfo -= CreateNewInfo;
                controller.CreateArea -= CreateArea;
                controller.RemoveArea -= RemoveArea;
                controller.CameraPos -= CameraPos;
            }
            // Writes back the camera values saved in OnEnable.
            cameraController.Anchor = this.orignalCameraProperty.Item1;
            cameraController.ZoomMin = this.orignalCameraProperty.Item2;
            cameraController.ZoomMax = this.orignalCameraProperty.Item3;
            cameraController.ZoomActionAlias = this.orignalCameraProperty.Item4;
            cameraController.ActiveMotor.Distance = this.orignalCameraProperty.Item5;
            cameraController.enabled = true;
            // Destroys the objects and disposes the buffers of both live and dead units.
            for (int i = 0; i < this.Controller.Unit.Count; i++)
            {
                var u = this.Controller.Unit[i].Object;
                u?.Destroy();
                this.Controller.Unit[i].Buffer.Dispose();
            }
            for (int i = 0; i < this.Controller.DeadUnit.Count; i++)
            {
                var u = this.Controller.DeadUnit[i].Object;
                u?.Destroy();
                this.Controller.DeadUnit[i].Buffer.Dispose();
            }

            areaRoot.Destroy();
            areaObjects.Clear();

            // Shared graph variables are cleared and dropped so the next battle starts without
            // them.
            if (BattleBehaviourGraph.SharedVariables != null)
            {
                BattleBehaviourGraph.SharedVariables.Clear();
                BattleBehaviourGraph.SharedVariables = null;
            }

            if (controller != null)
            {
                controller.Dispose();
            }
        }

        /// <summary>
        /// Rotates the indicator each frame, then sets its alpha from the player unit nearest the
        /// battlefield edge.
        /// </summary>
        private void Update()
        {
            if (battlefieldIndicator)
            {
                battlefieldIndicator.transform.Rotate(Vector3.up, indicatorRotateSpeed * Time.deltaTime);
                // With no player units only the rotation runs and the alpha stays as it was.
                if (controller[Party.Player] == null || controller[Party.Player].Count == 0)
                {
                    return;
                }
                // Minimizing radius minus distance picks the player farthest from the center, the
                // one with the smallest margin to the edge.
                var player = controller[Party.Player].MinByNonAlloc(unit => Config.Radius - unit.Position.HorizontalDistance(Config.Position));
                var distance = Config.Radius - player.Position.HorizontalDistance(Config.Position);
                // Margin 4 or more gives 0 and margin 0 or less gives 1; margin 1 gives 0.75 and,
                // with the 0.3 limit, an alpha of 0.225.
                distance = Mathf.InverseLerp(indicatorDistanceLimit, 0f, distance);
                distance = Mathf.Lerp(0f, indicatorAlphaLimit, distance);
                Color c = battlefieldRenderer.material.GetColor(tintColorId);
                c.a = distance;
                battlefieldRenderer.material.SetColor(tintColorId, c);
            }
        }

        #region Call Event   

        /// <summary>
        /// No AP returns silently; AP below UseItemAP shows a message instead. Otherwise an
        /// inventory event is created at the origin and USE_ITEM is sent.
        /// </summary>
        internal void OnUseItem(InventoryEx itemEx)
        {
            if (Controller.Current.AP <= 0)
            {
                return;
            }
            if (Controller.Current.AP < Controller.Current.UseItemAP)
            {
                Controller.Print(Controller.Current, "MsgAPNotEnough");
                return;
            }
            Controller.CreateInventoryEvent(this.Controller.Current, Vector3.zero, itemEx);
            SendEvent(USE_ITEM);
        }

        internal void PrepareUseSkill(ISkillNode skill)
        {
            // Hands the skill to the Attack state before CHANGE_SKILL is sent.
            var attack = GetComponent<Attack>();
            if (attack)
            {
                attack.ChangeSkill(skill);
                SendEvent(CHANGE_SKILL);
            }
            else
            {
                Logger.LogError("找不到 Attack 狀態 !!");
            }
        }

        /// <summary>
        /// A current unit with no HP cannot start a move.
        /// </summary>
        private void PrepareMove()
        {
            if (Controller.Current.HP <= 0)
            {
                return;
            }
            SendEvent(MOVE);
        }

        internal async void OpenUI(BattleController controler)
        {
            // Subscriptions wait one frame after the UI opens.
            ui = uiManager.Open<UIBattle>();
            await AsyncTools.WaitForEndOfFrame();
            ui.Rest += Rest;
            ui.Waiting += Waiting;
            ui.UseAI += GetAI;
            ui.ItemSelection += OnItemSelection;
            ui.UseItem += OnUseItem;
            ui.ForceFinish += ForceFinish;
            ui.PrepareMove += PrepareMove;
            ui.SkillShortcut += OnSkillShortcut;
            ui.PrepareSkillUse += PrepareUseSkill;
            ui.InvSkill_Close += OnCloseInv_Skill;
            ui.Overlay += OnOverlay;
            ui.UpadteBattlePosition += CameraPos;
            ui.Controller = controler;
        }

        internal void CloseUI()
        {
            ui.UseAI -= GetAI;
            ui.Rest -= Rest;
            ui.ItemSelection -= OnItemSelection;
            ui.UseItem -= OnUseItem;
            ui.ForceFinish -= ForceFinish;
            ui.PrepareMove -= PrepareMove;
            ui.PrepareSkillUse -= PrepareUseSkill;
            ui.SkillShortcut -= OnSkillShortcut;
            ui.InvSkill_Close -= OnCloseInv_Skill;
            ui.Overlay -= OnOverlay;
            ui.UpadteBattlePosition -= CameraPos;
            ui?.Close();
        }

        #endregion

        #region UI Event

        [Button]
        public void ForceFinish()
        {
            SendEvent(FORCE_FINISH);
        }

        /// <summary>
        /// Clears the current unit's waiting flag and ends its action.
        /// </summary>
        public void Rest()
        {
            controller.Current.IsWaiting = false;
            SendEvent(FINISHED);
        }

        /// <summary>
        /// FINISHED is sent only when the controller accepts the wait.
        /// </summary>
        public void Waiting()
        {
            if (controller.Waiting())
            {
                SendEvent(FINISHED);
            }
        }

        /// <summary>
        /// Closing the item or skill panel ends only those two states.
        /// </summary>
        private void OnCloseInv_Skill()
        {
            if (enabledState is ItemSelection || enabledState is ChangeSkill)
            {
                SendEvent(FINISHED);
            }
        }

        /// <summary>
        /// The overlay opens only on a player-controlled turn.
        /// </summary>
        private void OnOverlay()
        {
            if (!IsAI)
            {
                SendEvent(OPEN_OVERLAY);
            }
        }

        /// <summary>
        /// Tweens the camera target to the position over 0.5 seconds.
        /// </summary>
        public void CameraPos(Vector3 pos)
        {
            cameraTarget.DOMove(pos, 0.5f);
        }

        /// <summary>
        /// Works as a toggle: from Idle or ChangeSkill it opens item selection, and from
        /// ItemSelection it closes it.
        /// </summary>
        public void OnItemSelection()
        {
            if (enabledState is Idle || enabledState is ChangeSkill)
            {
                SendEvent(USE_ITEM);
            }
            else if (enabledState is ItemSelection)
            {
                SendEvent(FINISHED);
            }
        }

        /// <summary>
        /// Same toggle for the skill panel: opens from Idle or ItemSelection, closes from
        /// ChangeSkill.
        /// </summary>
        public void OnSkillShortcut()
        {
            if (enabledState is Idle || enabledState is ItemSelection)
            {
                SendEvent(OPEN_SKILL_UI);
            }
            else if (enabledState is ChangeSkill)
            {
                SendEvent(FINISHED);
            }
        }

        #endregion

        #region Event 

        /// <summary>
        /// Passes the result stored by OnResult, which is null if no result has been received.
        /// </summary>
        internal void OnEndBattle()
        {
            EndBattle?.Invoke(result);
        }

        /// <summary>
        /// Uses the inspector's attacker and target indices and range; the resulting points are
        /// drawn by OnDrawGizmos.
        /// </summary>
        [Button]
        public void GetPoint()
        {
            info?.Clear();
            var attacker = Controller.Unit[attackerIndex];
            var target = Controller.Unit[targetIndex];
            info = attacker.AI.GetPositionInfo((minRange, maxRange), target);
            Logger.Log($"Point Count = {info.Count}");
        }

        /// <summary>
        /// Inspector inputs for the button methods below.
        /// </summary>
        [SerializeField]
        [Header("GetPointTest")]
        private float minRange;
        [SerializeField]
        private float maxRange = 3;

        [SerializeField]
        private int attackerIndex;
        [SerializeField]
        private int targetIndex;

        List<Vector3> p = new List<Vector3>();
        IList<PointInfo> info;
        [SerializeField]
        private HurtType hurtType;


        [SerializeField]
        private string buffId;

        [SerializeField]
        private string talkId;

        [SerializeField]
        private string animationName;

        [SerializeField]
        private GameDifficulty difficulty;

        /// <summary>
        /// Every enemy unit whose AI supports hatred adds 100 hatred toward the unit at
        /// targetIndex.
        /// </summary>
        [Button]
        public void AddHatred()
        {
            var target = Controller.Unit[targetIndex];
            controller[Party.Enemy].ForEach(unit =>
            {
                if (unit.AI is IHatredAI aI)
                {
                    aI.AddHatred(target, 100);
                }
            });
        }

        /// <summary>
        /// Draws nothing until GetPoint has filled info; candidate points are drawn as red spheres.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (info == null)
            {
                return;
            }
            Gizmos.color = Color.yellow;
            for (int i = 0; i < p.Count; i++)
            {
                Gizmos.DrawSphere(p[i], 0.1f);
            }
            Gizmos.color = Color.red;
            for (int i = 0; i < info.Count; i++)
            {
                Gizmos.DrawSphere(info[i].position, 0.15f);
            }
        }

        /// <summary>
        /// Button methods act on the current unit or controller using the inspector fields above.
        /// </summary>
        [Button]
        public void CheckWeapon()
        {
            this.Controller.Current.WeaponCheckPose(hurtType);
        }

        [Button]
        public void AddBuff()
        {
            this.Controller.Current.AddBuff(buffId);
        }

        [Button]
        public void Talk()
        {
            this.Controller.Talk(talkId, null);
        }

        [Button]
        public void RemoveBuff()
        {
            this.Controller.Current.RemoveBuff(buffId);
        }

        [Button]
        public void PlayerAnimation()
        {
            this.Controller.Current.PlayAnimation(animationName);
        }

        [Button]
        public void SetDifficulty()
        {
            this.Controller.GameDifficulty = difficulty;
        }
        #endregion

        public class AnimationAttackEventArgs : EventArgs
        {
        }

    }
}
