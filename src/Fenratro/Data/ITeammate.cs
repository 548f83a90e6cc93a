/*
 * Party roster keyed by entity id that can also be checked by generic id or character id; it
 * raises events carrying the entity id on add and remove, and opens teammate interaction dialogs.
 */
using Artemis;
using Artemis.Interface;
using System;
using System.Collections.Generic;

namespace Fenratro.Data
{
    public interface ITeammate
    {
        /// <summary>
        /// Handlers receive the entity id string of the teammate added or removed.
        /// </summary>
        event Action<string> OnTeammateAddedByEntityId;

        event Action<string> OnTeammateRemovedByEntityId;
        
        int TeammateMaxCount { get; }

        bool Contains(string id);

        bool ContainsEntityID(string entityId);

        bool ContainsCharacterId(string characterId);

        /// <summary>
        /// 將目標加入為隊伍成員，在未滿的狀況下設置為隊友並加入隊伍
        /// </summary>
        /// <returns>加入隊伍的結果</returns>
        AddTeammateResult AddByEntityID(string entityId);

        bool RemoveByEntityID(string entityId);

        bool RemoveByCharacterID(string characterId);

        int GetCount();

        bool IsFull();

        IEnumerable<string> GetAllEntityId();

        IEnumerable<Entity> GetAllEntities();

        /// <summary>
        /// T must be a class that implements IComponent.
        /// </summary>
        IEnumerable<T> GetAllData<T>() where T : class, IComponent;

        /// <summary>
        /// area is optional and is null when omitted.
        /// </summary>
        void ShowInteractDialog(string characterID
            , InteractTriggerTime triggerTime
            , InteractTriggerType triggerType
            , Area? area = null);

        /// <summary>開始對話互動</summary>
        void StartInteractTalk();
    }
}
