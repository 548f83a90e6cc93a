/*
 * Tracks the party as a map from entity id to character id and resolves entities through the
 * entity manager. Adding a member checks its input and, for anyone but the player, moves the
 * recruit's inventory into the shared one through InventoryAction. It then registers nickname Lua
 * events, raises TeammateAdded, queues join dialogue, hooks property changes and seeds skill
 * shortcuts. Removing a member unhooks that handler, resets culling and raises
 * OnTeammateRemovedByEntityId, which the constructor wires to GameData.TemmateRemove. Dialogue
 * waits in PendingTalkItemId and plays one entry at a time through StartInteractTalk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Artemis;
using Artemis.Interface;
using Fenratro.Battle;
using Fenratro.Events;
using Fenratro.FSM.Main;
using Fenratro.Flow;
using Fenratro.Utility;
using Fenratro.Features;
using UnityEngine;

namespace Fenratro.Data
{
    public class Teammate : ITeammate
    {
        private IEntityManager _entityManager;
        private EventRouter _events;
        private GameData _playData;
        /// <summary>
        /// Keys are entity ids and values are character ids. AddByEntityID keeps both unique by
        /// rejecting a repeated key and also a repeated value.
        /// </summary>
        private Dictionary<string, string> characterIdByEntityId = new Dictionary<string, string>();
        public event Action<string> OnTeammateAddedByEntityId, OnTeammateRemovedByEntityId;
        /// <summary>
        /// The cap is the configured count plus two, so a config value of 4 allows 6 entries.
        /// </summary>
        public int TeammateMaxCount => GameConfig.TeammatesMaxCount+2;

        public Teammate(IEntityManager entityManager, EventRouter router, GameData playData)
        {
            _entityManager = entityManager;
            _events = router;
            _playData = playData;
            // Because of this subscription, every successful RemoveByEntityID also notifies
            // GameData.
            OnTeammateRemovedByEntityId += _playData.TemmateRemove;
        }

        #region Add
        public AddTeammateResult AddByEntityID(string entityId)
        {
            // The checks run in order: empty id, already present, party full, no entity, no
            // CharacterData. The first one that fails decides the result, and nothing has been
            // changed at that point.
            if (string.IsNullOrEmpty(entityId)) {
                Logger.LogError("Entity Id (NPC Id) 是空值或 Null.");
                return AddTeammateResult.OthersProblem;
            }
            if (characterIdByEntityId.ContainsKey(entityId)) {
                Logger.LogError($"已有隊友 Entity Id (NPC Id) : {entityId} ");
                return AddTeammateResult.AlreadyExists;
            }

            // Checked with >=, while IsFull uses == on the same count.
            if (characterIdByEntityId.Count >= TeammateMaxCount) {
                Logger.LogError($"隊伍已達人數上限 [{TeammateMaxCount}]");
                return AddTeammateResult.Full;
            }

            var entity = _entityManager.GetEntity(entityId);
            if (entity == null) {
                Logger.LogError($"Entity Id (NPC Id) : {entityId} 沒有這個 Entity");
                return AddTeammateResult.OthersProblem;
            }
            var data = entity.GetComponent<CharacterData>();
            if (data == null) {
                Logger.LogError($"Entity Id (NPC Id) : {entityId} 沒有 CharacterData");
                return AddTeammateResult.OthersProblem;
            }
            var characterId = data.Id;
            // The same character under another entity id is also reported as AlreadyExists.
            if (characterIdByEntityId.ContainsValue(characterId)) {
                Logger.LogError($"其他隊友有相同的 Character Id : {characterId} ");
                return AddTeammateResult.AlreadyExists;
            }
            // The member is recorded and the added event fires before the inventory, nickname and
            // shortcut steps, so listeners see the new member first.
            characterIdByEntityId.Add(entityId, characterId);
            OnTeammateAddedByEntityId?.Invoke(entityId);

            // The player's own entity keeps its inventory. Any other recruit has each stack added
            // through InventoryAction, and then its own inventory is emptied.
            if (data.Id != GameConfig.PlayerTag) {
                foreach (var item in data.Inventory) {
                    var action = new InventoryAction() {
                        inventoryId = item.Item.Id,
                        count = item.Count,
                        state = SetFlagAction.Method.Add
                    };
                    action.GetValue();
                }
                data.Inventory.Clear();
            }

            var saveData = Game.PlayData;
            if (data.Nickname != null)
            {
                var id = data.Nickname.Id;
                //綽號 lua 掛載位置
                saveData.AddLuaEvnet(data.Character.Id, data.Nickname);
                // A nickname is added to AvailableNicknames only once, and isAvailable and isNew
                // are set only the first time.
                if (!saveData.AvailableNicknames.Exists(n => n == id)) {
                    saveData.AvailableNicknames.Add(id);
                    data.Nickname.isAvailable = true;
                    data.Nickname.isNew = true;
                }
            }

            Game.PlayData.OnEvent(BattleEventType.TeammateAdded, characterId);

            //Interactive - 隊友入隊
            ShowInteractDialog(characterId, InteractTriggerTime.TeammateJoin, InteractTriggerType.None, null);

            //註冊角色升級事件
            data.Character.PropertyChanged += Character_LevelChanged;

            var skillShortcut = _playData.SkillShortcut;
            // Shortcuts are seeded only if the character has none yet and has learned at least one
            // Active node. The first maxCount active nodes are taken in LearnedSkill and
            // ClickedNodes order, and the rest of the slots are padded with empty strings: with
            // maxCount 4 and two nodes a and b, the result is [a, b, "", ""].
            if (!skillShortcut.ContainsKey(data.Character.Id))
            {
                var items = new List<SkillNodeItem>();
                if (data.Character.SkillTree.LearnedSkill.Count > 0)
                {
                    foreach (var item in data.Character.SkillTree.LearnedSkill) {
                        foreach (var nodeId in item.Value.ClickedNodes) {
                            var node = Game.Data.Get<SkillNodeItem>(nodeId);
                            if (node != null && node.Type == SkillNodeType.Active) {
                                items.Add(node);
                            }
                        }
                    }
                }
                var maxCount = GameConfig.MaxSkillShortcutCount;
                if (items.HasData()) {

                    var ss = new string[maxCount];
                    for (int i = 0; i != maxCount; i++)
                    {
                        ss[i] = i < items.Count ? items[i].Id : string.Empty;
                    }
                    skillShortcut.Add(data.Character.Id, ss);
                }
            }
            
            return AddTeammateResult.Success;
        }

        /// <summary>
        /// On a Level change it plays the level-up effect on the player FSM's Player, whichever
        /// teammate levelled, and shows a hint with surname plus name. On a Nickname change it
        /// replaces the character's Lua event with the new nickname.
        /// </summary>
        private void Character_LevelChanged(object sender, PropertyChangedEventArgs e)
        {
            var character = sender as Character;
           
            if (e.PropertyName.Equals("Level"))
            {
                _events.Send(new EffectEventArgs()
                {
                    Duration = 2f,
                    PrefabPath = "Effect_Prefab/atk_effect/effect_Level_up",
                    IgnoreParent = false,
                    IgnoreParentRotation = true,
                    Scale = Vector3.one,
                    Source = Game.PlayerFSM.Player,
                    ParentPath = string.Empty
                }, true);

                _events.Send(new HintEventArgs()
                {
                    Type = HintType.LevelUp,
                    StringName = character.SurName + character.Name
                });
            }
            else if(e.PropertyName.Equals("Nickname"))
            {
                _playData.RemoveLuaEvnet(character.Id);
                _playData.AddLuaEvnet(character.Id, character.Nickname);
            }
        }
        #endregion Add

        #region Remove and Contains
        /// <summary>
        /// The id is matched against both entity ids and character ids.
        /// </summary>
        public bool Contains(string id) => ContainsEntityID(id) || ContainsCharacterId(id);

        public bool ContainsCharacterId(string characterId)
        {
            if (characterIdByEntityId.ContainsValue(characterId)) {
                return true;
            }
            return false;
        }

        public bool ContainsEntityID(string entityId)
        {
            if (characterIdByEntityId.ContainsKey(entityId)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the first entity mapped to this character. If there is none, entityId stays empty
        /// and RemoveByEntityID returns false.
        /// </summary>
        public bool RemoveByCharacterID(string characterId)
        {
            var entityId = string.Empty;
            foreach (var item in characterIdByEntityId) {
                if (item.Value == characterId) {
                    entityId = item.Key;
                    break;
                }
            }
            return RemoveByEntityID(entityId);
        }

        public bool RemoveByEntityID(string entityId)
        {
			if (string.IsNullOrEmpty(entityId)) {
				return false;
			} else {
				if (characterIdByEntityId.ContainsKey(entityId)) {
					characterIdByEntityId.Remove(entityId);
                    // The lookup happens after the map entry is removed. If the entity or its data
                    // is gone, unhooking is skipped but removal still succeeds.
                    var data = _entityManager.GetEntity(entityId)?.GetComponent<CharacterData>();
                    if (data != null) {
                        data.Character.PropertyChanged -= Character_LevelChanged;
                    }

					new ResetCullingAction().GetValue();
					OnTeammateRemovedByEntityId?.Invoke(entityId); 
					return true;
				} else {
					return false;
				}
			}
        }
        #endregion Remove and Contains

        public int GetCount() => characterIdByEntityId.Count;

        public bool IsFull() => characterIdByEntityId.Count == TeammateMaxCount;

        /// <summary>
        /// If any tracked entity can't be resolved, it returns null rather than a partial list.
        /// </summary>
        IEnumerable<Entity> ITeammate.GetAllEntities()
        {
            List<Entity> ret = new List<Entity>();
            foreach (var id in characterIdByEntityId.Keys) {
                var entity = _entityManager.GetEntity(id);
                if (entity == null) {
                    Logger.LogError("Entity 資料異常");
                    return null;
                }
                ret.Add(entity);
            }
            return ret;
        }

        /// <summary>
        /// Like GetAllEntities, it returns null as soon as any member lacks the component.
        /// </summary>
        public IEnumerable<T> GetAllData<T>() where T : class, Artemis.Interface.IComponent
        {
            List<T> ret = new List<T>();
            foreach (var id in characterIdByEntityId.Keys) {
                var data = _entityManager.GetComponent<T>(id);
                if (data == null) {
                    Logger.LogError($"Entity {id} 資料異常，或者沒有該 Component : {typeof(T).ToString()}");
                    return null;
                }
                ret.Add(data);
            }
            return ret;
        }

        public IEnumerable<string> GetAllEntityId() => characterIdByEntityId.Keys;

        #region Interactive
        /// <summary>
        /// Picks interact entries by trigger time, trigger type and character. For
        /// AreaFriendlyChanged, the default Area.江湖散人 leaves every area in, and any other value
        /// keeps only entries for that area.
        /// </summary>
        public void ShowInteractDialog(string characterID, InteractTriggerTime triggerTime,
            InteractTriggerType triggerType, Area? area = Area.江湖散人)
        {
            if (!Application.isPlaying) return;
            if (characterID.IsNullOrEmpty()) return;
            
            var interact = Game.Data.Get<TeammateInteractItem>().Values
                .Where(i => i.TriggerTime == triggerTime &&
                            i.TriggerType == triggerType &&
                            i.CharacterID == characterID);

            //區域
            if (triggerTime == InteractTriggerTime.AreaFriendlyChanged)
            {
                if (area != Area.江湖散人)
                {
                    interact = interact.Where(item =>
                    {
                        if (item.Area != area)
                            return false;
                        return true;
                    });
                }
            }
            
            // Entries whose TriggerCondition evaluates false are skipped. A random talk from an
            // entry is queued only if that character has nothing pending, so each character has at
            // most one queued talk.
            foreach (var item in interact.ToList())
            {
                if(item.TriggerCondition != null && 
                   !item.TriggerCondition.GetValue<bool>()) continue;
                if (item.NpcTalkItem.HasData() &&
                   _playData.PendingTalkItemId.Any(i => i.characterId == item.CharacterID) == false)
                {
                    var talkItem = item.NpcTalkItem.Random();
                    _playData.PendingTalkItemId.Enqueue((item.CharacterID, talkItem.Id));
                }
            }
        
            // The queue is drained by StartInteractTalk after a 0.2 second timer, not right away.
            new Timer(0.2f, StartInteractTalk).Start();
        }

        public void StartInteractTalk()
        {
            // Only in the InGame state, and only while no talk is playing. Each call dequeues at
            // most one entry, and IsPendingTalk is cleared by the talk's Completed callback.
            if (!(Game.FSM.enabledState is InGame)) return;
            if (_playData.PendingTalkItemId.Count > 0 && !_playData.IsPendingTalk) {
                var talkId = _playData.PendingTalkItemId.Dequeue().talkId;
                if (!talkId.IsNullOrEmpty()) {
                    new MovieTalkAction() { talkId = talkId, Completed = (() => { _playData.IsPendingTalk = false; }) }.Start();
                    _playData.IsPendingTalk = true;
                }
            }
        }
        #endregion Interactive
    }
}
