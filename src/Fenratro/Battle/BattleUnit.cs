using System;
using System.Collections.Generic;
using System.ComponentModel;
using Artemis;
using EnumsNET;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.UI.Battle;
using Fenratro.Utility;
using MoonSharp.Interpreter;
using UnityEngine;

namespace Fenratro.Battle
{
	/// <summary>
	/// 戰鬥單位: 角色在戰鬥中的數值、裝備、技能、Buffer 與 AI
	/// </summary>
	[MoonSharpUserData]
	public class BattleUnit : IBattleComponent, INotifyPropertyChanged
	{
		/// <summary>
		/// 天賦數值的上限
		/// </summary>
		public const int TalentPropMax = 100;

		private readonly IDataProvider data;
		private readonly Dictionary<BattleProperty, int> property = new Dictionary<BattleProperty, int>();
		private readonly EnumArray<BufferOrder, LuaBattleEvent> events = new EnumArray<BufferOrder, LuaBattleEvent>();
		private bool isWaiting;
		private bool isUsingItem;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// 被選取 (技能範圍內) 時
		/// </summary>
		public event Action OnSelectEvent;

		public event Action OnDeselectEvent;

		public event Action EquipChange;

		public event Action<BattleUnit, string, object[]> PrintMessage;

		public BattleUnit(Character character) : this(character, Game.Data)
		{
		}

		public BattleUnit(Character character, IDataProvider data)
		{
			Character = character;
			this.data = data;
			Buffer = new BattleBufferDictionary(events);
			Buffer.ItemAdded += OnBufferAdded;
			foreach (var member in Enums.GetMembers<CharacterProperty>())
			{
				var prop = member.Value.ToBattleProperty();
				if (prop != BattleProperty.None)
				{
					property[prop] = character.Data[member.Value].Value;
				}
			}
		}

		#region IBattleComponent
		public int this[BattleProperty index]
		{
			get => property.TryGetValue(index, out int value) ? value : 0;
			set
			{
				switch (index)
				{
					case BattleProperty.HP:
						value = Mathf.Clamp(value, 0, MaxHP);
						break;
					case BattleProperty.MP:
						value = Mathf.Clamp(value, 0, MaxMP);
						break;
					case BattleProperty.AP:
						value = Mathf.Clamp(value, 0, MaxAP);
						break;
				}
				if (this[index] == value)
				{
					return;
				}
				property[index] = value;
				OnPropertyChanged(index.ToString());
			}
		}

		public Vector3 Position => Object.transform.position;

		public Vector3 Forward => Object.transform.forward;

		public Entity Owner { get; private set; }

		public float Radius => GameConfig.NpcCapsuleRadius;

		public List<SkillNodeItem> Skills { get; } = new List<SkillNodeItem>();

		public Party UnitParty { get; set; }

		public IBattleAI AI { get; set; }

		public Character Character { get; }

		public int AP { get => this[BattleProperty.AP]; set => this[BattleProperty.AP] = value; }

		public int MaxAP => Character.Data[CharacterProperty.MaxAP].Value;

		public int MP { get => this[BattleProperty.MP]; set => this[BattleProperty.MP] = value; }

		public int MaxMP => Character.Data[CharacterProperty.MaxMP].Value;

		public int HP { get => this[BattleProperty.HP]; set => this[BattleProperty.HP] = value; }

		public int MaxHP => Character.Data[CharacterProperty.MaxHP].Value;

		public float PercentageHP => MaxHP > 0 ? (float)HP / MaxHP : 0;

		public float PercentageAP => MaxAP > 0 ? (float)AP / MaxAP : 0;

		public float PercentageMP => MaxMP > 0 ? (float)MP / MaxMP : 0;

		/// <summary>
		/// 每點精力可移動的距離 (速度)
		/// </summary>
		public float MoveRangePerAP => Mathf.Max(1, Character.Data[CharacterProperty.Speed].Value);

		public float MaxMoveRange => AP * MoveRangePerAP;

		public int SkillRangeAdd { get => this[BattleProperty.SkillRangeAdd]; set => this[BattleProperty.SkillRangeAdd] = value; }

		public bool WeaponCheck(HurtType type)
		{
			switch (type)
			{
				case HurtType.None:
				case HurtType.Less:
				case HurtType.Fight:
				case HurtType.Other:
					return true;
			}
			return GetAttackFromEquip(type) > 0;
		}

		public bool IsEnemy(IBattleComponent other)
		{
			if (other.UnitParty == UnitParty)
			{
				return false;
			}
			const Party allies = Party.Player | Party.Companion;
			return !((allies & UnitParty) != 0 && (allies & other.UnitParty) != 0);
		}

		public float Distance(IBattleComponent other)
		{
			return Position.HorizontalDistance(other.Position);
		}

		public void OnEnabled(Entity e)
		{
			Owner = e;
		}

		public void OnDisabled(Entity e)
		{
		}
		#endregion

		public string Id { get; set; }

		public string Name { get; set; }

		public CreatureType CreatureType { get; set; }

		public GameObject Object { get; set; }

		public Vector3 InitialPosition { get; set; }

		public Sprite Portrait { get; set; }

		public Inventory Inventory { get; set; }

		public List<Area> Area { get; set; }

		public BattleVoice Voices { get; set; }

		public SkillNodeItem CurrentNeiGong { get; set; }

		public SkillNodeItem CounterAttackSkill { get; set; }

		public float HeadHight { get; set; }

		public GameObject Projector { get; set; }

		public WgUnitHP WgUnitHP { get; set; }

		public List<int> Shortcut { get; } = new List<int>();

		public BattleBufferDictionary Buffer { get; }

		public bool IsWaiting
		{
			get => isWaiting;
			set
			{
				isWaiting = value;
				OnPropertyChanged(nameof(IsWaiting));
			}
		}

		public bool IsUsingItem
		{
			get => isUsingItem;
			set
			{
				isUsingItem = value;
				OnPropertyChanged(nameof(IsUsingItem));
			}
		}

		public bool IsDead => HP <= 0;

		public int Level => Character.Level;

		public int Neigong => this[BattleProperty.Neigong];

		public int Qinggong => this[BattleProperty.Qinggong];

		/// <summary>
		/// 每回合回復的精力
		/// </summary>
		public int APRecovery => Character.Data[CharacterProperty.RecoverAP].Value;

		public int UseItemAP => 2;

		public int ChangeWeaponAP => 2;

		public int WaitingAP => 1;

		public int ChangeNeigongAP => 2;

		public bool CanChangeNeigong => AP >= ChangeNeigongAP;

		public int MaxTalentProp => TalentPropMax;

		#region 天賦
		public int Release { get => this[BattleProperty.Release]; set => this[BattleProperty.Release] = value; }

		public int CounterAttack { get => this[BattleProperty.CounterAttack]; set => this[BattleProperty.CounterAttack] = value; }

		public int Trick { get => this[BattleProperty.Trick]; set => this[BattleProperty.Trick] = value; }

		public int Critical { get => this[BattleProperty.Critical]; set => this[BattleProperty.Critical] = value; }

		public int Combo { get => this[BattleProperty.Combo]; set => this[BattleProperty.Combo] = value; }

		public int Dodge { get => this[BattleProperty.Dodge]; set => this[BattleProperty.Dodge] = value; }
		#endregion

		#region 異常狀態
		public int Poisoned => this[BattleProperty.Poisoned];

		public int Injured => this[BattleProperty.Injured];

		public int Wounded => this[BattleProperty.Wounded];

		public int Sealed => this[BattleProperty.Sealed];

		public int Frozen => this[BattleProperty.Frozen];

		public int Dazed => this[BattleProperty.Dazed];

		public int Sprained => this[BattleProperty.Sprained];

		public int Confused => this[BattleProperty.Confused];

		public int Cramped => this[BattleProperty.Cramped];
		#endregion

		public InventoryEx this[EquipType type]
		{
			get => Character.Equip[type];
			set
			{
				Character.Equip[type] = value;
				Character.OnEquipChange(type, value);
				EquipChange?.Invoke();
			}
		}

		public void OnEvent(BattleEventType type, params object[] args)
		{
			foreach (var e in events)
			{
				e.Value?.OnEvent(type, args);
			}
			AI?.OnEvent(type, args);
		}

		/// <summary>
		/// 異常狀態累積: 未滿一半 None, 一半以上 Half, 滿了 All
		/// </summary>
		public Accumulate GetDebufferAccumulate(int value)
		{
			if (value >= MaxTalentProp)
			{
				return Accumulate.All;
			}
			return value >= MaxTalentProp / 2 ? Accumulate.Half : Accumulate.None;
		}

		public Accumulate GetDebufferAccumulate(BattleProperty prop)
		{
			return GetDebufferAccumulate(this[prop]);
		}

		/// <summary>
		/// 裝備上該傷害類型的數值總和
		/// </summary>
		public int GetAttackFromEquip(HurtType type)
		{
			int result = 0;
			foreach (var equip in Character.Equip)
			{
				if (equip.Value != null)
				{
					result += equip.Value.GetHurt(type).Min;
				}
			}
			return result;
		}

		public int GetDefence()
		{
			return GetAttackFromEquip(HurtType.Less) + this[BattleProperty.DamageReduceFactor];
		}

		/// <summary>
		/// 依招式換上持武器的方式
		/// </summary>
		public void WeaponCheckPose(HurtType type)
		{
			switch (type)
			{
				case HurtType.None:
				case HurtType.Less:
				case HurtType.Fight:
				case HurtType.Other:
					Character.TakeWeaponMode = TakeWeaponMode.None;
					break;
				case HurtType.TwoSword:
				case HurtType.TwoBlade:
				case HurtType.BladeSword:
					Character.TakeWeaponMode = TakeWeaponMode.BothHands;
					break;
				default:
					Character.TakeWeaponMode = TakeWeaponMode.OneHand;
					break;
			}
		}

		public bool IsInCounterAttackRange(BattleUnit other)
		{
			return CounterAttackSkill?.Selector != null && IsEnemy(other) && CounterAttackSkill.Selector.RangeCast(this, other);
		}

		public void AddEquipBuff(EquipType type)
		{
			var equip = this[type];
			equip?.EffectId?.ForEach(AddBuff);
			equip?.QuenchEffect?.ForEach(AddBuff);
		}

		public void RemoveEquipBuff(EquipType type)
		{
			var equip = this[type];
			equip?.EffectId?.ForEach(RemoveBuff);
			equip?.QuenchEffect?.ForEach(RemoveBuff);
		}

		public void AddBuff(string id)
		{
			var item = data.Get<BufferItem>(id);
			if (item != null && !item.LuaCode.IsNullOrEmpty())
			{
				Buffer.Add(item);
			}
		}

		public void RemoveBuff(string id)
		{
			Buffer.Remove(id);
		}

		/// <summary>
		/// 播放倒地, 回傳動畫長度
		/// </summary>
		public float Die()
		{
			var animation = Owner?.GetComponent<BattleAnimationComponent>();
			if (animation == null)
			{
				return 0;
			}
			animation.Animator.SetTrigger("Die");
			return animation["Die"]?.length ?? 0;
		}

		public void PlayAnimation(string name)
		{
			var animation = Owner?.GetComponent<BattleAnimationComponent>();
			var clip = Game.Resource.Load<AnimationClip>(GameConfig.NpcAnimationPath + name + ".anim");
			if (animation == null || clip == null)
			{
				return;
			}
			animation[BattleAnimationComponent.State.Skill] = clip;
			animation.Skill = true;
		}

		public void FaceTo(Vector3 position)
		{
			var forward = position - Position;
			forward.y = 0;
			if (forward != Vector3.zero)
			{
				Object.transform.forward = forward;
			}
		}

		public void FaceTo(BattleUnit unit)
		{
			FaceTo(unit.Position);
		}

		public void OnSelecterEnter()
		{
			OnSelectEvent?.Invoke();
		}

		public void OnSelecterLeave()
		{
			OnDeselectEvent?.Invoke();
		}

		public void OnFocus()
		{
			OnSelectEvent?.Invoke();
		}

		private void OnBufferAdded(string id, BattleBuffer buffer)
		{
			buffer.SetBattleUnit(this);
			buffer.Finished += RemoveBuff;
		}

		private void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		public override string ToString()
		{
			return $"{Name}({Id})";
		}
	}
}
