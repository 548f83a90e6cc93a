/*
 * Holds the reactions that CharacterManager attaches to each Character's events. It applies stat
 * bonuses from the current inner art (neigong), talent nodes, learned skill nodes and nicknames,
 * both when a character is loaded and when one of these changes. It also fills teammates' skill
 * shortcut and counter slots, loads and caches head icons, copies NPC data onto a character, and
 * scales gained experience. Static records come from IDataProvider and assets from
 * IResourceProvider. The icon cache is shared by OnIconCreate and OnNpcDataChange, so an NPC's
 * head image replaces whatever was loaded for that id. Stat bonuses are additive, so each one must
 * be taken off before a replacement is applied.
 */
using Fenratro.Flow;
using Fenratro.Resource;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Data
{
    public class CharacterEventHandler
    {
        private readonly IDataProvider data;
        private readonly IResourceProvider resource;

        /// <summary>
        /// Keyed by character Id. It also stores null results from failed loads, so a missing image
        /// is not requested again and OnIconCreate falls back to defaultIcon.
        /// </summary>
        private readonly Dictionary<string, Sprite> iconCache = new Dictionary<string, Sprite>();
        /// <summary>
        /// Returned whenever the cached or loaded sprite is null, so OnIconCreate never returns
        /// null.
        /// </summary>
        private readonly Sprite defaultIcon = new Sprite();

        public CharacterEventHandler(IDataProvider data, IResourceProvider resource)
        {
            this.data = data;
            this.resource = resource;
        }

        /// <summary>
        /// 讀取角色時的事件
        /// </summary>
        internal void OnInitial(Character character)
        {
            // 這裡進行初始化的戰門加算
            if (!character.CurrentNeiGongID.IsNullOrEmpty())
            {
                // Goes through the normal change path. If CurrentNeiGong is already set, its
                // passive bonus is subtracted before the art named by the id is applied.
                OnNeigongChange(character, character.CurrentNeiGongID);
            }

            // 這裡進行加點的戰鬥加點加算
            TalentData talentData = character.TalentData;
            // Each stored talent node adds its Values to the talent data and its PropertyValues to
            // the character. Node ids with no TalentItem record are skipped without any message.
            if (talentData.ClickedNodes.HasData())
            {
                for (int i = 0; i < talentData.ClickedNodes.Count; i++)
                {
                    TalentItem item = data.Get<TalentItem>(talentData.ClickedNodes[i]);
                    if (item != null)
                    {
                        if (item.Values != null)
                        {
                            talentData.AddValues(item.Values);
                        }
                        if (item.PropertyValues != null)
                        {
                            character.PropertiesAdd(item.PropertyValues, true);
                        }
                    }
                }
            }

            // 這裡進行技能樹的戰鬥加點計算
            foreach (var skill in character.SkillTree.LearnedSkill)
            {
                // Only PropertyAdd and Passive nodes add stats here; Active nodes carry no stat
                // bonus on load.
                if (skill.Value.ClickedNodes.HasData())
                {
                    for (int i = 0; i < skill.Value.ClickedNodes.Count; i++)
                    {
                        string value = skill.Value.ClickedNodes[i];
                        SkillNodeItem item = data.Get<SkillNodeItem>(value);
                        if (item != null)
                        {
                            // 被動與屬性技能
                            if (item.Type == SkillNodeType.PropertyAdd ||
                                item.Type == SkillNodeType.Passive)
                            {
                                if (item.PropertyAddValue != null)
                                {
                                    character.PropertiesAdd(item.PropertyAddValue, true);
                                }
                            }
                        }
                    }
                }
            }

            // Called only after all loaded bonuses have been applied.
            character.Initialized();
        }

        internal Sprite OnIconCreate(Character character)
        {
            Sprite sprite = null;
            // Example: the first call for id "X" formats HeadImagePath with "X", loads that sprite
            // and caches it; later calls for "X" read the cache.
            if (iconCache.ContainsKey(character.Id))
            {
                sprite = iconCache[character.Id];
            }
            else
            {
                string head = string.Format(GameConfig.HeadImagePath, character.Id);
                sprite = resource.Load<Sprite>(head);
                iconCache.Add(character.Id, sprite);
            }
            if (sprite == null)
            {
                sprite = defaultIcon;
            }
            return sprite;
        }

        /// <summary>
        /// Takes the current art's passive bonus off, then looks up the new art and adds its bonus.
        /// The same dictionary instance is passed to both the subtract and the add.
        /// </summary>
        internal void OnNeigongChange(Character character, string neigongId)
        {
            EnumDictionary<CharacterProperty, int> dict = new EnumDictionary<CharacterProperty, int>(false);

            if (character.CurrentNeiGong != null)
            {
                character.CurrentNeiGong.GetNeigongPassiveProperties(character.SkillTree, ref dict);
                character.PropertiesSub(dict, true);
                // Cleared before the lookup, so an unknown id leaves the character with no inner
                // art and no inner-art bonus.
                character.CurrentNeiGong = null;
            }

            SkillTreeItem neigongItem = data.Get<SkillTreeItem>(neigongId);
            if (neigongItem == null)
            {
                Debug.LogError("找不到 ID = " + neigongId + " 的技能 !!");
                return;
            }

            // Set before the FirstSkill check, so a tree without a first skill becomes current but
            // adds no passive stats.
            character.CurrentNeiGong = neigongItem;
            if (neigongItem.FirstSkill == null)
            {
                Debug.LogError("技能 " + neigongItem.Name + " (" + neigongItem.Id + ") 找不到起始技能 !!");
                return;
            }

            neigongItem.GetNeigongPassiveProperties(character.SkillTree, ref dict);
            character.PropertiesAdd(dict, true);
        }

        /// <summary>
        /// The stat bonus applies to any character. The shortcut and counter handling below runs
        /// only for teammates learning an Active node.
        /// </summary>
        internal void OnSkillLearned(Character character, string skillId)
        {
            SkillNodeItem item = data.Get<SkillNodeItem>(skillId);
            if (item != null)
            {
                if (item.Type == SkillNodeType.PropertyAdd ||
                    item.Type == SkillNodeType.Passive)
                {
                    if (item.PropertyAddValue != null)
                    {
                        character.PropertiesAdd(item.PropertyAddValue, true);
                    }
                }
            }

            if (!Game.Teammates.ContainsCharacterId(character.Id))
            {
                return;
            }

            if (item == null || item.Type != SkillNodeType.Active)
            {
                return;
            }

            Dictionary<string, string[]> skillShortcut = Game.PlayData.SkillShortcut;

            // 如果沒有這個隊友的技能
            if (!skillShortcut.ContainsKey(character.Id))
            {
                // The first Active skill learned by a teammate creates MaxSkillShortcutCount empty
                // slots.
                skillShortcut.Add(character.Id, new string[GameConfig.MaxSkillShortcutCount]);
            }

            // 技能快捷鍵設定
            int index = Array.IndexOf(skillShortcut[character.Id], skillId);
            if (index == -1)
            {
                index = Array.FindIndex(skillShortcut[character.Id], (str) => { return str == null || str.IsNullOrEmpty(); });
                if (index != -1)
                {
                    skillShortcut[character.Id][index] = skillId;
                }
            }

            if (item.IsCounter)
            {
                Dictionary<string, string> skillCounter = Game.PlayData.SkillCounter;
                // The counter slot is filled only when an entry for this character already exists
                // and is empty; this method never creates the entry.
                if (skillCounter.ContainsKey(character.Id) && skillCounter[character.Id].IsNullOrEmpty())
                {
                    skillCounter[character.Id] = skillId;
                }
            }
        }
        
        /// <summary>
        /// Effect is indexed like character.Data, so Effect[i] adds to the Extra of property i. The
        /// old nickname's effects are subtracted before the new nickname's are added, which keeps
        /// Extra from piling up across changes.
        /// </summary>
        internal void OnEquipNickName(Character character, string nicknameId)
        {
            if (!nicknameId.IsNullOrEmpty())
            {
                if (character.Nickname != null)
                {
                    // The old nickname is returned to the selectable pool and no longer flagged as
                    // new.
                    character.Nickname.isAvailable = true;
                    character.Nickname.isNew = false;
                    if (character.Nickname.Effect != null)
                    {
                        for (int i = 0; i < character.Nickname.Effect.Count; i++)
                        {
                            if (character.Nickname.Effect[i] != 0)
                            {
                                character.Data[i].Extra -= character.Nickname.Effect[i];
                            }
                        }
                    }
                }

                // Cleared before the lookup, so an unknown id leaves the character with no
                // nickname after the old effects were removed.
                character.NicknameID = string.Empty;
                character.Nickname = null;
                character.Nickname = data.Get<NicknameItem>(nicknameId);
                if (character.Nickname != null)
                {
                    character.NicknameID = nicknameId;
                    // Only the character with id "Player" records the nickname as unlocked, and
                    // only once per nickname id.
                    if (!Game.PlayData.AvailableNicknames.Exists(id => id == character.Nickname.Id) && character.Id.Equals("Player"))
                    {
                        Game.PlayData.AvailableNicknames.Add(character.Nickname.Id);
                        character.Nickname.isAvailable = true;
                    }
                    if (character.Nickname.Effect != null)
                    {
                        for (int i = 0; i < character.Nickname.Effect.Count; i++)
                        {
                            if (character.Nickname.Effect[i] != 0)
                            {
                                character.Data[i].Extra += character.Nickname.Effect[i];
                            }
                        }
                    }
                }
                else
                {
                    Debug.LogError("找不到ID = " + nicknameId + "的稱號");
                }
            }
            else
            {
                // A null or empty id clears the nickname and its id.
                character.Nickname = null;
                character.NicknameID = string.Empty;
            }
        }

        /// <summary>
        /// A non-null NpcItem copies the NPC's name, appearance, timing, animation, creature type,
        /// gender, battle characteristic and level formula onto the character. A null item only
        /// resets the player (PlayerTag, matched case-insensitively) from the player's property
        /// record and the saved animation mapping. Any other character is left unchanged.
        /// </summary>
        internal void OnNpcDataChange(Character character, NpcItem item)
        {
            if (item != null)
            {
                character.SurName = string.Empty;
                character.Name = item.Name;
                character.AppearanceID = item.AppearanceId;
                character.ResetTime = item.CharacterItem.ResetRange;
                character.ReplenushInterval = item.CharacterItem.ReplenushInterval;
                character.AnimationMapping = item.CharacterItem.AnimationMapping;
                character.CreatureType = item.CharacterItem.CreatureType;
                character.Gender = item.Gender;
                character.CharacteristicId = item.CharacterItem.BattleCharacteristicId;

                // 等級公式改掉 
                character.levelFormula = item.CharacterItem.LevelFormula;

                // Overwriting the cache makes later OnIconCreate calls return the NPC's head image
                // for this id.
                if (iconCache.ContainsKey(character.Id))
                {
                    iconCache[character.Id] = item.HeadImage;
                }
                else
                {
                    iconCache.Add(character.Id, item.HeadImage);
                }
            }
            else
            {
                if (character.Id.Equals(GameConfig.PlayerTag, StringComparison.OrdinalIgnoreCase))
                {
                    // 設定角色資料
                    CharacterPropertyItem characterItem = this.data.Get<CharacterPropertyItem>(GameConfig.PlayerTag);
                    string animationMappingID = Game.PlayData.PlayerAnimationMapping;
                    character.AnimationMapping = this.data.Get<AnimationMappingItem>(animationMappingID);
                    character.levelFormula = characterItem.LevelFormula;
                    // 性別
                    character.Gender = GameConfig.Gender;
                }
            }
        }

        internal int OnAddExp (Character character, int exp)
        {
            // Rounds up. Example: 10 exp with a factor of 1.25 gives 12.5, which becomes 13; with
            // a factor of 1 the value is unchanged.
            return Mathf.CeilToInt(exp * character.GetExpFactor());
        }
    }
}
