/*
 * Keeps the live characters by id and wires each one to the shared CharacterEventHandler. Adding a
 * character first runs OnInitial to apply its stored bonuses, then subscribes the handler's
 * methods; removing it unsubscribes them. The indexer creates a missing character through the
 * factory on first read. Reset must be called before Add, Remove or the indexer are used, because
 * those touch dict directly. CharacterDictionary matches keys case-insensitively and uses a custom
 * MessagePack formatter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Fenratro.Utility;

namespace Fenratro.Data
{
    [MessagePack.MessagePackFormatter(typeof(Converter.CharacterDictionaryFormatter))]
    public class CharacterDictionary : Dictionary<string, Character>
    {
        /// <summary>
        /// Case-insensitive keys, so "player" and "Player" refer to the same entry.
        /// </summary>
        public CharacterDictionary() : base(StringComparer.OrdinalIgnoreCase) { }
        public CharacterDictionary(int count) : base(count, StringComparer.OrdinalIgnoreCase) { }
    }

    public class CharacterManager
    {
        private CharacterEventHandler eventHandler;
        private IDictionary<string, Character> dict;
        public CharacterFactory Factory { get; private set; }

        public Character this[string index]
        {
            get
            {
                // A missing id creates the character on first read. Any failure is rethrown with
                // the id and the inner exception's text.
                if (!dict.ContainsKey(index))
                {
                    try
                    {
                        Character character = Factory.Create(index);
                        Add(index, character);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("建立角色的過程中發生錯誤 ID = " + index + " , 其他資訊: " + ex);
                    }
                }
                return dict[index];
            }
            set
            {
                // Setting null only removes the entry. Setting a character replaces the old one,
                // unsubscribing it and running OnInitial on the new one.
                if (dict.ContainsKey(index) && dict[index] != null)
                {
                    Remove(index);
                }
                if (value != null)
                {
                    Add(index, value);
                }
            }
        }

        public CharacterManager(CharacterFactory factory, CharacterEventHandler eventHandler)
        {
            this.Factory = factory;
            this.eventHandler = eventHandler;
        }

        

        /// <summary>
        /// Unsubscribes every character of the previous dictionary, then adopts the given
        /// dictionary itself and runs AddEvent on each entry, which applies OnInitial's bonuses to
        /// each.
        /// </summary>
        public void Reset(IDictionary<string, Character> dict)
        {
            if (this.dict != null)
            {
                foreach (var item in this.dict)
                {
                    RemoveEvent(item.Value);
                }
            }

            this.dict = dict;

            foreach (var item in this.dict)
            {
                AddEvent(item.Value);
            }
        }


        public bool ContainsKey(string id)
        {
            // Only this method tolerates a dictionary that has not been set yet.
            if (dict == null)
            {
                return false;
            }
            return dict.ContainsKey(id);
        }

        public void Add(string id, Character character)
        {
            // A replaced character is unsubscribed before the new one is wired, so the old object
            // no longer reaches the handler.
            if (dict.ContainsKey(id))
            {
                Remove(id);
            }
            AddEvent(character);
            dict.Add(id, character);
        }

        private void AddEvent(Character character)
        {
            // Runs on every add, before subscribing, so OnInitial's own call to OnNeigongChange is
            // direct rather than through the event.
            eventHandler.OnInitial(character);
            character.NeigongChange += eventHandler.OnNeigongChange;
            character.SkillLearned += eventHandler.OnSkillLearned;
            character.NicknameChange += eventHandler.OnEquipNickName;
            character.NpcDataChange += eventHandler.OnNpcDataChange;
            character.IconCreate += eventHandler.OnIconCreate;
            character.ExpGain += eventHandler.OnAddExp;
        }

        public bool Remove(string id)
        {
            if (!dict.ContainsKey(id))
            {
                return false;
            }
            // Unsubscribes before removing, while the character is still reachable by id.
            RemoveEvent(dict[id]);
            return dict.Remove(id);
        }

        private void RemoveEvent(Character character)
        {
            character.NeigongChange -= eventHandler.OnNeigongChange;
            character.SkillLearned -= eventHandler.OnSkillLearned;
            character.NicknameChange -= eventHandler.OnEquipNickName;
            character.NpcDataChange -= eventHandler.OnNpcDataChange;
            character.IconCreate -= eventHandler.OnIconCreate;
            character.ExpGain -= eventHandler.OnAddExp;
        }

        
    }
}
