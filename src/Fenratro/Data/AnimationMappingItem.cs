/*
 * Holds one character's animation mapping: named motion slots that each hold a clip name, plus a
 * Dictionary of battle idle clips keyed by TakeWeaponPose. Every property setter skips the
 * assignment when the new value matches the old one, using ordinal comparison for strings and
 * reference comparison for the dictionary. Otherwise it stores the value and raises
 * OnPropertyChanged with the property's name. Enumerating the item walks the single-clip slots as
 * (Name, ClipName) pairs, so callers can visit every mapped clip without naming each property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FileHelpers;
using UnityEngine;

namespace Fenratro.Data
{
    public class AnimationMappingItem : Item, IEnumerable<(string Name, string ClipName)>
    {
        private string _name;
        private string _idle;
        private string _walk;
        private string _beginWalk;
        private string _endWalk;
        private string _run;
        /// <summary>
        /// Battle idle clips, one per weapon pose. Unlike the other slots, this is not a single
        /// clip, and it is left out of enumeration.
        /// </summary>
        private Dictionary<TakeWeaponPose, string> _battleIdle;
        private string _battleWalk;
        private string _dodge;
        private string _hurt;
        private string _die;
        private string _useItem;
        private string _skill;
        private string _skillContinue;
        private string _skillFinal;
        private string _beginCast;
        private string _cast;
        private string _endCast;

        /// <summary>
        /// FieldOrder values only rank columns against each other. For example, 31 and 32 put
        /// BeginWalk and EndWalk between Walk (30) and Run (40).
        /// </summary>
        [FieldOrder(10)]
        public string Name { get => _name; set { if (string.Equals(_name, value, StringComparison.Ordinal)) { return; } _name = value; OnPropertyChanged("Name"); } }

        [FieldOrder(20)]
        public string Idle { get => _idle; set { if (string.Equals(_idle, value, StringComparison.Ordinal)) { return; } _idle = value; OnPropertyChanged("Idle"); } }

        [FieldOrder(30)]
        public string Walk { get => _walk; set { if (string.Equals(_walk, value, StringComparison.Ordinal)) { return; } _walk = value; OnPropertyChanged("Walk"); } }

        [FieldOrder(31)]
        public string BeginWalk { get => _beginWalk; set { if (string.Equals(_beginWalk, value, StringComparison.Ordinal)) { return; } _beginWalk = value; OnPropertyChanged("BeginWalk"); } }

        [FieldOrder(32)]
        public string EndWalk { get => _endWalk; set { if (string.Equals(_endWalk, value, StringComparison.Ordinal)) { return; } _endWalk = value; OnPropertyChanged("EndWalk"); } }

        [FieldOrder(40)]
        public string Run { get => _run; set { if (string.Equals(_run, value, StringComparison.Ordinal)) { return; } _run = value; OnPropertyChanged("Run"); } }

        /// <summary>
        /// The whole dictionary is one cell, read and written through
        /// EnumStringDictionaryConverter&lt;TakeWeaponPose&gt;.
        /// </summary>
        [FieldOrder(100)]
        [FieldConverter(typeof(EnumStringDictionaryConverter<TakeWeaponPose>))]
        public Dictionary<TakeWeaponPose, string> BattleIdle { get => _battleIdle; set { if (ReferenceEquals(_battleIdle, value)) { return; } _battleIdle = value; OnPropertyChanged("BattleIdle"); } }

        [FieldOrder(110)]
        public string BattleWalk { get => _battleWalk; set { if (string.Equals(_battleWalk, value, StringComparison.Ordinal)) { return; } _battleWalk = value; OnPropertyChanged("BattleWalk"); } }

        [FieldOrder(120)]
        public string Dodge { get => _dodge; set { if (string.Equals(_dodge, value, StringComparison.Ordinal)) { return; } _dodge = value; OnPropertyChanged("Dodge"); } }

        [FieldOrder(130)]
        public string Hurt { get => _hurt; set { if (string.Equals(_hurt, value, StringComparison.Ordinal)) { return; } _hurt = value; OnPropertyChanged("Hurt"); } }

        [FieldOrder(140)]
        public string Die { get => _die; set { if (string.Equals(_die, value, StringComparison.Ordinal)) { return; } _die = value; OnPropertyChanged("Die"); } }

        [FieldOrder(150)]
        public string UseItem { get => _useItem; set { if (string.Equals(_useItem, value, StringComparison.Ordinal)) { return; } _useItem = value; OnPropertyChanged("UseItem"); } }

        [FieldOrder(200)]
        public string Skill { get => _skill; set { if (string.Equals(_skill, value, StringComparison.Ordinal)) { return; } _skill = value; OnPropertyChanged("Skill"); } }

        [FieldOrder(210)]
        public string SkillContinue { get => _skillContinue; set { if (string.Equals(_skillContinue, value, StringComparison.Ordinal)) { return; } _skillContinue = value; OnPropertyChanged("SkillContinue"); } }

        [FieldOrder(220)]
        public string SkillFinal { get => _skillFinal; set { if (string.Equals(_skillFinal, value, StringComparison.Ordinal)) { return; } _skillFinal = value; OnPropertyChanged("SkillFinal"); } }

        [FieldOrder(230)]
        public string BeginCast { get => _beginCast; set { if (string.Equals(_beginCast, value, StringComparison.Ordinal)) { return; } _beginCast = value; OnPropertyChanged("BeginCast"); } }

        [FieldOrder(240)]
        public string Cast { get => _cast; set { if (string.Equals(_cast, value, StringComparison.Ordinal)) { return; } _cast = value; OnPropertyChanged("Cast"); } }

        [FieldOrder(250)]
        public string EndCast { get => _endCast; set { if (string.Equals(_endCast, value, StringComparison.Ordinal)) { return; } _endCast = value; OnPropertyChanged("EndCast"); } }

        /// <summary>
        /// Yields 16 pairs in fixed order: the slot name as a literal string and the clip as
        /// currently stored, null included. Name and BattleIdle are not part of the sequence. As an
        /// iterator, it reads each property only when the caller advances to it, so changes made
        /// mid-loop show up in later pairs.
        /// </summary>
        public IEnumerator<(string Name, string ClipName)> GetEnumerator()
        {
            yield return ("Idle", Idle);
            yield return ("Walk", Walk);
            yield return ("BeginWalk", BeginWalk);
            yield return ("EndWalk", EndWalk);
            yield return ("Run", Run);
            yield return ("BattleWalk", BattleWalk);
            yield return ("Dodge", Dodge);
            yield return ("Hurt", Hurt);
            yield return ("Die", Die);
            yield return ("UseItem", UseItem);
            yield return ("Skill", Skill);
            yield return ("SkillContinue", SkillContinue);
            yield return ("SkillFinal", SkillFinal);
            yield return ("BeginCast", BeginCast);
            yield return ("Cast", Cast);
            yield return ("EndCast", EndCast);
        }

        /// <summary>
        /// The cast to the unnamed tuple type is the same interface type, because tuple element
        /// names are not part of the type. This call therefore forwards to the typed enumerator
        /// above instead of calling itself.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<(string, string)>)this).GetEnumerator();
        }
    }
}
