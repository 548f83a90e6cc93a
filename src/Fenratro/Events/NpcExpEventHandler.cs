/*
 * Shares experience from each positive experience event with NPCs that have growth data and are
 * not in the player's team. The constructor builds the character list once, from NpcGrowingItem
 * keys that match a character in the manager, and logs keys with no match. Each event scales the
 * experience by a percentage that depends on difficulty and the manual-learn flag. For NPCs
 * without manual learning it then learns one talent node per level gained. NPCs found at or above
 * their max level are dropped from the list, so later events skip them.
 */
using Fenratro.Data;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fenratro.Events
{
    public class NpcExpEventArgs : EventArgs
    {
        public int Exp { get; set; }
    }

    public class NpcExpEventHandler : IEventListener<NpcExpEventArgs>
    {
        private IDataProvider dataManager;
        private GameData playData;
        private CharacterManager characterManager;
        /// <summary>
        /// Holds the NPCs eligible for experience. It is filled only in the constructor and only
        /// shrinks afterwards, as characters reach their max level.
        /// </summary>
        private List<Character> characterList = new List<Character>();

        public NpcExpEventHandler(CharacterManager characterManager, IDataProvider dataProvider, GameData gamedata)
        {
            this.dataManager = dataProvider;
            this.playData = gamedata;
            this.characterManager = characterManager;

            //取得npc等級成長資料
            Dictionary<string, NpcGrowingItem> items = dataManager.Get<NpcGrowingItem>();
            if (items.HasData())
            {
                foreach (var item in items)
                {
                    //判斷所有Character是否有此Id
                    if (!characterManager.ContainsKey(item.Key))
                    {
                        Logger.LogError("不存在CharacterID = " + item.Key + "的角色資料：NpcGrowingItem");
                        continue;
                    }

                    // This indexer lookup runs only after the ContainsKey check above has passed.
                    Character character = characterManager[item.Key];
                    characterList.Add(character);
                }
            }
        }

        public void OnEvent(EventArgs e)
        {
            // Forwards to the typed overload through an as-cast.
            OnEvent(e as NpcExpEventArgs);
        }

        public void OnEvent(NpcExpEventArgs e)
        {
            // Zero or negative experience changes nothing.
            if (e.Exp > 0)
            {
                if (!characterList.HasData())
                    return;
                var difficulty = playData.Difficulty;
                // Removals are collected here and applied after the loop, because removing from
                // characterList inside the foreach would invalidate its enumerator.
                var removeList = new List<string>();
                //遍歷經驗Character資料
                foreach (var character in characterList)
                {
                    //略過隊伍中id
                    if (Game.Teammates.Contains(character.Id))
                        continue;

                    //取得資料
                    var npc = dataManager.Get<NpcGrowingItem>(character.Id);
                    if (npc != null)
                    {
                        var percent = GetExpPercentage(npc.ExpPercentage, difficulty, npc.ManualLearnTalent);
                        // Example: Normal difficulty with ExpPercentage 50 gives 0.5, so an event
                        // of 120 adds 60. Hard difficulty without manual learning gives 1.8, so
                        // the same event adds 216.
                        var exp = Mathf.RoundToInt(e.Exp * percent);
                        //目前等級
                        if (character.Level >= npc.MaxLevel)
                        {
                            removeList.Add(character.Id);
                            continue;
                        }
                        //增加經驗
                        var origin = character.Level;
                        character.AddExp(exp);
                        // This is the number of levels gained from this one AddExp call. Going
                        // from level 4 to 6 gives 2, so two talent nodes are learned.
                        var upgrade = character.Level - origin;
                        if (upgrade > 0 && npc.ManualLearnTalent == 0)
                        {//非手動升級招式
                            for (int i = 0; i < upgrade; i++)
                            {
                                LearnTalent(character);
                            }
                        }
                    }
                }
                if (removeList.HasData())
                {
                    foreach (var id in removeList)
                    {
                        // Only the first entry with that id is removed.
                        var index = characterList.FindIndex(c => c.Id == id);
                        if (index != -1)
                            characterList.RemoveAt(index);
                    }
                }
            }
        }

        private void LearnTalent(Character character)
        {//每次升級至學一個心法等級
            var dict = new Dictionary<TalentType, int>();
            foreach (TalentType type in System.Enum.GetValues(typeof(TalentType)))
            {//加入字典
                // Records how many nodes are already learned for each talent type, so the most
                // developed type can be preferred.
                var count = character.TalentData.GetNodeCount(type);
                if (!dict.ContainsKey(type))
                {
                    dict.Add(type, 0);
                }
                dict[type] = count;//確認每個心法類型目前學習數量
            }

            // Learns one node in the talent type with the most learned nodes that is not yet fully
            // learned. Because LINQ ordering is stable, ties keep enum order. Example: counts A=3
            // and B=5 with B complete learns in A. If every type is complete, nothing is learned.
            foreach (var data in dict.ToList().OrderByDescending(x => x.Value))
            {
                if(!character.TalentData.IsTreeNodeAllLearned(data.Key))
                {
                    character.TalentData.AutoLearnNode(character, data.Key);
                    break;
                }
            }
        }

        /// <summary>
        /// 依遊戲難度取得經驗獲取比例
        /// </summary>
        private float GetExpPercentage(int origin, GameDifficulty difficulty, int manual)
        {
            // Difficulty values with no matching case leave the percentage at 0, so no experience
            // is given.
            var percentage = 0;
            //判斷是否手動升級
            switch (manual)
            {
                // Without manual learning, Easy gives nothing, Normal uses the data's own
                // percentage, and Hard and Master use 180 and 300.
                case 0://非手動升級
                    switch (difficulty)
                    {
                        case GameDifficulty.Easy://簡易
                            percentage = 0;
                            break;
                        case GameDifficulty.Normal://普通
                            percentage = origin;
                            break;
                        case GameDifficulty.Hard://小師兄
                            percentage = 180;
                            break;
                        case GameDifficulty.Master://師兄
                            percentage = 300;
                            break;
                    }
                    break;
                case 1:
                // Any manual value other than 0 is handled here. Easy gives the full 100, and the
                // other difficulties use the data's own percentage.
                default:
                    switch (difficulty)
                    {
                        case GameDifficulty.Easy://簡易 手動升級
                            percentage = 100;
                            break;
                        case GameDifficulty.Normal://普通 手動升級
                        case GameDifficulty.Hard://小師兄 手動升級
                        case GameDifficulty.Master://師兄 手動升級
                            percentage = origin;
                            break;
                    }
                    break;
            }

            // This converts whole percent to a factor, for example 300 becomes 3.0.
            return percentage * 0.01f;
        }
    }
}
