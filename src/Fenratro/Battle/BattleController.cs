/*
 * Runs one turn-based battle: it keeps the units in per-party lists and in turn-order lists,
 * passes actions queued by players, AI or Lua scripts to strategy objects, and reports progress
 * through events. NextTurn refills UnprocessUnit sorted by Qinggong, highest first. NextUnit then
 * takes units from its front to set Current, and Waiting or ChangeQueue reorder it in between. The
 * Create…Event methods only queue attack, item and simple-attack requests; none of them resolves
 * until Process is awaited, which drains the queue in first-in, first-out order. Area triggers,
 * handlers loaded from the battle's Lua script and the lose check react to unit movement and
 * removal by raising battle events.
 */
using System;
using System.Linq;
using MoonSharp.Interpreter;
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using Fenratro.Data;
using Fenratro.Resource;
using Fenratro.Flow;
using Fenratro.Utility;

namespace Fenratro.Battle
{
	/// <summary>
	/// 負責戰鬥管理和資料調動
	/// 僅可能讓 AI 從這裡取資料、操作資料。而不是直接操作戰鬥資料。
	/// </summary>
	[MoonSharpUserData]
	public class BattleController : IDisposable, ILuaBattleController
	{
		public const int AreaMask = 1;
		public const int WaterMask = 2;
		/// <summary>
		/// Sets the size of Overlaps and of the array that GetAroundUnit returns.
		/// </summary>
		public const int MaxUnitCount = 40;

		#region Event
		public event Action<MessageType, string> PrintMessage;
		public event Action<BattleUnit, MessageType, string> PrintUnitMessage;
		/// <summary>
		/// 角色更換時
		/// </summary>
		public event Action<BattleUnit> UnitChange;
		public event Action<int> TurnChange;
		public event Action<BattleUnit, ISkillNode> PrepareUseSkill;
		public event Action<BattleUnit> UnitRemove;
		public event Action<BattleUnit> UnitAdd;
		public event Action<BattleUnit> BeginUnit;
		public event Action<BattleUnit> EndUnit;
		public event Action<Action> BeginBattle;
		public event Action EndBattle;
		public event Action<int, Action> BeginTurn;
		public event Action<int, Action> EndTurn;
		public event Action<BattleUnit> BeginAttack;
		public event Action<BattleUnit> EndAttack;
		public event Action<BattleUnit> BeginMove;
		public event Action<BattleUnit> EndMove;
		public event Action<BattleUnit, int> ChangeQueueIndex;
		public event Action<string, Action> OpenTalk;
		public event Action<BattleResult> OnResult;
		public event Action<string, Party, Vector3> OnCreaterInfo;
		public event Action<string, Vector3, float> CreateArea;
		public event Action<string> RemoveArea;
		#endregion

		internal bool isLockHP;
		internal bool isLockAP;
		internal bool isLockMP;
		internal bool isPlayByAI;
		internal bool isUseOldAI;
		internal bool isForceCounterAttack;
		internal bool isForceDodge;
		internal bool isForceTrick;
		internal bool isForceCritical;
		internal bool isForceCombo;
		internal bool isForcePushing;
		internal bool isForceRelease;
		internal bool isShowDebugNavMesh;

		/// <summary>
		/// 存放佔住的Unit
		/// </summary>
		public static readonly BattleUnit[] Overlaps = new BattleUnit[MaxUnitCount];

		private GameDifficulty gameDifficulty;
		/// <summary>
		/// Both factors are written only by the GameDifficulty setter.
		/// </summary>
		internal float playerDifficultyFactor;
		internal float enemyDifficultyFactor;
		private EnumDictionary<Party, List<BattleUnit>> dict;
		private IDataProvider data;
		private IResourceProvider resource;
		private Inventory inventory;
		private IBattleProcessStrategy attackProcess;
		private IBattleProcessStrategy healProcess;
		private IBattleProcessStrategy moveProcess;
		private IBattleProcessStrategy chargeProcess;
		private IBattleProcessStrategy simpleAttackProcess;
		private IBattleProcessStrategy inentoryProcess;
		/// <summary>
		/// Keyed by predefined point name; the tuple holds the centre, the radius and the units
		/// currently inside, which lets CheckInArea fire enter and leave events only when
		/// membership changes.
		/// </summary>
		private Dictionary<string, (Vector3, float, List<BattleUnit>)> areaTrigger;
		private Dictionary<string, List<BattleUnit>> areaUnits;
		/// <summary>
		/// Filled by the Create…Event methods and drained by Process in arrival order.
		/// </summary>
		private Queue<BattleEventArgs> battleEventQueue;
		/// <summary>
		/// Holds the handlers read from the battle's Lua script in the constructor.
		/// </summary>
		private LuaBattleEvent luaEvent;
		private Dictionary<int, bool> skillIndexList;
		public Action<int, bool> UpdateCanUseSkill;
		public bool UseDefaulLose;
		public Action<Vector3> CameraPos;

		public List<GameObject> EffectTargets { get; }

		public BattleConfig Config { get; private set; }

		public int Turn { get; private set; }

		public BattleUnit Current { get; private set; }

		/// <summary>
		/// 準備待執行動作的角色
		/// </summary>
		public List<BattleUnit> UnprocessUnit { get; private set; }

		/// <summary>
		/// 排序表
		/// </summary>
		public List<BattleUnit> SortUnit { get; private set; }

		/// <summary>
		/// 戰鬥角色
		/// </summary>
		public List<BattleUnit> Unit { get; private set; }

		/// <summary>
		/// 死去角色
		/// </summary>
		public List<BattleUnit> DeadUnit { get; private set; }

		/// <summary>
		/// Counts every queued event, including item and simple-attack events, not only attacks.
		/// </summary>
		public bool HasUnprocessAttack {
			get {
				return battleEventQueue.Count > 0;
			}
		}

		internal LayerMask GroundMask { get; set; }

		internal LayerMask VisibilityMask { get; set; }

		/// <summary>
		/// Worked values: Easy gives player 0.5 and enemy 1.5; Normal gives 1 and 1; Hard gives 1.5
		/// and max(1, 0.5) = 1; Master gives 3 and 1. The enemy factor never drops below 1.
		/// </summary>
		public GameDifficulty GameDifficulty {
			get { return gameDifficulty; }
			set {
				float value2;
				switch (value) {
					case GameDifficulty.Easy:
						value2 = 0.5f;
						break;
					case GameDifficulty.Normal:
						value2 = 0;
						break;
					case GameDifficulty.Hard:
						value2 = -0.5f;
						break;
					case GameDifficulty.Master:
						value2 = -2;
						break;
					default:
						value2 = 0;
						break;
				}
				playerDifficultyFactor = 1 - value2;
				enemyDifficultyFactor = Mathf.Max(1, 1 + value2);
				gameDifficulty = value;
			}
		}

		/// <summary>
		/// Returns the live list, so a caller's changes alter the roster directly; the constructor
		/// creates a list for every Party value, so no party is missing.
		/// </summary>
		public List<BattleUnit> this[Party party] {
			get {
				return dict[party];
			}
		}

		/// <summary>
		/// The strategies and the Lua buffer all receive this controller, so the lists and the
		/// queue are created before them.
		/// </summary>
		public BattleController(BattleConfig config, IDataProvider data, IResourceProvider resource)
		{
			Config = config;
			this.data = data;
			this.resource = resource;
			UseDefaulLose = true;
			Unit = new List<BattleUnit>();
			UnprocessUnit = new List<BattleUnit>();
			SortUnit = new List<BattleUnit>();
			DeadUnit = new List<BattleUnit>();
			EffectTargets = new List<GameObject>();
			dict = new EnumDictionary<Party, List<BattleUnit>>(false);
			// Creates one empty list per Party value so lookups through the indexer always find an
			// entry.
			foreach (Party party in Enum.GetValues(typeof(Party))) {
				dict[party] = new List<BattleUnit>();
			}
			areaTrigger = new Dictionary<string, (Vector3, float, List<BattleUnit>)>();
			battleEventQueue = new Queue<BattleEventArgs>();
			luaEvent = new LuaBattleEvent();
			attackProcess = new AttackProcessStrategy(this, data, resource);
			healProcess = new HealProcessStrategy(this, data, resource);
			moveProcess = new MoveProcessStrategy(this, data, resource);
			chargeProcess = new ChargeProcessStrategy(this, data, resource);
			simpleAttackProcess = new SimpleAttackStrategy(this, data, resource);
			inentoryProcess = new InvnetoryProcessStrategy(this, data, resource);

			// 戰鬥事件腳本
			if (!config.LuaId.IsNullOrEmpty()) {
				var buffer = new BattleBuffer(config.LuaId, resource.LoadString(GameConfig.BattleConfigPath + config.LuaId + ".txt"));
				buffer.SetBattleController(this);
				foreach (var handler in buffer) {
					if (handler.Value != null) {
						luaEvent[handler.Key].Add(handler.Value);
					}
				}
			}
		}

		/// <summary>
		/// Only the unit lists and the party map are cleared; event subscribers, area triggers and
		/// queued events are left as they are.
		/// </summary>
		public void Dispose()
		{
			Unit.Clear();
			UnprocessUnit.Clear();
			SortUnit.Clear();
			DeadUnit.Clear();
			dict.Clear();
		}

		public void OnEvent(BattleEventType type, params object[] args)
		{
			luaEvent.OnEvent(type, args);
		}

		/// <summary>
		/// Both points are raised by NpcCapsuleHeight, so the ray runs at capsule height rather
		/// than along the ground.
		/// </summary>
		public bool CanSeen(IBattleComponent a, IBattleComponent b)
		{
			var height = Vector3.up * GameConfig.NpcCapsuleHeight;
			return this.CanSeen(a.Position + height, b.Position + height);
		}

		public bool CanSeen(IBattleComponent a, Vector3 point)
		{
			return this.CanSeen(a.Position + Vector3.up * GameConfig.NpcCapsuleHeight, point);
		}

		/// <summary>
		/// Any collider on VisibilityMask between the points blocks sight; trigger colliders are
		/// ignored.
		/// </summary>
		public bool CanSeen(Vector3 a, Vector3 b)
		{
			return !Physics.Linecast(a, b, VisibilityMask, QueryTriggerInteraction.Ignore);
		}

		/// <summary>
		/// Compares squared distances to avoid a square root, in full 3D. The test is strict, so
		/// with radius 3 a unit exactly 3 away gives 9 &lt; 9, which is false, and counts as
		/// outside.
		/// </summary>
		public bool CheckArea(BattleUnit unit, string areaName)
		{
			if (!areaTrigger.ContainsKey(areaName)) {
				return false;
			}
			var pos = areaTrigger[areaName].Item1;
			var rad = areaTrigger[areaName].Item2;
			return (unit.Position - pos).sqrMagnitude < rad * rad;
		}

		/// <summary>
		/// Re-evaluates every unit against every trigger, not only the named one.
		/// </summary>
		private void CheckUnitArea(string areaName)
		{
			foreach (BattleUnit unit in Unit) {
				CheckInArea(unit);
			}
           
		}

		/// <summary>
		/// Membership is tracked per trigger, so EnterArea fires only when a unit that was not
		/// listed is now inside, and LeaveArea fires only when a listed unit is now outside; call
		/// this after a unit moves.
		/// </summary>
		public void CheckInArea(BattleUnit unit)
		{
			foreach (var area in areaTrigger) {
				var areaUnit = area.Value.Item3;
				var index = areaUnit.FindIndex(u => u.Equals(unit));
				if (CheckArea(unit, area.Key)) {
					if (index == -1) {
						areaUnit.Add(unit);
						OnEvent(BattleEventType.EnterArea, unit, area.Key);
					}
				}
				else if (index > -1) {
					areaUnit.RemoveAt(index);
					OnEvent(BattleEventType.LeaveArea, unit, area.Key);
				}
			}
		}

		/// <summary>
		/// Allies are Player, Companion and Third. Units removed through Remove stay in their party
		/// list with HP 0, so they count as dead here. If both sides reach zero, aliveAlly == 0
		/// makes the result Lose. Returns true only when the battle was finished, and always
		/// returns false when UseDefaulLose is off.
		/// </summary>
		public bool CheckLose()
		{
			if (UseDefaulLose) {
				var aliveEnemy = this[Party.Enemy].Count(item => item.HP > 0);
				var aliveAlly = this[Party.Player].Count(item => item.HP > 0) + this[Party.Companion].Count(item => item.HP > 0) + this[Party.Third].Count(item => item.HP > 0);
				Logger.Log("測試查詢結束   aliveEnemy  " + aliveEnemy + "aliveAlly " + aliveAlly);
				if (aliveEnemy == 0 || aliveAlly == 0) {
					var result = aliveAlly == 0 ? BattleResult.Lose : BattleResult.Win;
					FinishBattle(result);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Descending order: a unit with Qinggong 12 comes before one with 8. List.Sort is
		/// unstable, so units with equal values have no fixed order.
		/// </summary>
		private int Sorter(BattleUnit a, BattleUnit b)
		{
			return b.Qinggong.CompareTo(a.Qinggong);
		}

		public void Start()
		{
		}

		/// <summary>
		/// Only raises OnResult; the controller's state is not changed.
		/// </summary>
		public void FinishBattle(BattleResult result)
		{
			OnResult?.Invoke(result);
		}

		/// <summary>
		/// Units with HP at or below zero are dropped from the queue while it is searched. When the
		/// queue is empty, Current becomes null and UnitChange is still raised with null, which
		/// marks the end of this turn's order.
		/// </summary>
		public void NextUnit()
		{
			while (UnprocessUnit.Count > 0) {
				Current = UnprocessUnit[0];
				UnprocessUnit.RemoveAt(0);
				if (Current.HP > 0) {
					UnitChange?.Invoke(Current);
					return;
				}
			}

			Current = null;
			UnitChange?.Invoke(Current);
		}

		/// <summary>
		/// Turn starts at 0, so the first call makes it 1. SortUnit receives a copy of the new
		/// order, and later changes to the queue update it separately.
		/// </summary>
		public void NextTurn()
		{
			Turn++;
			UnprocessUnit.Clear();
			UnprocessUnit.AddRange(Unit);
			UnprocessUnit.Sort(Sorter);

			SortUnit.Clear();
			SortUnit.AddRange(UnprocessUnit);

			TurnChange?.Invoke(Turn);
		}

		/// <summary>
		/// The unit leaves the turn lists and goes to DeadUnit but stays in its party list.
		/// UnitRemove is raised before HP is set to 0 and before its HP widget is destroyed.
		/// </summary>
		public void Remove(BattleUnit unit)
		{
			UnprocessUnit.Remove(unit);
			Unit.Remove(unit);
			DeadUnit.Add(unit);
			SortUnit.Remove(unit);
			unit.PrintMessage -= Print;
			UnitRemove?.Invoke(unit);
			unit.HP = 0;
			if (unit.WgUnitHP) {
				unit.WgUnitHP.gameObject.Destroy();
			}
			OnEvent(BattleEventType.UnitRemove, unit);
			// On Master difficulty, with the default lose rule on, losing any Player unit ends the
			// battle as a loss at once.
			if (UseDefaulLose && gameDifficulty == GameDifficulty.Master && unit.UnitParty == Party.Player) {
				FinishBattle(BattleResult.Lose);
			}
		}

		/// <summary>
		/// Unit is re-sorted, but the new unit is appended to the end of UnprocessUnit and
		/// SortUnit, so a unit added mid-turn acts after those already queued. Adding the same unit
		/// twice lists it twice and subscribes its handlers twice.
		/// </summary>
		public void Add(BattleUnit unit)
		{
			Unit.Add(unit);
			Unit.Sort(Sorter);
			UnprocessUnit.Add(unit);
			SortUnit.Add(unit);
			dict[unit.UnitParty].Add(unit);
			unit.Buffer.ForEach(buffer => buffer.Value.SetBattleController(this));
			// Buffs added later are bound to this controller and have their BeginBattle handler
			// run at once, so buffs gained mid-battle still get their start-of-battle setup.
			unit.Buffer.ItemAdded += (id, buffer) => {
				buffer.SetBattleController(this);
				buffer[BattleEventType.BeginBattle]?.Invoke();
			};
			unit.PrintMessage += Print;
			UnitAdd?.Invoke(unit);
		}

		/// <summary>
		/// An unknown formula id leaves the skill's current formula unchanged.
		/// </summary>
		public void ReplaceSkillFormula(ISkillNode skill, string formulaId)
		{
			FormulaItem formulaItem = data.Get<FormulaItem>(formulaId);
			if (formulaItem != null) {
				skill.AttackFormula = formulaItem;
			}
		}

		/// <summary>
		/// <paramref name="unit"/> 在<see cref="BattleController.UnprocessUnit"/>行動順序前進或退後<paramref name="step"/>步
		/// </summary>
		/// <param name="unit"></param>
		public void ChangeQueue(BattleUnit unit, int step)
		{
			var index = UnprocessUnit.IndexOf(unit);
			ChangeQueue(index, step);
		}

		/// <summary>
		/// Indices outside the queue are ignored. Example: with [A,B,C,D], index 1 and step 2, B is
		/// removed to give [A,C,D], then index = clamp(3, 0, 3) = 3 gives [A,C,D,B]. A negative
		/// step moves the unit earlier, stopping at the front. The event receives the requested
		/// step, not the final index.
		/// </summary>
		public void ChangeQueue(int index, int step)
		{
			if (index < 0 || index >= UnprocessUnit.Count) {
				return;
			}
			var unit = UnprocessUnit[index];
			UnprocessUnit.Remove(unit);
			index = Mathf.Clamp(index + step, 0, UnprocessUnit.Count);
			UnprocessUnit.Insert(index, unit);
			SortUnit.Insert(index, unit);
			ChangeQueueIndex?.Invoke(unit, step);
		}

		public bool Waiting()
		{
			return Waiting(Current);
		}

		/// <summary>
		/// Refused when the unit has no AP, or when its last entry is already at the end of the
		/// queue. Current has already been taken off the queue by NextUnit, so FindLastIndex gives
		/// -1; if the queue is then empty, -1 equals Count - 1 and waiting is refused. Otherwise
		/// the unit pays WaitingAP and gets a new entry at the end, and the event reports that last
		/// index.
		/// </summary>
		public bool Waiting(BattleUnit unit)
		{
			if (unit.AP == 0) {
				return false;
			}
			var index = UnprocessUnit.FindLastIndex(b => unit.Equals(b));
			if (index == UnprocessUnit.Count - 1) {
				return false;
			}
			unit.IsWaiting = true;
			unit.AP -= unit.WaitingAP;
			UnprocessUnit.Add(unit);
			SortUnit.Add(unit);
			unit.OnEvent(BattleEventType.Waiting);
			OnEvent(BattleEventType.Waiting);
			ChangeQueueIndex?.Invoke(unit, UnprocessUnit.Count - 1);
			return true;
		}

		public void CreateAttackEvent(Vector3 position, ISkillNode skill, bool needCountAttack)
		{
			CreateAttackEvent(Current, position, skill, needCountAttack);
		}

		/// <summary>
		/// A null skill is silently ignored; nothing resolves until Process runs.
		/// </summary>
		public void CreateAttackEvent(BattleUnit attacker, Vector3 position, ISkillNode skill, bool needCounterAttack)
		{
			if (skill == null) {
				return;
			}

			var eventdata = new AttackEventArgs(attacker, position, skill, needCounterAttack);
			battleEventQueue.Enqueue(eventdata);
		}

		public void CreateInventoryEvent(BattleUnit unit, Vector3 position, InventoryEx item)
		{
			if (item == null) {
				return;
			}
			// The AP cost is read from UseItemAP when the event is queued, not when it is
			// processed.
			var eventdata = new InventoryEventArgs(unit, position, item) { ApCost = unit.UseItemAP };
			battleEventQueue.Enqueue(eventdata);
		}

		public void CreateSimpleAttackEvent(BattleUnit attacker, BattleUnit[] target, int value)
		{
			var eventData = new SimpleAttackEventArgs(attacker, target, value);
			battleEventQueue.Enqueue(eventData);
		}

		/// <summary>
		/// The loop re-checks Count on every pass, so events queued while an earlier one is being
		/// awaited are handled in the same call.
		/// </summary>
		public async Task Process()
		{
			while (battleEventQueue.Count > 0) {
				var battleEvent = battleEventQueue.Dequeue();
				switch (battleEvent) {
					case SimpleAttackEventArgs simpleAttackEvent:
						await simpleAttackProcess.Process(simpleAttackEvent);
						break;
					case InventoryEventArgs inventoryEvent:
						await inentoryProcess.Process(inventoryEvent);
						break;
					case AttackEventArgs attackEvent:
						// Move and charge selectors are chosen by selector type first; any other
						// skill goes to the attack strategy when it affects enemies and to the
						// heal strategy for every other affected type.
						switch (attackEvent.Skill.Selector) {
							case MoveSelector moveSelector:
								await moveProcess.Process(attackEvent);
								break;
							case ChargeSelector chargeSelector:
								await chargeProcess.Process(attackEvent);
								break;
							default:
								if (attackEvent.Skill.AffectedType == Affected.Enemy) {
									await attackProcess.Process(attackEvent);
								}
								else {
									await healProcess.Process(attackEvent);
								}
								break;
						}
						break;
					default:
						Logger.LogError("未處理的戰鬥事件 " + (battleEvent.GetType().Name) + " !!");
						break;
				}
			}
		}

		/// <summary>
		/// Shows each unit's horizontal distance from the point to its edge, which is the centre
		/// distance minus its radius, clamped at 0. Example: 2.5 minus radius 0.5 shows "2.0". When
		/// costAp is above 0, the names of skills that could reach the unit from there are
		/// appended.
		/// </summary>
		public void PointUnitDistance(Vector3 vector3, int costAp)
		{
			for (int i = 0; i < Unit.Count; i++) {
				var unit = Unit[i];
				var distance = (vector3.HorizontalDistance(unit.Position)) - unit.Radius;
				distance = Mathf.Clamp(distance, 0, distance);
				var wgText = costAp > 0 ? distance.ToString("0.0") + GetActiveSkill(vector3, unit, costAp) : distance.ToString("0.0");
				unit.WgUnitHP.Distance = wgText;
			}
		}

		/// <summary>
		/// Checks Current's shortcut slots, skipping -1 entries. A skill qualifies only if it is
		/// affordable after the move, usable with the equipped weapon and aimed at the right side,
		/// and only if its selector collects the unit from pos. Example: AP 10 and move cost 4
		/// leave 6, so a skill costing 7 is skipped. An exception drops only that slot's skill.
		/// </summary>
		private string GetActiveSkill(Vector3 pos, BattleUnit unit, int moveAp)
		{
			var current = Current;
			var skillShortcut = current.Shortcut;
			var ret = string.Empty;
			var subAp = current.AP - moveAp;
			for (int i = 0; i < skillShortcut.Count; i++) {
				if (skillShortcut[i] != -1) {
					try {
						var skill = current.Skills[skillShortcut[i]];
						if (skill.ActionPointCost > subAp) {
							continue;
						}
						var isEnemy = current.IsEnemy(unit);
						if (!current.WeaponCheck(skill.HurtType)) {
							continue;
						}
						// Self-only skills never list; enemy skills need an enemy, and every other
						// affected type needs a non-enemy.
						switch (skill.AffectedType) {
							case Affected.Myself:
								continue;
							case Affected.Enemy:
								if (!isEnemy) {
									continue;
								}
								break;
							default:
								if (isEnemy) {
									continue;
								}
								break;
						}
						BattleUnit[] TMP = new BattleUnit[10];
						if (skill.Selector.Collect(pos, unit.Position, new List<BattleUnit> { unit }, TMP, current.SkillRangeAdd) < 1) {
							continue;
						}
						ret += "\n" + skill.Name;
					}
					catch {
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Orders candidates by full 3D distance, but the y component is zeroed before turning, so
		/// the unit only rotates horizontally. With no enemies the facing is left unchanged.
		/// </summary>
		public void FacedToNearestEnemy(BattleUnit battleUnit)
		{
			var enemys = Unit.Where(item => {
				return (((battleUnit.IsEnemy(item)) && (item != battleUnit)));
			}).OrderBy(item => Vector3.Distance(item.Position, battleUnit.Position));

			if (enemys.Count() > 0) {
				BattleUnit first = enemys.First();
				Vector3 enemyPos = first.Position - battleUnit.Object.transform.position;
				enemyPos.y = 0;
				battleUnit.Object.transform.forward = enemyPos;
				Logger.Log(battleUnit.Id + " faced to " + first.Id);
			}
			else {
				Logger.Log(battleUnit.Id + "看不到敵人所以不轉向");
			}
		}

		public void Print(BattleUnit unit, string messageId, params object[] args)
		{
			Print(unit, MessageType.Message, messageId, args);

		}

		public void Print(MessageType type, string messageId, params object[] args)
		{
			Print(null, type, messageId, args);
		}

		public void Print(string messageId, params object[] args)
		{
			Print(null, MessageType.Message, messageId, args);
		}

		/// <summary>
		/// If formatting fails, the error is logged and the unformatted string is still sent.
		/// Floating unit text shows only the number for Normal, Heal, Mana, Critical and Debuff
		/// messages, and nothing for Release, Combo, Trick and Dodge; any other type keeps the full
		/// text.
		/// </summary>
		public void Print(BattleUnit unit, MessageType type, string messageId, params object[] args)
		{
			var s = data.GetString(messageId);
			try {
				s = string.Format(s, args);
			} catch (Exception e) {
				Logger.LogError(e);
			}
			Logger.Log(s);
			PrintMessage?.Invoke(type, s);
			if (unit != null) {
                switch (type) {
                    case MessageType.Normal:
                    case MessageType.Heal:
                    case MessageType.Mana:
                    case MessageType.Critical:
                    case MessageType.Debuff:
                        // Takes args[2] when it is an int, otherwise args[3]. With PrintProp's
                        // arguments (unit, itemName, castName, value), args[2] is a string, so the
                        // value in args[3] is shown. Callers of these types must pass at least
                        // four arguments unless args[2] is an int.
                        s = (args[2] is System.Int32 ? args[2] : args[3]).ToString();
                        break;
                    case MessageType.Release:
                    case MessageType.Combo:
                    case MessageType.Trick:
                    case MessageType.Dodge:
                        s = string.Empty;
                        break;
                }
                PrintUnitMessage?.Invoke(unit, type, s);
			}
			
		}

		#region ILuaBattleController

		/// <summary>
		/// Case-insensitive, returns the first match, or null if no unit matches.
		/// </summary>
		public BattleUnit this[string id] {
			get {
				return Unit.Find(unit => unit.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
			}
		}

		public List<BattleUnit> this[int party] {
			get {
				return this[(Party)party];
			}
		}

		/// <summary>
		/// Moves the unit between party lists only; its turn order is not affected.
		/// </summary>
		public void ChangeParty(BattleUnit unit, Party party)
		{
			dict[unit.UnitParty].Remove(unit);
			unit.UnitParty = party;
			dict[party].Add(unit);
		}

		/// <summary>
		/// Only names in Config.PredefinedPosition can be used, and a name that already exists
		/// keeps its first radius. Units already inside receive EnterArea before CreateArea is
		/// raised.
		/// </summary>
		public void CreateAreaTrigger(string pointName, float radius)
		{
			if (!Config.PredefinedPosition.ContainsKey(pointName)) {

				return;
			}

			if (!areaTrigger.ContainsKey(pointName)) {
				var position = Config.PredefinedPosition[pointName];
				areaTrigger.Add(pointName, (position, radius, new List<BattleUnit>()));
				CheckUnitArea(pointName);
				CreateArea?.Invoke(pointName, position, radius);
			}
		}

		/// <summary>
		/// The trigger is removed before units are rechecked, so units that were inside it get no
		/// LeaveArea event.
		/// </summary>
		public void RemoveAreaTrigger(string pointName)
		{
			if (areaTrigger.ContainsKey(pointName)) {
				areaTrigger.Remove(pointName);
				CheckUnitArea(pointName);
				RemoveArea?.Invoke(pointName);
			}
		}

		/// <summary>
		/// The integer is cast to SetFlagAction.Method, and calling GetValue applies the change.
		/// </summary>
		public void SetBlackboard(string flagNmae, int method, int value)
		{
			var setFlagAction = new SetBlackboardAction() {
				flagName = flagNmae,
				value = value,
				method = (SetFlagAction.Method)method
			};

			setFlagAction.GetValue();
		}

		/// <summary>
		/// The integer is cast to Operator, and the comparison result is returned.
		/// </summary>
		public bool CheckBlackboard(string flagNmae, int op, int value)
		{
			var setFlagAction = new CheckFlagAction() {
				flagName = flagNmae,
				value = value,
				op = (Operator)op
			};

			return setFlagAction.GetValue();
		}

		/// <summary>
		/// Raises OnResult directly; false reports Lose.
		/// </summary>
		public void Win(bool win = true)
		{
			this.OnResult(win ? BattleResult.Win : BattleResult.Lose);
		}

		/// <summary>
		/// When func is null or holds no function, the callback passed to OpenTalk does nothing.
		/// </summary>
		public void Talk(string id, DynValue func = null)
		{
			OpenTalk?.Invoke(id, () => {
				func?.Function?.Call();
			});
		}

		public void SetAchievementFlag(int mode, string flagName, int value, int method)
		{
			var setAchieveAction = new SetAchievementAction() {
				mode = (AchievementMode)mode,
				flagName = flagName,
				value = value,
				method = (SetFlagAction.Method)method
			};

			setAchieveAction.GetValue();
		}

		/// <summary>
		/// Applies to every unit in the party list, including units removed earlier, which stay
		/// there with HP 0.
		/// </summary>
		public void PartAddBuff(int part, string id)
		{
			this[(Party)part].ForEach(unit => unit.AddBuff(id));
		}

		public void PartRemoveBuff(int part, string id)
		{
			this[(Party)part].ForEach(unit => unit.RemoveBuff(id));
		}

		/// <summary>
		/// Only raises OnCreaterInfo; no unit is created here.
		/// </summary>
		public void CreateInfo(string id, int part, float x, float y, float z)
		{
			OnCreaterInfo?.Invoke(id, (Party)part, new Vector3(x, y, z));
		}

		/// <summary>
		/// Uses the case-insensitive lookup; an unknown id does nothing. After removal the unit's
		/// GameObject is also hidden.
		/// </summary>
		public void RemoveById(string id)
		{
			var unit = this[id];
			if (unit == null) {
				return;
			}
			this.Remove(unit);

			if (unit.Object.activeSelf) {
				unit.Object.SetActive(false);
			}
		}

		public void SetCameraPosition(Vector3 vector3)
		{
			Logger.LogError("camera " + vector3);
			CameraPos?.Invoke(vector3);
		}

		/// <summary>
		/// Slots that the selector does not fill stay null in the returned array of MaxUnitCount
		/// entries.
		/// </summary>
		public BattleUnit[] GetAroundUnit(BattleUnit unit, float distance)
		{
			BattleUnit[] battleUnits = new BattleUnit[MaxUnitCount];
			var selector = new CircleSelector() { MaxRadius = distance };
			selector.Collect(unit.Position, Vector3.zero, Unit, battleUnits, unit.SkillRangeAdd);
			return battleUnits;
		}

		public List<BattleUnit> ExceptUnits(List<BattleUnit> orgin, List<BattleUnit> now)
		{
			// Except also drops duplicates, so each unit appears at most once in the result.
			return orgin.Except(now).ToList();
		}

		public void CreateAttackEvent(BattleUnit attacker, BattleUnit target, ISkillNode skill, bool needCountAttack)
		{
			CreateAttackEvent(attacker, target.Position, skill, needCountAttack);
		}

		/// <summary>
		/// A missing or empty script leaves the unit's current AI in place.
		/// </summary>
		public void ChangeUnitAI(BattleUnit unit, string id)
		{
			string text = resource.LoadString(GameConfig.BattleAIScriptPath + id + ".txt");
			if (text.IsNullOrEmpty()) {
				Logger.Log("找不到 AI 編號 " + id + " !!");
				return;
			}
			unit.AI = new LuaAI(unit, this, text);
		}

		public void PrintLaunch(BattleUnit unit, string message)
		{
			Print(unit, "MsgLaunch", message);
		}

		public void PrintLaunchWithStringTable(BattleUnit unit, string stringTableId)
		{
			string name = data.GetString(stringTableId);
			Print(unit, "MsgLaunch", name);
		}

		/// <summary>
		/// Matches ids with ==, so unlike the string indexer this lookup is case-sensitive.
		/// </summary>
		public void PrintLaunchWithStringTable(string unitId, string stringTableId)
		{
			var unit = Unit.Find(u => u.Id == unitId);
			if (unit == null) {
				Logger.LogError("場上找不到ID = " + unitId + "的戰鬥單位");
				return;
			}

			string name = data.GetString(stringTableId);
			Print(unit, "MsgLaunch", name);
		}

		public void PrintPropDic(BattleUnit unit, string itemName, Dictionary<BattleProperty, int> dic)
		{
			foreach (var item in dic) {
				PrintProp(unit, itemName, item.Key, item.Value);
			}
		}

		/// <summary>
		/// Example: HP -30 selects MsgReduceDueTo, marks it Debuff and prints 30. Properties other
		/// than HP and MP are printed without a unit, so they produce no floating text.
		/// </summary>
		public void PrintProp(BattleUnit unit, string itemName, BattleProperty type, int value)
		{
			string castName = data.GetString("CharacterProperty" + (int)type);
			string messageId = value > 0 ? "MsgAddDueTo" : "MsgReduceDueTo";
			bool debuff = value < 0;
			value = value > 0 ? value : -value;
            if (type == BattleProperty.HP) {
                if (!debuff) {
                    Print(unit, MessageType.Heal, messageId, unit, itemName, castName, value);
                }
                else {
                    Print(unit, MessageType.Debuff, messageId, unit, itemName, castName, value);
                }
            }
            else if (type == BattleProperty.MP) {
                Print(unit, MessageType.Mana, messageId, unit, itemName, castName, value);
            }
            else {
                Print(messageId, unit, itemName, castName, value);
            }
        }

		public void PrintBuffer()
		{
			PrintBuffer(Current);
		}

		public void PrintBuffer(BattleUnit unit)
		{
			var str = new System.Text.StringBuilder(unit.ToString() + " Buffer");
			foreach (var item in unit.Buffer) {
				str.AppendLine("Id = " + item.Key + ", Lua = " + item.Value.Id + ", " + item.Value.Count);
			}
			Print(str.ToString());
		}

		/// <summary>
		/// An empty name is ignored; otherwise the name is appended to BGMPath and played on the
		/// BGM channel.
		/// </summary>
		public void PlayBGM(string bgmName)
		{
			if (bgmName.IsNullOrEmpty()) {
				return;
			}
			var path = GameConfig.BGMPath + bgmName;
			Game.Audio.Play(Audio.GameAudioType.Bgm, path);
		}

		#endregion
	}
}
