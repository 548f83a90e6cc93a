/*
 * Wraps a Character as an entity component and forwards almost every property straight to it. When
 * the component is enabled, it takes the NpcItem from the entity's NpcObjectComponent, if there is
 * one, and hands it to Character.SetNpc. From then on, SurName, Name and AppearanceID read from
 * the NPC instead of the character. Their setters still write to the Character, so a value set
 * while an NPC is attached does not show through the getter. Properties marked JsonIgnore are
 * skipped when Newtonsoft.Json serializes this object.
 */
using Artemis.Interface;
using Fenratro.Features;

using UnityEngine;

namespace Fenratro.Data
{
    public class CharacterData : IGameComponent
    {
        public Character Character { get; private set; }
        public int Level => Character.Level;

        public string Id
        {
            get => Character.Id;
            set => Character.Id = value;
        }

        [Newtonsoft.Json.JsonIgnore]
        public string SurName
        {
            // A character backed by an NPC reports an empty surname, because the NpcItem's Name is
            // used as the full display name.
            get => (npc != null) ? string.Empty : Character.SurName;
            set => Character.SurName = value;
        }

        [Newtonsoft.Json.JsonIgnore]
        public string Name {
            get => (npc != null) ? npc.Name : Character.Name;
            set => Character.Name = value;
        }

        [Newtonsoft.Json.JsonIgnore]
        public string AppearanceID {
            // With an NPC attached, the id comes from the NPC's Appearance object, not from the
            // character's own AppearanceID.
            get => (npc != null) ? npc?.Appearance.Id : Character.AppearanceID;
            set => Character.AppearanceID = value;
        }

        [Newtonsoft.Json.JsonIgnore]
        public string Description {
            get => Character.Description;
            set => Character.Description = value;
        }

        [Newtonsoft.Json.JsonIgnore]
        public Sprite HeadSprite => Character.HeadSprite;

        public Utility.EventBasedEnumArray<EquipType, InventoryEx> Equip => Character.Equip;

        public TakeWeaponMode TakeWeaponMode { get => Character.TakeWeaponMode; set => Character.TakeWeaponMode = value; }
        public CreatureType CreatureType { get => Character.CreatureType; }

        public string NicknameID {
            get => Character.NicknameID;
            set => Character.NicknameID = value;
        }

        [Newtonsoft.Json.JsonIgnore]
        public NicknameItem Nickname {
            get => Character.Nickname;
            set => Character.Nickname = value;
        }

        public TalentData TalentData => Character.TalentData;

        [Newtonsoft.Json.JsonIgnore]
        public ISkillTree CurrentNeiGong => Character.CurrentNeiGong;

        public string CurrentNeiGongID
        {
            get => Character.CurrentNeiGongID;
            set => Character.CurrentNeiGongID = value;
        }

        public string CurrentQingGongID
        {
            get => Character.CurrentQingGongID;
            set => Character.CurrentQingGongID = value;
        }

        public CharacterPropertyArray Data => Character.Data;

        public LearnedSkillTree SkillTree => Character.SkillTree;

        [Newtonsoft.Json.JsonIgnore]
        public ILearningSkillNode LearningSkillNode => Character.LearningSkillNode;

        public Inventory Inventory => Character.Inventory;

        [Newtonsoft.Json.JsonIgnore]
        public (int start, int end) ResetTime => Character.ResetTime;
        [Newtonsoft.Json.JsonIgnore]
        public int ReplenushInterval => Character.ReplenushInterval;

        public int MaxWeight => Character.MaxWeight;
        public int Weight => Character.Equip.Weight;
        /// <summary>
        /// Exposes the same TalentData object through the ITalnetRadar interface, not a separate
        /// copy.
        /// </summary>
        public ITalnetRadar TalnetRadar => TalentData;
        /// <summary>
        /// Recomputed from Character.GetExpFactor on every read, so it follows the current stats.
        /// </summary>
        public float ExpFactor => Character.GetExpFactor();

        /// <summary>
        /// Stays null until OnEnabled runs, and is null whenever the entity has no
        /// NpcObjectComponent.
        /// </summary>
        private NpcItem npc;

        public CharacterData(Character character)
        {
            this.Character = character;
        }

        public void AddExp(int value)
        {
            // Guards against a null Character passed to the constructor; otherwise the call is
            // ignored.
            if (Character != null)
            {
                Character.AddExp(value, true, false);
            }
        }

        /// <summary>
        /// Does nothing, so the last NPC assignment stays in place after the entity is disabled.
        /// </summary>
        public void OnDisabled(Artemis.Entity e)
        {

        }
        public void OnEnabled(Artemis.Entity e)
        {
            // Runs on each enable; a missing component sets npc to null and passes null to SetNpc.
            npc = e.GetComponent<NpcObjectComponent>()?.Npc;
            Character.SetNpc(npc);
        }
    }
}
