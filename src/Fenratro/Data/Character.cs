/*
 * Holds one character's runtime and saved data: properties, equipment, inventory, learned skill
 * tree, talents and level progress built on Upgradeable. Members marked JsonIgnore are not
 * serialized and must be rebuilt after loading, which Initialized does for Nickname and the
 * skill-learned relay. Outside code plugs behaviour in through events: ExpGain rewrites incoming
 * experience, IconCreate supplies HeadSprite, and the change events let listeners react to
 * neigong, nickname and NPC updates. AddExp, SetLevel, the Nickname setter and OnEquipChange raise
 * PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Fenratro.Utility;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Data
{
	/// <summary>
	/// 角色資料: 屬性、等級經驗、裝備、武功、天賦、稱號
	/// </summary>
	public class Character : Upgradeable, ICharacter
	{
		private string m_NicknameID;
		private string m_CurrentNeiGongID;
		private NicknameItem m_Nickname;

		public string Id { get; set; }

		public string SurName { get; set; }

		public string Name { get; set; }

		public string AppearanceID { get; set; }

		public string Description { get; set; }

		public string CharacteristicId { get; set; }

		public Gender Gender { get; set; }

		public CreatureType CreatureType { get; set; }

		public TakeWeaponMode TakeWeaponMode { get; set; }

		public (int start, int end) ResetTime { get; set; }

		public int ReplenushInterval { get; set; }

		public CharacterPropertyArray Data { get; set; } = new CharacterPropertyArray();

		public CharacterEquipArray Equip { get; set; } = new CharacterEquipArray();

		public Inventory Inventory { get; set; } = new Inventory();

		public LearnedSkillTree SkillTree { get; set; } = new LearnedSkillTree();

		public TalentData TalentData { get; set; } = new TalentData();

		public string CurrentQingGongID { get; set; }

		/// <summary>
		/// 變更時發出 NeigongChange
		/// </summary>
		public string CurrentNeiGongID
		{
			get => m_CurrentNeiGongID;
			set
			{
				// Ordinal comparison means assigning the same ID again does nothing and raises no
				// event.
				if (string.Equals(m_CurrentNeiGongID, value, StringComparison.Ordinal))
					return;
				m_CurrentNeiGongID = value;
				// A null or empty ID is still stored, but NeigongChange is raised only for a
				// non-empty one.
				if (!string.IsNullOrEmpty(value))
					NeigongChange?.Invoke(this, value);
			}
		}

		public string NicknameID
		{
			get => m_NicknameID;
			set => m_NicknameID = value;
		}

		[JsonIgnore]
		public NicknameItem Nickname
		{
			get => m_Nickname;
			set
			{
				// Reference equality is used, so a different NicknameItem instance with the same
				// content still raises PropertyChanged.
				if (ReferenceEquals(m_Nickname, value))
					return;
				m_Nickname = value;
				OnPropertyChanged(nameof(Nickname));
			}
		}

		[JsonIgnore]
		public ISkillTree CurrentNeiGong { get; set; }

		[JsonIgnore]
		public AnimationMappingItem AnimationMapping { get; set; }

		/// <summary>
		/// 升級所需經驗的公式 (變數 Level), 沒有時用 Upgradeable 的係數
		/// </summary>
		[JsonIgnore]
		public FormulaItem levelFormula;

		[JsonIgnore]
		public ITalnetRadar TalnetRadar => TalentData;

		[JsonIgnore]
		public Sprite HeadSprite => IconCreate?.Invoke(this);

		/// <summary>
		/// 裝備中的秘笈正在學習的武功
		/// </summary>
		[JsonIgnore]
		public ILearningSkillNode LearningSkillNode
		{
			get
			{
				// Returns null when Equip is null, the book slot is empty, or the book's ItemId
				// has no entry in SkillTree.LearnedSkill.
				var book = Equip?[EquipType.Book];
				if (book == null || book.ItemId == null || SkillTree == null)
					return null;
				return SkillTree.LearnedSkill.TryGetValue(book.ItemId, out var skill) ? skill : null;
			}
		}

		[JsonIgnore]
		public int MaxWeight => Game.Character.Factory.defaultFormulas.GetMaxWeight(this);

		public event PropertyChangedEventHandler PropertyChanged;

		public event Action<Character, string> NeigongChange;

		public event Action<Character, string> SkillLearned;

		public event Action<Character, string> NicknameChange;

		public event Action<Character, NpcItem> NpcDataChange;

		public event Func<Character, Sprite> IconCreate;

		public event Func<Character, int, int> ExpGain;

		public override int GetMaxExpByLevel(int level)
		{
			if (levelFormula == null)
				return base.GetMaxExpByLevel(level);
			// The formula is evaluated with its Level variable bound to the requested level, not
			// the current Level.
			return levelFormula.EvaluateToInt(("Level", level));
		}

		public int GetMaxHpByLevel()
		{
			return Game.Character.Factory.defaultFormulas.GetMaxHpByLevel(this);
		}

		public int GetMaxMpByLevel()
		{
			return Game.Character.Factory.defaultFormulas.GetMaxMpByLevel(this);
		}

		public float GetExpFactor()
		{
			return Game.Character.Factory.defaultFormulas.GetExpFactor(this);
		}

		/// <summary>
		/// 隊伍經驗分配的值域 (等級差 0~50 擷取 25%, 50 以上擷取 10%)
		/// </summary>
		public (float lowRange, float upRange) GetExpDistrubuteRange()
		{
			// The same pair is returned for every character.
			return (0.25f, 0.1f);
		}

		/// <summary>
		/// 加經驗; gain 為 true 時先經過 ExpGain (悟性加成). 升級時加上每級的 MaxHP/MaxMP
		/// </summary>
		public void AddExp(int exp, bool gain = true, bool suppressMessage = false)
		{
			// With several ExpGain subscribers, only the last handler's return value becomes the
			// new exp.
			if (gain && ExpGain != null)
				exp = ExpGain(this, exp);

			int last = Level;
			base.AddExp(exp);
			// Example: going from level 3 to 5 with 20 HP per level gives levels = 2, so MaxHP and
			// HP each rise by 40 in Base. Current HP and MP rise along with their maximums.
			if (Level != last)
			{
				int levels = Level - last;
				int hp = levels * GetMaxHpByLevel();
				int mp = levels * GetMaxMpByLevel();
				Data[CharacterProperty.MaxHP].Base += hp;
				Data[CharacterProperty.HP].Base += hp;
				Data[CharacterProperty.MaxMP].Base += mp;
				Data[CharacterProperty.MP].Base += mp;
				OnPropertyChanged(nameof(Level));
			}
		}

		/// <summary>
		/// Because this hides rather than overrides the base method, a call through an Upgradeable
		/// reference skips PropertyChanged. Unlike AddExp, it adds no HP or MP.
		/// </summary>
		public new void SetLevel(int level)
		{
			base.SetLevel(level);
			OnPropertyChanged(nameof(Level));
		}

		public void AddProperty(CharacterProperty type, int value, bool isExtra = false)
		{
			// Extra and Base are kept apart, so bonuses added to Extra can later be removed
			// without touching Base values.
			if (isExtra)
				Data[type].Extra += value;
			else
				Data[type].Base += value;
		}

		public void PropertiesAdd(Dictionary<CharacterProperty, int> values, bool isExtra)
		{
			foreach (var pair in values)
				AddProperty(pair.Key, pair.Value, isExtra);
		}

		public void PropertiesSub(Dictionary<CharacterProperty, int> values, bool isExtra)
		{
			// Subtraction reuses AddProperty with each value negated, so isExtra must match the
			// call that added them.
			foreach (var pair in values)
				AddProperty(pair.Key, -pair.Value, isExtra);
		}

		public void EquipNickName(string nicknameId)
		{
			// Only raises the event. NicknameID and Nickname are left for listeners to update.
			NicknameChange?.Invoke(this, nicknameId);
		}

		public void SetNpc(NpcItem npc)
		{
			NpcDataChange?.Invoke(this, npc);
		}

		public void OnEquipChange(EquipType type, InventoryEx equip)
		{
			OnPropertyChanged(nameof(Equip));
		}

		/// <summary>
		/// 讀取完成: 接上武功學會的事件, 由 NicknameID 取回稱號 (稱號加成已在存檔的 Extra 中)
		/// </summary>
		public void Initialized()
		{
			// Removing the handler before adding it keeps repeated Initialized calls from
			// subscribing twice.
			SkillTree.SkillLearned -= OnSkillLearned;
			SkillTree.SkillLearned += OnSkillLearned;
			// The nickname is looked up only when an ID is saved and no item is loaded yet, so an
			// already assigned Nickname is kept.
			if (!string.IsNullOrEmpty(NicknameID) && Nickname == null)
				Nickname = Game.Data.Get<NicknameItem>(NicknameID);
		}

		private void OnSkillLearned(string skillId)
		{
			SkillLearned?.Invoke(this, skillId);
		}

		private void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
