/*
 * Holds one skill node's data: its costs, targeting, damage values, buffs and learning conditions,
 * with change notification for display and editing. After the records are parsed, OnAfterItemParse
 * looks up the linked items, the attack formula, the Lua script text and the icon, and keeps the
 * data provider for later lookups. GetNodeAfterLua clones the node and attaches a BattleBuffer
 * built from the copy to a temporary BattleUnit for its BeginBattle event. It then calls
 * LevelAdjust, which scales attack, mana cost, name and experience need by the character's skill
 * level. That level is cached in _level so each copy is adjusted only once, and the two color
 * methods turn book level and skill level into display colors.
 */
using Artemis;
using FileHelpers;
using Fenratro.Battle;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.Resource;
using Fenratro.Utility;
using MoonSharp.Interpreter;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fenratro.Data

{
	[MoonSharpUserData]
	public partial class SkillNodeItem : Item, ISkillNode, IBaseData, IAfterItemParse, ILuaScript, ICloneable
	{
		private string name;
		private string description;
		/// <summary>
		/// Starts at 1. NeedExpRepeat returns it unchanged for skills that are already levelled,
		/// not owned, or not level-adjustable.
		/// </summary>
		private int needExp = 1;
		private string iconName;
		private SkillNodeType type;
		private float pushDistance;
		private string animationName;
		private int actionPointCost;
		private int manaCost;
		/// <summary>
		/// Defaults to Enemy, which matters because CanAdjustLevel lets an Active skill scale only
		/// when it affects enemies.
		/// </summary>
		private Affected affectedType = Affected.Enemy;
		private UnitSelector selector;
		private string attackFormulaId;
		private FormulaItem attackFormula;
		private AggroType aggroType;
		private int aggroValue;
		private bool isCounter;
		private int basicAttack;
		private HurtType hurtType;
		private float yinAndYang;
		private string luaCode;
		private List<string> luaArgs = new List<string>();
		private SkillTreeItem parent;
		private Sprite icon;

		[Segment("共通")]
		[DisplayName("名稱")]
		[FieldOrder(10)]
		public string Name { get => name; set {
				// Every setter in this class follows this pattern: an equal value returns early,
				// so change notifications fire only on a real change. Strings are compared
				// ordinally.
				if (string.Equals(name, value, StringComparison.Ordinal)) return;
				name = value;
				OnPropertyChanged(nameof(Name));
			}
		}

		[DisplayName("描述")]
		[FieldOrder(11)]
		public string Description { get => description; set {
				if (string.Equals(description, value, StringComparison.Ordinal))
					return;
				description = value;
				OnPropertyChanged(nameof(Description));
			}
		}

		[DisplayName("所需經驗")]
		[FieldOrder(12)]
		public int NeedExp { get => needExp; set {
				if (needExp == value) return;
				needExp = value;
				OnPropertyChanged(nameof(NeedExp));
			}
		}

		[DisplayName("圖片名稱")]
		[FieldOrder(13)]
		public string IconName { get => iconName; set {
				if (string.Equals(iconName, value, StringComparison.Ordinal))
					return;
				iconName = value;
				OnPropertyChanged(nameof(IconName));
			}
		}

		/// <summary>
		/// Parsed from JSON. OnAfterItemParse binds Talent conditions by their Value2 id and
		/// InventoryItem conditions by their Value1 id, and GetLearn filters this list by condition
		/// type.
		/// </summary>
		[DisplayName("學習條件")]
		[Flow.Comment("人物數值 (武功 數值)\r\n擁有的天賦點 (天賦, 0, 天賦點ID)")]
		[FieldOrder(14)]
		[FieldConverter(typeof(JsonConverter<List<Condition>>))]
		public List<Condition> LearningCondition;

		[DisplayName("技能類型")]
		[FieldOrder(15)]
		public SkillNodeType Type { get => type; set {
				if (type == value)
					return;
				type = value;
				OnPropertyChanged(nameof(Type));
			}
		}

		[DisplayName("升級時所要加的數值")]
		[FieldOrder(16)]
		[FieldConverter(typeof(EnumIntDictionaryConverter<CharacterProperty>))]
		public Dictionary<CharacterProperty, int> PropertyAddValue;

		[DisplayName("擊退距離")]
		[Segment("主動技")]
		[FieldOrder(20)]
		public float PushDistance {
			get => pushDistance;
			set {
				if (pushDistance == value) return;
				pushDistance = value;
				OnPropertyChanged(nameof(PushDistance));
			}
		}

		[DisplayName("動畫名稱")]
		[FieldOrder(21)]
		public string AnimationName {
			get => animationName;
			set {
				if (string.Equals(animationName, value, StringComparison.Ordinal))
					return;
				animationName = value;
				OnPropertyChanged(nameof(AnimationName));
			}
		}

		[DisplayName("消耗 AP")]
		[FieldOrder(22)]
		public int ActionPointCost {
			get => actionPointCost;
			set {
				if (actionPointCost == value) return;
				actionPointCost = value;
				OnPropertyChanged(nameof(ActionPointCost));
			}
		}

		[DisplayName("消耗內力")]
		[FieldOrder(23)]
		public int ManaCost {
			get => manaCost;
			set {
				if (manaCost == value) return;
				manaCost = value;
				OnPropertyChanged(nameof(ManaCost));
			}
		}

		[DisplayName("影響單位")]
		[FieldOrder(24)]
		public Affected AffectedType {
			get => affectedType;
			set {
				if (affectedType == value) return;
				affectedType = value;
				OnPropertyChanged(nameof(AffectedType));
			}
		}

		[DisplayName("傷害範圍")]
		[FieldOrder(25)]
		[FieldConverter(typeof(SelectorConverter))]
		public UnitSelector Selector {
			get => selector;
			set {
				// Range is read through Selector.Range, so a change of Range is raised here along
				// with Selector.
				if (selector == value) return;
				selector = value;
				OnPropertyChanged(nameof(Range));
				OnPropertyChanged(nameof(Selector));
			}
		}

		[DisplayName("傷害公式 ID")]
		[FieldOrder(26)]
		public string AttackFormulaId {
			get => attackFormulaId;
			set {
				if (string.Equals(attackFormulaId, value, StringComparison.Ordinal))
					return;
				attackFormulaId = value;
				OnPropertyChanged(nameof(AttackFormulaId));
			}
		}

		[FieldHidden]
		[Flow.Filter]
		public FormulaItem AttackFormula {
			get => attackFormula;
			set {
				if (attackFormula == value)
					return;
				attackFormula = value;
				OnPropertyChanged(nameof(AttackFormula));
			}
		}

		[DisplayName("仇恨作用目標")]
		[FieldOrder(27)]
		public AggroType AggroTarget {
			get => aggroType;
			set {
				if (aggroType == value) return;
				aggroType = value;
				OnPropertyChanged(nameof(AggroTarget));
			}
		}

		[DisplayName("仇恨值")]
		[FieldOrder(28)]
		public int AggroValue {
			get => aggroValue;
			set {
				if (aggroValue == value) return;
				aggroValue = value;
				OnPropertyChanged(nameof(AggroValue));
			}
		}

		/// <summary>
		/// Linked to the buffer list. AddBuffer and RemoveBuffer write the buffer field directly,
		/// so their edits raise no Buffer change notification.
		/// </summary>
		[DisplayName("狀態效果")]
		[FieldOrder(29)]
		[LinkTo(nameof(buffer))]
		public string AttackBufferId;

		[Flow.Filter]
		[FieldHidden]
		public List<BufferItem> buffer;

		[Flow.Filter]
		[FieldHidden]
		public List<BufferItem> Buffer {
			get => buffer;
			set {
				if (buffer == value) return;
				buffer = value;
				OnPropertyChanged(nameof(Buffer));
			}
		}

		[FieldOrder(30)]
		[DisplayName("是反擊")]
		[FieldConverter(typeof(IgnoreCastBoolConverter))]
		public bool IsCounter {
			get => isCounter;
			set {
				if (isCounter == value) return;
				isCounter = value;
				OnPropertyChanged(nameof(IsCounter));
			}
		}

		[DisplayName("基礎傷害")]
		[FieldOrder(31)]
		public int BasicAttack {
			get => basicAttack;
			set {
				if (basicAttack == value) return;
				basicAttack = value;
				OnPropertyChanged(nameof(BasicAttack));
			}
		}

		[DisplayName("傷害類型")]
		[FieldOrder(35)]
		public HurtType HurtType {
			get => hurtType;
			set {
				if (hurtType == value) return;
				hurtType = value;
				OnPropertyChanged(nameof(HurtType));
			}
		}

		[DisplayName("陰陽屬性值(陰(-1) ~ 陽(1))")]
		[FieldOrder(38)]
		public float YinAndYang {
			get => yinAndYang;
			set {
				if (yinAndYang == value) return;
				yinAndYang = value;
				// Also raises changes for the YinYangColor and YinYangText names, so anything
				// bound to them refreshes along with the value.
				OnPropertyChanged("YinYangColor");
				OnPropertyChanged("YinYangText");
				OnPropertyChanged(nameof(YinAndYang));
			}
		}

		/// <summary>
		/// Chooses the script in OnAfterItemParse: empty means the file named after Id, "0" means
		/// no script, and any other value is used as the file name.
		/// </summary>
		[DisplayName("強化檔案")]
		[FieldOrder(40)]
		public string luaFileId;

		[Flow.Filter]
		[FieldHidden]
		public string LuaCode {
			get => luaCode;
			// Only OnAfterItemParse and Clone assign this. A non-empty value is what makes
			// GetNodeAfterLua build the temporary battle unit.
			protected set {
				if (string.Equals(luaCode, value, StringComparison.Ordinal))
					return;
				luaCode = value;
				OnPropertyChanged(nameof(LuaCode));
			}
		}

		[Flow.Filter]
		[FieldHidden]
		private Dictionary<string, object> eventValue;

		[Flow.Filter]
		[FieldHidden]
		public List<string> LuaArgs { get => luaArgs; private set {
				if (luaArgs == value) return;
				luaArgs = value;
				OnPropertyChanged(nameof(LuaArgs));
			}
		}

		[FieldOrder(50)]
		[DisplayName("影響招式(被動技才要填)")]
		[LinkTo(nameof(affectedSkill))]
		public string AffectedSkill;

		[Flow.Filter]
		[FieldHidden]
		public List<SkillNodeItem> affectedSkill;

		/// <summary>
		/// Reads through Selector, so Selector must be set before Range is read.
		/// </summary>
		[Flow.Filter]
		[FieldHidden]
		public float Range => Selector.Range;

		public T GetEventValue<T>(string propName) {
			return default;
		}

		[Flow.Filter]
		[FieldHidden]
		[DisplayName("隸屬於哪本書")]
		public SkillTreeItem Parent {
			get => parent;
			set {
				if (parent == value) return;
				parent = value;
				OnPropertyChanged(nameof(Parent));
			}
		}

		[Flow.Filter]
		[FieldHidden]
		public Sprite Icon {
			get => icon;
			private set {
				if (icon == value) return;
				icon = value;
				OnPropertyChanged(nameof(Icon));
			}
		}

		[FieldHidden]
		[Flow.Filter]
		public BufferOrder Order => BufferOrder.Zero;

		[FieldHidden]
		[Flow.Filter]
		protected IDataProvider data;

		public void OnAfterItemParse(IResourceProvider res, IDataProvider data) {
			// Kept so that AddBuffer, GetSkillLevel, GetSkillLevelMax, NeedExpRepeat and
			// LevelAdjust can call data.Get. Those methods therefore need this method to have run
			// on the item, or on the item a clone was taken from.
			this.data = data;

			if (LearningCondition != null && LearningCondition.Count > 0) {
				foreach (var c in LearningCondition) {
					if (c.Type == ConditionType.Talent) {
						var talent = data.Get<TalentItem>(c.Value2);
						c.SetItem(talent);
					}
					if (c.Type == ConditionType.InventoryItem) {
						var inventory = data.Get<InventoryItem>(c.Value1);
						c.SetItem(inventory);
					}
				}
			}

			if (AttackFormulaId.IsNullOrEmpty() == false) {
				AttackFormula = data.Get<FormulaItem>(AttackFormulaId);
			}

			// Example: with luaFileId empty and Id "sk01", the text at SkillScriptPath +
			// "sk01.txt" is loaded. With luaFileId "0", path stays empty, nothing is loaded and
			// LuaCode keeps its value.
			string path = string.Empty;
			if (luaFileId.IsNullOrEmpty()) {
				path = Id;
			} else if (luaFileId.Equals("0") == false){
				path = luaFileId;
			}
			if (path.IsNullOrEmpty() == false) {
				LuaCode = res.LoadString(GameConfig.SkillScriptPath + path + ".txt");
			}

			if (iconName.IsNullOrEmpty() == false) {
				// SkillIconPath is used as a format string, with iconName as its only argument.
				Icon = res.Load<Sprite>(string.Format(GameConfig.SkillIconPath, iconName));
			}
		}

		/// <summary>
		/// The private- and protected-set members, Id and data are assigned after CopyMemberTo.
		/// buffer gets a new list, so AddBuffer or RemoveBuffer on the copy leaves the original's
		/// list alone, though both lists hold the same BufferItem objects.
		/// </summary>
		public object Clone() {
			var s = new SkillNodeItem();
			this.CopyMemberTo(s);
			s.Icon = Icon;
			s.Id = Id;
			s.LuaCode = LuaCode;
			if (buffer.HasData()) {
				s.buffer = new List<BufferItem>(buffer);
			}
			s.data = data;
			
			return s;
		}

		/// <summary>
		/// Always returns a new list, which is empty when there are no conditions; matching
		/// conditions keep their original order.
		/// </summary>
		public List<Condition> GetLearn(ConditionType type) {
			var l = new List<Condition>();
			if (LearningCondition != null && LearningCondition.Count > 0) {
				foreach (var c in LearningCondition.Where(condition => condition.Type.Equals(type)).ToList()) {
					l.Add(c);
				}
			}

			return l;
		}

		public bool HasBuffer() {
			return Buffer != null && Buffer.Count > 0;
		}

		public override string ToString() {
			return Name;
		}

		/// <summary>
		/// An empty id is logged and ignored. An id the provider cannot resolve is skipped, and an
		/// item whose Id is already in the list is not added twice.
		/// </summary>
		public void AddBuffer(string id) {
			if (id.IsNullOrEmpty()) {
				Logger.Log(GetType().Name + "Lua  " + luaFileId + "  空BUFF?");
				return;
			}
			if (!buffer.HasData())
				buffer = new List<BufferItem>();
			var item = data.Get<BufferItem>(id);
			if (item != null && buffer.FindIndex(b => b.Id.Equals(item.Id)) == -1)
				buffer.Add(item);
		}

		/// <summary>
		/// Removes only the first buffer with a matching Id and logs the removal; an empty list or
		/// an unknown id changes nothing.
		/// </summary>
		public void RemoveBuffer(string buffId) {
			if (buffId.IsNullOrEmpty()) {
				Logger.Log("SkillNodeItem(" + Id + ") Lua  " + luaFileId + " 空 BUFF ??");
				return;
			}
			if (buffer.HasData()) {
				var index = buffer.FindIndex((buff) => buff.Id == buffId);
				if (index >= 0) {
					buffer.RemoveAt(index);
					Logger.Log("移除 BuffId = " + buffId);
				}
			}
		}

		/// <summary>
		/// Each case accepts a short name or the type name. The meaning of the arguments depends on
		/// the shape: for circle and segment, range becomes MinRange and radius becomes MaxRadius,
		/// while rect and charge use degree as Width. An unknown name leaves Selector unchanged.
		/// </summary>
		public void ChangeSelector(string selector, float range, float radius = 0, float direction = 0, float degree = 0) {
			switch (selector) {
				case "single":
				case "UnitSelector":
					Selector = new UnitSelector { Range = range, MinRange = radius };
					break;
				case "air":
				case "UnitAirSelector":
					Selector = new UnitAirSelector { Range = range, MinRange = radius };
					break;
				case "circle":
				case "CircleSelector":
					Selector = new CircleSelector { MinRange = range, MaxRadius = radius };
					break;
				case "segment":
				case "SegmentSelector":
					Selector = new SegmentSelector { MinRange = range, MaxRadius = radius, Direction = direction, Degree = degree };
					break;
				case "rect":
				case "RectangleSelector":
					Selector = new RectangleSelector { MinLength = range, MaxLength = radius, Direction = direction, Width = degree };
					break;
				case "move":
				case "MoveSelector":
					Selector = new MoveSelector { Range = range };
					break;
				case "charge":
				case "ChargeSelector":
					Selector = new ChargeSelector { MinLength = range, MaxLength = radius, Direction = direction, Width = degree };
					break;
				case "moveCircle":
				case "MovableCircleSelector":
					Selector = new MovableCircleSelector { MinRadius = range, MaxRadius = radius };
					break;
				case "blink":
				case "BlinkSelector":
					Selector = new BlinkSelector { Range = range, MinRange = radius };
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Works on a clone so the shared data item keeps its base values. The Lua step runs only
		/// when a script was loaded, but LevelAdjust always runs on the copy.
		/// </summary>
		public SkillNodeItem GetNodeAfterLua(Character model) {
			var node = Clone() as SkillNodeItem;
			if (node.LuaCode.IsNullOrEmpty() == false) {
				var unit = new BattleUnit(model) { Inventory = model.Inventory };
				var battleBuffer = new BattleBuffer(node);
				unit.Buffer.Add(battleBuffer);
				unit.OnEvent(BattleEventType.BeginBattle);
			}
			node.LevelAdjust(model);
			return node;
		}

		/// <summary>
		/// Operative skills always scale with level; Active skills scale only when they affect
		/// enemies.
		/// </summary>
		public bool CanAdjustLevel() {
			return Type == SkillNodeType.Operative || (AffectedType == Affected.Enemy && Type == SkillNodeType.Active);
		}

		/// <summary>
		/// A value of -1 from the skill tree means no stored level, so the default formula or the
		/// fallback supplies one. Example fallback: a book level of 2 and a difficulty of 3 (as
		/// ints) give 5 + 2 * 3 = 11.
		/// </summary>
		public int GetSkillLevel(Character c) {
			var level = c.SkillTree.GetSkillLevel(Id);
			if (level != -1) 
				return level;
			
			var f = data.Get<FormulaItem>("fm_skilllevel_default");
			if (f == null) 
				return 5 + (int)Parent.Level * (int)Game.PlayData.Difficulty;
			return f.EvaluateToInt(("Difficulty", (int)Game.PlayData.Difficulty), ("BookLevel", (int)Parent.Level), ("CharacterLevel", c.Level));
		}

		/// <summary>
		/// Non-adjustable skills cap at 1. The fallback gives book level * 5 + 5, so a book level
		/// of 2 caps at 15.
		/// </summary>
		public int GetSkillLevelMax(Character c) {
			if (CanAdjustLevel() == false)
				return 1;
			var f = data.Get<FormulaItem>("fm_skilllevel_max");
			if (f == null)
				return (int)Parent.Level * 5 + 5;
			return f.EvaluateToInt(("Difficulty", (int)Game.PlayData.Difficulty), ("BookLevel", (int)Parent.Level), ("CharacterLevel", c.Level));
		}

		public int NeedExpRepeat(Character c) {
			// LevelAdjust assigns NeedExp from this method before it sets _level. A non-zero
			// _level therefore means NeedExp has already been scaled, and returning it keeps the
			// scaling from compounding.
			if (_level != 0) {
				return NeedExp;
			}

			if (c.SkillTree.HasSkill(Id) == false || CanAdjustLevel() == false) {
				return NeedExp;
			}

			var r = GetSkillLevel(c);
			var max = GetSkillLevelMax(c);
			// The level used is capped at the maximum, the same way LevelAdjust caps it.
			var skillLevel = Math.Min(r, max);

			var baseFactor = c.GetExpFactor();
			var f = data.Get<FormulaItem>("fm_skilllevel_expneed");
			if (f == null) {
				// Example fallback: NeedExp 100, exp factor 1.0, skill level 10, 8 skills learned
				// and 2 of them expert. That gives steps = 8 - 2 - 5 = 1, and 100 * 1.0 * 1.0 *
				// 1.1^1 = 110. With fewer than five non-expert skills the steps go negative and
				// the cost shrinks.
				var usedSkillSepts = (c.SkillTree.LearnedSkill.Count - c.SkillTree.GetExpertSkillCount()) - 5;
				return (int)(NeedExp * baseFactor * (skillLevel * 0.1) * Math.Pow(1.1, usedSkillSepts));
			}
			// ExpFactor is passed as an int percentage, so a factor of 1.25 becomes 125.
			return f.EvaluateToInt(("SkillLevel", skillLevel), ("NeedExp", NeedExp),
				("Expert", c.SkillTree.GetExpertSkillCount()), ("Learned", c.SkillTree.LearnedSkill.Count),
				("ExpFactor", (int)(baseFactor * 100)));
		}

		public bool ForceShowCondition() {
			return _forceShowCondition;
		}

		[FieldHidden]
		[Flow.Filter]
		private int _level;

		[FieldHidden]
		[Flow.Filter]
		private bool _levelAdjusted;

		[FieldHidden]
		[Flow.Filter]
		private bool _forceShowCondition;

		public void LevelAdjust(Character c) {
			// A _level of 0 means this copy has not been adjusted yet. Unowned or non-adjustable
			// skills are marked with level 1 and keep their values.
			if (_level == 0) {
				if (c.SkillTree.HasSkill(Id) && CanAdjustLevel()) {
					var r = GetSkillLevel(c);
					var max = GetSkillLevelMax(c);
					var level = Math.Min(r, max);

					var basicAttackF = data.Get<FormulaItem>("fm_skilllevel_basicattack");
					if (basicAttackF != null) {
						BasicAttack = basicAttackF.EvaluateToInt(("SkillLevel", level), ("BasicAttack", BasicAttack), ("ApCost", ActionPointCost));
					} else {
						// The exponent grows with the AP cost: AP 5 gives 1.0, and AP 0 gives 1.5.
						// Example: BasicAttack 100 at level 10 with AP 5 is 100 * 1.5^1.0 = 150.
						// At level 5 the base is 1.0, so the attack stays the same.
						var apExponential = ActionPointCost > 0 ? ActionPointCost * 0.1 + 0.5 : 1.5;
						BasicAttack = (int)(BasicAttack * Math.Pow((level * 0.1) + 0.5, apExponential));
					}

					var manaCostF = data.Get<FormulaItem>("fm_skilllevel_manacost");
					if (manaCostF != null) {
						ManaCost = manaCostF.EvaluateToInt(("SkillLevel", level), ("MpCost", ManaCost), ("ApCost", ActionPointCost));
					} else {
						// Level 5 leaves the mana cost as it is; level 10 multiplies it by 1.5.
						ManaCost = (int)(ManaCost * (level * 0.1 + 0.5));
					}

					// Appends the level as a Chinese numeral followed by 層. The once-only guard
					// keeps this suffix from being added twice.
					Name = Name + " " + ChineseTime.GetNum(level) + "層";
					NeedExp = NeedExpRepeat(c);
					// True while the character's stored level is still below the cap, so the
					// learning conditions stay shown.
					_forceShowCondition = r < max;
					_level = level;
				} else {
					_level = 1;
				}
			}
		}

		/// <summary>
		/// Parent must be set. Levels not listed here show as white.
		/// </summary>
		public Color GetBookLevelColor() {
			switch (Parent.Level) {
				case InventoryLevel.White:
					return Color.white;
				case InventoryLevel.Green:
					return new Color(0.07f, 1f, 0.44f, 1f);
				case InventoryLevel.Blue:
					return new Color(0.16f, 0.65f, 1f, 1f);
				case InventoryLevel.Purple:
					return new Color(0.76f, 0.18f, 1f, 1f);
				case InventoryLevel.Special:
					return new Color(1f, 0.91f, 0.16f, 1f);
				default:
					return Color.white;
			}
		}

		/// <summary>
		/// Uses the adjusted _level: levels up to 5 are white; 6 to 10 blend white to lime, so
		/// level 8 is 60% of the way to lime; 11 to 15 blend lime to blue; 16 to 20 blend blue to
		/// purple; and 21 and above are purple.
		/// </summary>
		public Color GetSkillLevelColor() {
			var level = _level;
			Color lime = new Color(0.07f, 1f, 0.44f, 1f);
			Color blue = new Color(0.16f, 0.65f, 1f, 1f);
			Color purple = new Color(0.76f, 0.18f, 1f, 1f);

			if (level < 6) {
				return Color.white;
			} else if (level < 11) {
				return Color.Lerp(Color.white, lime, (level - 5) / 5.0f);
			} else if (level < 16) {
				return Color.Lerp(lime, blue, (level - 10) / 5.0f);
			} else if (level < 21) {
				return Color.Lerp(blue, purple, (level - 15) / 5.0f);
			} else {
				return purple;
			}
		}
	}
}
