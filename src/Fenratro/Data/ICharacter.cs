/*
 * Character data that also levels up and raises PropertyChanged: identity, sprite, equipment,
 * skills, talents, inventory and a property array, plus a way to add to one property.
 */
using MessagePack;
using System.ComponentModel;
using UnityEngine;

namespace Fenratro.Data
{
    public interface ICharacter : IUpgradable, INotifyPropertyChanged
    {
        string Id { get; }

        string SurName { get; }

        string Name { get; }

        string AppearanceID { get; }

        string Description { get; }

        Sprite HeadSprite { get; }

        /// <summary>
        /// One of four settable members, along with TakeWeaponMode, Nickname and SkillTree; the
        /// rest are read-only.
        /// </summary>
        CharacterEquipArray Equip { get; set; }

        CreatureType CreatureType { get; }

        TakeWeaponMode TakeWeaponMode { get; set; }

        int MaxWeight { get; }

        ITalnetRadar TalnetRadar { get; }

        NicknameItem Nickname { get; set; }

        ILearningSkillNode LearningSkillNode { get; }

        LearnedSkillTree SkillTree { get; set; }

        ISkillTree CurrentNeiGong { get; }

        CharacterPropertyArray Data { get; }

        Inventory Inventory { get; }

        AnimationMappingItem AnimationMapping { get; }

        Gender Gender { get; }

        /// <summary>
        /// isExtra is optional and is false when omitted.
        /// </summary>
        void AddProperty(CharacterProperty type, int value, bool isExtra = false);
    }
}
