/*
 * Runs the question-based player creation flow. The constructor picks a question set from how many
 * endings the save has reached. CreateQuestions hands each question to the UI through
 * CreateQuestCell. SetQuestionResult sums the chosen answers' flags and property bonuses and may
 * pick a special character. GetCharacter and CreateNewCharacter then build the CharacterData, and
 * FinishCreatePlayer writes it into the save data and the player's config entry. The steps share
 * state through fields (answer, totalFlags, totalProperty, specialCharacterID, flagDic,
 * nicknameList), so they must run in that order.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using Fenratro;
using Fenratro.Data;
using Fenratro.Flow;
using Fenratro.Platform;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// 主角創建Controller
    /// </summary>
    public class CreatePlayerController
    {

        /// <summary>
        /// 資料介面
        /// </summary>
        private IDataProvider data;

        /// <summary>
        /// 存檔資料介面
        /// </summary>
        private GameData playData;

        /// <summary>
        /// 存獲平台介面
        /// </summary>
        private IPlatform platform;

        /// <summary>
        /// 角色管理器
        /// </summary>
        private CharacterManager characterManager;

        /// <summary>
        /// 問題集合
        /// </summary>
        private Dictionary<string, CreatePlayerQuestionItem> questionItems;

        /// <summary>
        /// 旗標 Item 字典
        /// </summary>
        private Dictionary<string, QuestionFlagItem> flagItems;

        /// <summary>
        /// 特殊名稱的角色的 Item 字典
        /// </summary>
        private Dictionary<string, SpecialNameCharacterItem> speNameItem;

        /// <summary>
        /// 總旗標數
        /// </summary>
        private Dictionary<string, int> totalFlags;

        /// <summary>
        /// 總加成屬性
        /// </summary>
        private EnumArray<CharacterProperty, int> totalProperty;

        /// <summary>
        /// 回答結果集合
        /// </summary>
        private Dictionary<string, int> answer;

        /// <summary>
        /// 包含的 Boss 名稱
        /// </summary>
        private string bossName;

        /// <summary>
        /// 預設的玩家名稱
        /// </summary>
        private string defaultPlayerName;

        /// <summary>
        /// 重玩次數
        /// </summary>
        private int replayTimes;

        /// <summary>
        /// 問題集周目編號
        /// </summary>
        private int questionCollectionNo;

        /// <summary>
        /// 生成完成的新角色
        /// </summary>
        private CharacterData newCharacter;

        /// <summary>
        /// 會觸發特殊角色的 ID
        /// </summary>
        private string specialCharacterID;

        /// <summary>
        /// 是否為特殊角色
        /// </summary>
        private bool isSpecialCharacter;

        /// <summary>
        /// 會改動的旗標字典
        /// </summary>
        private Dictionary<string, int> flagDic;


        /// <summary>
        /// 獲得的稱號清單
        /// </summary>
        private List<NicknameItem> nicknameList;

        //事件

        /// <summary>
        /// 生成問答
        /// </summary>
        public Action<string,CreatePlayerQuestionItem, List<CreatePlayerQuestionItem> ,int > CreateQuestCell;

        /// <summary>
        /// 使用特殊角色敘事
        /// </summary>
        public Action<bool> UseSpecailCharacter;

        /// <summary>
        /// 顯示訊息
        /// </summary>
        public Action<string> ShowMessage;

        //取值器

        /// <summary>
        /// 難度
        /// </summary>
        public int Difficulty => difficulty;

        /// <summary>
        /// 難度
        /// </summary>
        private int difficulty = 1;

        /// <summary>
        /// 問題取值器
        /// </summary>
        /// <param name="id">問題編號</param>
        /// <returns>問題資料</returns>
        public CreatePlayerQuestionItem this[string id]
        {
            // Returns null for an unknown id instead of throwing. CreateQuestions relies on this
            // to find option ids that have no entry, log them and skip them.
            get
            {
                if (!questionItems.ContainsKey(id))
                {
                    return null;
                }
                return questionItems[id];
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="data">資料介面</param>
        /// <param name="playData">存檔資料介面</param>
        /// <param name="platform">平台</param>
        /// <param name="characterManager">角色管理器</param>
        public CreatePlayerController(IDataProvider data, GameData playData, IPlatform platform, CharacterManager characterManager)
        {
            //資料
            this.data = data;
            this.playData = playData;
            this.platform = platform;
            this.characterManager = characterManager;
            // replayTimes must be set before GetQuestions, because the question collection number
            // is derived from it.
            replayTimes = GetQuestionCollectionNo();
            // Resets the saved player position to the configured start position whenever a
            // creation session begins.
            this.playData.PlayerPostioion = GameConfig.PlayerPosition;
            //取得問題
            GetQuestions();
            GetFlags();
            // Must run after GetQuestions, because it filters by the questionCollectionNo that
            // GetQuestions sets.
            GetSpecialNameCharacters();
            // The literal is used when the data has no entry for the player tag. The boss name is
            // kept only so SetPlayerName can reject names that contain it.
            defaultPlayerName = data.Get<CharacterPropertyItem>(GameConfig.PlayerTag)?.Desc ?? "小蝦米";
            bossName = data.Get<CharacterPropertyItem>("n80418")?.Desc ?? "皇甫登雲";
        }

        /// <summary>
        /// 取得問題
        /// </summary>
        private void GetQuestions()
        {
            // The replay count is clamped, so only collections 0 and 1 are ever chosen. For
            // example, 0 endings gives collection 0, and 3 endings gives collection 1.
            questionCollectionNo = replayTimes;
            if(questionCollectionNo > 1)
            {
                questionCollectionNo = 1;
            }
            questionItems = new Dictionary<string, CreatePlayerQuestionItem>();
            //讀取資料
            Dictionary<string, CreatePlayerQuestionItem> items = data.Get<CreatePlayerQuestionItem>();
            if (items.HasData())
            {
                foreach(var item in items)
                {
                    // Questions and their answer options share this one dictionary, keyed by the
                    // item's Id field rather than the data key. A duplicate Id within one
                    // collection makes Add throw.
                    if(item.Value.QuestionCollectionNo != questionCollectionNo)
                    {
                        continue;
                    }
                    questionItems.Add(item.Value.Id, item.Value);
                }
            }
        }

        /// <summary>
        /// 取得旗標
        /// </summary>
        private void GetFlags()
        {
            flagItems = new Dictionary<string, QuestionFlagItem>();
            //讀取資料
            Dictionary<string, QuestionFlagItem> items = data.Get<QuestionFlagItem>();
            if (items.HasData())
            {
                //這裡用 dictionary 是因為要一次性讀取到最後一題，才能計算出總旗標數
                //問答依據總旗標數量來決定是否丟擲特殊角色
                foreach (var item in items)
                {
                    // Every flag is copied without a collection filter, so flags from any question
                    // collection can be looked up later.
                    flagItems.Add(item.Key, item.Value);
                }
            }
        }

        /// <summary>
        /// 取得特殊名稱的角色
        /// </summary>
        private void GetSpecialNameCharacters()
        {
            speNameItem = new Dictionary<string, SpecialNameCharacterItem>();
            //讀取資料
            Dictionary<string, SpecialNameCharacterItem> items = data.Get<SpecialNameCharacterItem>();
            if (items.HasData())
            {
                foreach (var item in items)
                {
                    // Keeps entries from every collection up to and including the current one. In
                    // collection 1, entries with CollectionID 0 and 1 are both kept.
                    if(item.Value.CollectionID > questionCollectionNo)
                    {
                        continue;
                    }
                    speNameItem.Add(item.Value.Id, item.Value);
                }
            }
            Logger.Log($"{questionCollectionNo}周目含有的特殊名稱角色：{speNameItem.Count}個");
        }

        /// <summary>
        /// 生成題目
        /// </summary>
        public void CreateQuestions()
        {
            //儲存結果集合
            answer = new Dictionary<string, int>();
            //生成題目
            int i = 1;
            // Entries with no Selections are answer options rather than questions, so they are
            // skipped. The counter i only advances for real questions, and the numbering follows
            // dictionary enumeration order.
            foreach(var item in questionItems)
            {
                //略過Selection欄位是否空的問題：
                if(item.Value.Selections == null || item.Value.Selections.Count <= 0)
                {
                    continue;
                }
                //生成題目編號文字
                string titleString = data.Get<StringTableItem>("UICreateQuestNo").StringValue + i.ToString();
                //取得此問題
                CreatePlayerQuestionItem question = item.Value;
                //將此問題加入結果集合中
                answer.Add(item.Value.Id, 0);
                //取得所有選項
                List<CreatePlayerQuestionItem> options = new List<CreatePlayerQuestionItem>();
                foreach (var selection in item.Value.Selections)
                {
                    CreatePlayerQuestionItem op = this[selection];
                    if (op == null)
                    {
                        Logger.LogError("不存在問題編號 = " + selection + "的選項，但是" + item.Value.Id + "的選項欄位填了！");
                        // A missing option id is only logged and left out of the options list
                        // passed to the UI.
                        continue;
                    }
                    options.Add(op);
                }
                //選項依附
                int defaultSelection = item.Value.DefaultSelection - 1;//轉換成index，因此-1
                CreateQuestCell?.Invoke(titleString, question, options, defaultSelection);
                i++;
            }
        }

        /// <summary>
        /// 設定問答結果
        /// </summary>
        /// <param name="result">問答結果</param>
        public void SetQuestionResult(Dictionary<string, int> result)
        {
            // A null result changes nothing and skips the recomputation, so earlier totals stay in
            // place.
            if (result == null)
            {
                return;
            }
            foreach(var ans in result)
            {
                // Only questions registered by CreateQuestions are accepted, so that method must
                // run first or answer is still null.
                if(!answer.ContainsKey(ans.Key))
                {
                    Logger.LogError("找不到" + ans.Key + "的回答儲存資料");
                    continue;
                }
                // Each value is an index into that question's Selections list, not an option id.
                answer[ans.Key] = ans.Value;
            }
            //計算答案
            ComputeQuestionResult();
        }

        /// <summary>
        /// 回答答案
        /// </summary>
        private void ComputeQuestionResult()
        {
            //處理計算後的旗標
            totalFlags = new Dictionary<string, int>();
            //處理計算後加成屬性
            totalProperty = new EnumArray<CharacterProperty, int>();
            //沒有答題的則不會存在
            foreach(var ans in answer)
            {
                // The stored index picks an option id, which is then looked up in the same
                // dictionary. For example, answer 1 on a question with Selections [a, b] resolves
                // item b.
                string selection = questionItems[ans.Key].Selections[ans.Value];
                CreatePlayerQuestionItem ansItem = questionItems[selection];
                if (ansItem.Flag.HasData())
                {
                    foreach (var flag in ansItem.Flag)
                    {
                        if(!totalFlags.ContainsKey(flag.Key))
                        {
                            totalFlags.Add(flag.Key, 0);
                        }
                        // Flag amounts add up across answers. Two answers giving flag X 3 points
                        // each give X a total of 6.
                        totalFlags[flag.Key] += flag.Value;
                    }

                }
                if(ansItem.Property != null)
                {
                    foreach(var ap in ansItem.Property)
                    {
                        if (!totalProperty.ContainsKey(ap.Key))
                        {
                            totalProperty.Add(ap.Key, 0);
                        }
                        // Property bonuses are summed per property the same way as flags, starting
                        // from 0.
                        totalProperty[ap.Key] += ap.Value;
                    }
                }
            }
            //檢查是否足以生成特殊角色
            specialCharacterID = string.Empty;
            // Flags are checked in dictionary order. The first CharacterSample flag that reaches
            // the threshold wins, and the return stops the scan.
            foreach (var total_Flag in totalFlags)
            {
                //Key 是此旗標在旗標Item中配置的名稱
                //使用前檢查是否為空值或在配置檔中存在該旗標
                if (total_Flag.Key.IsNullOrEmpty())
                {
                    Logger.LogError("旗標名稱為空值");
                    continue;
                }
                if (!flagItems.ContainsKey(total_Flag.Key))
                {
                    Logger.LogError("旗標Item不包含名為" + total_Flag.Key + "的旗標");
                    continue;
                }
                QuestionFlagItem flagItem = flagItems[total_Flag.Key];
                if (flagItem.FlagType == QuestionFlagType.CharacterSample)
                {
                    // A total of 5 or more selects the character; a total of 4 does not.
                    if (total_Flag.Value >= 5)
                    {
                        specialCharacterID = flagItem.FlagId;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// 設定玩家名稱
        /// </summary>
        /// <param name="surName">輸入的姓</param>
        /// <param name="name">輸入的名</param>
        /// <returns>true是確認，false則取消</returns>
        public bool SetPlayerName(string surName, string name)
        {
            // Surname and given name are checked as one joined string.
            string input = surName + name;
            //檢查自定義查詢是否包含非法字串
            if (!platform.CheckWordLegality(input))
            {
                string loadString = "姓名含有非法字串！";
                // The literal is overwritten at once by the string table text, which is what
                // ShowMessage actually shows.
                loadString = data.GetString("UICreateIllegalName");
                ShowMessage?.Invoke(loadString);
                return false;
            }
            //檢查是否與 Boss 名稱重複
            if (input.Contains(bossName))
            {
                string loadString = "此名稱已經被使用過了！";
                loadString = data.GetString("UICreateMessage03");
                ShowMessage?.Invoke(loadString);
                return false;
            }

            // Acceptance stores nothing. The caller must still pass the names on to GetCharacter.
            return true;
        }

        
        /// <summary>
        /// 取得預設玩家名稱
        /// </summary>
        /// <returns>預設玩家名稱</returns>
        public (string, string) GetDefaultInputName()
        {
            // With no special character selected, the configured default player name is split and
            // offered.
            if(specialCharacterID.IsNullOrEmpty())
            {
                return SplitName(defaultPlayerName);
            }
            CharacterPropertyItem item = data.Get<CharacterPropertyItem>(specialCharacterID);
            if(item == null)
            {
                Logger.LogError("找不到ID = " + specialCharacterID + "的 CharacterPropertyItem 資料");
                // Falls back to the default name when the special character has no config entry.
                return SplitName(defaultPlayerName);
            }
            return SplitName(item.Desc);
        }

        /// <summary>
        /// 分割姓與名
        /// </summary>
        /// <param name="desc">完整名稱</param>
        /// <returns>姓與名的元組</returns>
        private (string surname, string lastname) SplitName(string desc)
        {
            // Returns two empty strings for an empty name, so callers always get a pair.
            if (desc.IsNullOrEmpty())
            {
                return (string.Empty, string.Empty);
            }
            else if (desc.Length >= 4)
            {
                string surname = desc.Substring(0, 2);
                string lastname = desc.Substring(2, desc.Length - 2);
                return (surname, lastname);
            }
            else
            {
                string surname = desc.Substring(0, 1);
                string lastname = desc.Substring(1, desc.Length - 1);
                return (surname, lastname);
            }
        }


        /// <summary>
        /// 獲得角色
        /// </summary>
        /// <param name="surnmae">輸入的姓</param>
        /// <param name="lastname">輸入的名</param>
        /// <returns>完成的角色資料</returns>
        public CharacterData GetCharacter(string surnmae, string lastname)
        {
            //確認有沒有附合特殊名稱敘事
            bool isUseSpecialCharacter = false;
            if (speNameItem.HasData())
            {
                foreach (var item in speNameItem)
                {
                    // Both parts must match exactly. A match replaces any specialCharacterID
                    // chosen by the answers, and the first match found ends the search.
                    if(item.Value.Surname.Equals(surnmae) && item.Value.Lastname.Equals(lastname))
                    {
                        specialCharacterID = item.Value.CharacterID;
                        isUseSpecialCharacter = true;
                        break;
                    }
                }
            }
            CharacterPropertyItem roleData = null;
            //是否要使用特殊角色初始點數 ()
            isSpecialCharacter = !specialCharacterID.IsNullOrEmpty();
            //問題問答後，適性系統生成的特殊角色名稱，會跟玩家輸入的角色名稱相同
            (string defaultSurname, string defaultLastname) = GetDefaultInputName();
            bool SameAsDefaultName = (defaultSurname + defaultLastname).Equals(surnmae + lastname);
            //根據條件設定是哪個角色
            if (isSpecialCharacter && isUseSpecialCharacter)
            {
                roleData = data.Get<CharacterPropertyItem>(specialCharacterID);
                isSpecialCharacter = true;
            }
            else if(isSpecialCharacter && SameAsDefaultName)
            {
                roleData = data.Get<CharacterPropertyItem>(specialCharacterID);
                isSpecialCharacter = true;
            }
            else
            {
                roleData = data.Get<CharacterPropertyItem>(GameConfig.PlayerTag);
                isSpecialCharacter = false;
            }
            

            //利用角色資料生成角色
            CharacterData newCharacter = CreateNewCharacter(roleData, surnmae, lastname, isSpecialCharacter);
            // Tells the UI which narrative to show, after the character has been built.
            UseSpecailCharacter?.Invoke(isSpecialCharacter);
            return newCharacter;
        }


        /// <summary>
        /// 生成角色
        /// </summary>
        /// <param name="propItem">角色配置資料</param>
        /// <param name="inputSurname">輸入的姓</param>
        /// <param name="inputLastname">輸入的名</param>
        /// <param name="isSpecial">是否為特殊角色？</param>
        /// <returns>生成完成的角色</returns>
        public CharacterData CreateNewCharacter(CharacterPropertyItem propItem, string inputSurname, string inputLastname, bool isSpecial)
        {
            //根據角色生成器生成角色
            Character character = characterManager.Factory.Create(propItem);
            //生成角色資料
            newCharacter = new CharacterData(character)
            {
                SurName = inputSurname,
                Name = inputLastname,
                AppearanceID = GameConfig.PlayerAppearanceId
            };
            //根據問題加成屬性
            if (!isSpecial)
            {
                // Only ordinary characters get the answer bonuses and the random rolls.
                // RandomSkillProperty runs second and sets MaxHP, MaxMP and properties 301 to 310
                // outright, which is why it adds the MaxHP and MaxMP bonuses again itself.
                ApplyProperty(newCharacter);
                RandomSkillProperty(newCharacter);
            }
            //旗標影響
            ApplyFlagEffect(newCharacter, isSpecial);
            return newCharacter;
        }

        /// <summary>
        /// 套用屬性加成
        /// </summary>
        /// <param name="charData">加成對象</param>
        private void ApplyProperty(CharacterData charData)
        {
            if (totalProperty.HasData())
            {
                foreach (var tp in totalProperty)
                {
                    //被動恢復 AP
                    if (tp.Key == CharacterProperty.RecoverAP)
                    {
                        // RecoverAP ignores the answer amount and is set from the level formula,
                        // or 0 if that formula is missing.
                        charData.Data[tp.Key].Base = GetRecoverAP(charData.Level);
                    }
                    else
                    {
                        // Every other property adds the summed bonus to the base value from the
                        // factory.
                        charData.Data[tp.Key].Base += tp.Value;
                    }
                    switch (tp.Key)
                    {
                        case CharacterProperty.MaxHP:
                            // Current HP and MP are set to their new maximums so the character
                            // starts full.
                            charData.Data[CharacterProperty.HP].Base = charData.Data[tp.Key].Base;
                            break;
                        case CharacterProperty.MaxMP:
                            charData.Data[CharacterProperty.MP].Base = charData.Data[tp.Key].Base;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 旗標增益效果
        /// </summary>
        /// <param name="charData">增益對象</param>
        /// <param name="isSpecial">是否為觸發特殊角色</param>
        private void ApplyFlagEffect(CharacterData charData, bool isSpecial)
        {
            // Rebuilt on every call, so only the most recent character's flags and nicknames reach
            // FinishCreatePlayer.
            flagDic = new Dictionary<string, int>();
            nicknameList = new List<NicknameItem>();
            string talentID = string.Empty;
            string playerAnimationMapping = string.Empty;
            //先處理計算好的答案可能會影響遊戲內發展的旗標
            if (totalFlags.HasData())
            {
                foreach (var total in totalFlags)
                {
                    //確認旗標存在
                    if (!flagItems.ContainsKey(total.Key))
                    {
                        continue;
                    }
                    QuestionFlagItem flagItem = flagItems[total.Key];
                    //處理遊戲開局旗標
                    if(flagItem.FlagType == QuestionFlagType.Flag)
                    {
                        if (!flagDic.ContainsKey(flagItem.FlagId))
                        {
                            flagDic.Add(flagItem.FlagId, 0);
                        }
                        // The total is assigned, not added. If two flag items share a FlagId, the
                        // one enumerated last wins.
                        flagDic[flagItem.FlagId] = total.Value;

                        //難度設定
                        if (flagItem.FlagId == "GameDifficulty")
                        {
                            // The difficulty is the flag total minus one, so a total of 2 gives
                            // difficulty 1. Without this flag the field keeps its initial value of
                            // 1.
                            difficulty = total.Value - 1;
                        }
                    }
                    //稱號旗標
                    if (flagItem.FlagType == QuestionFlagType.Nickname)
                    {
                        NicknameItem nickname = data.Get<NicknameItem>(flagItem.FlagId);
                        if (nickname == null)
                        {
                            Logger.LogError("找不到編號" + flagItem.FlagId + "的稱號");
                            continue;
                        }
                        // An already unlocked nickname is only logged; it is still added to the
                        // list.
                        if (playData.AvailableNicknames.Exists(id => id == nickname.Id))
                        {
                            Logger.LogError("稱號" + nickname.Id + "." + nickname.Name + "已經解鎖過了！");
                        }
                        nicknameList.Add(nickname);
                    }
                    //感悟點旗標
                    else if (flagItem.FlagType == QuestionFlagType.Talent)
                    {
                        TalentItem talent = data.Get<TalentItem>(flagItem.FlagId);
                        if (talent == null)
                        {
                            Logger.LogError("找不到編號" + flagItem.FlagId + "的感悟點");
                            continue;
                        }
                        // With several Talent flags, the last one enumerated wins.
                        talentID = talent.Id;
                    }
                    //一騎映射
                    else if(flagItem.FlagType == QuestionFlagType.AnimationMapping)
                    {
                        // With several AnimationMapping flags, the last one enumerated wins.
                        playerAnimationMapping = flagItem.FlagId;
                    }
                    
                }
            }
            //特殊角色與普通角色套用旗標的部分
            if (!isSpecial)
            {
                //生成稱號
                NicknameItem firstNickname = nicknameList.FirstOrDefault();
                // Only the first collected nickname is shown on an ordinary character, but
                // FinishCreatePlayer unlocks all of them.
                charData.NicknameID = firstNickname?.Id ?? string.Empty;
                charData.Nickname = firstNickname;
            }
            else
            {
                // A special character takes the default nickname from its own config entry, found
                // by the Id the factory gave it.
                string defaultNicknameID = data.Get<CharacterPropertyItem>(charData.Id).DefaultNicknameID;
                NicknameItem nickname = data.Get<NicknameItem>(defaultNicknameID);
                if(nickname != null)
                {
                    charData.NicknameID = defaultNicknameID;
                    charData.Nickname = nickname;
                    nicknameList.Add(nickname);
                }
            }
            //生成感悟點
            if (!talentID.IsNullOrEmpty())
            {
                // The single talent node replaces any nodes the factory gave the character.
                charData.TalentData.ClickedNodes.Clear();
                charData.TalentData.ClickedNodes.Add(talentID);
            }
            //一騎
            if(!playerAnimationMapping.IsNullOrEmpty())
            {
                // Written to the save data straight away, not deferred to FinishCreatePlayer.
                playData.PlayerAnimationMapping = playerAnimationMapping;
            }
        }

        /// <summary>
        /// 根據問答給予角色特殊能力值
        /// </summary>
        /// <param name="charData">角色資料</param>
        public CharacterData RandomSkillProperty(CharacterData charData)
        {
            if (charData == null)
            {
                return null;
            }
            //能力值加成
            int pointBouns = replayTimes >= 1 ? 10 : 0;
            System.Random random = new System.Random();
            //題目加成
            for (int i = 301; i <= 310; i++)
            {
                CharacterProperty cp = (CharacterProperty)i;
                int point = totalProperty.ContainsKey(cp) ? totalProperty[cp] : 0;
                int extraPoint = random.Next(GameConfig.CreatePlayerSkillPropertyMin, GameConfig.CreatePlayerSkillPropertyMax) + point + pointBouns;
                charData.Data[cp].Base = extraPoint;
            }
            //武學取向
            //筋骨/內功
            int rdm_Physique = random.Next(1, 99);
            charData.Data[CharacterProperty.Physique].Base = rdm_Physique;
            charData.Data[CharacterProperty.Intelligence].Base = 100 - rdm_Physique;
            //血量計算
            //筋骨將影響血量上限
            FormulaItem fHp = data.Get<FormulaItem>("fm_lv_up_add_hp");
            if (fHp != null)
            {
                int hpNum = fHp.EvaluateToInt(new Dictionary<string, int>()
                {
                    {"Physique", rdm_Physique},
                });
                int hpFlagBouns = 0;
                if(totalProperty.ContainsKey(CharacterProperty.MaxHP))
                {
                    hpFlagBouns = totalProperty[CharacterProperty.MaxHP];
                }
                // MaxHP is 200 to 299, plus the formula result for Physique, plus the answers'
                // MaxHP bonus. HP then copies it.
                charData.Data[CharacterProperty.MaxHP].Base = random.Next(200, 300) + hpNum + hpFlagBouns;
                charData.Data[CharacterProperty.HP].Base = charData.Data[CharacterProperty.MaxHP].Base;
            }
            //內力計算
            //內功將影響內力上限
            FormulaItem fMp = data.Get<FormulaItem>("fm_lv_up_add_mp");
            if (fMp != null)
            {
                // Neigong is read through Value rather than Base, after the 301 to 310 rolls above
                // have been applied.
                int mpNum = fMp.EvaluateToInt(new Dictionary<string, int>()
                {
                    {"Neigong", charData.Data[CharacterProperty.Neigong].Value},
                });
                int mpFlagBouns = 0;
                if (totalProperty.ContainsKey(CharacterProperty.MaxMP))
                {
                    mpFlagBouns = totalProperty[CharacterProperty.MaxMP];
                }
                // MaxMP is 100 to 199, plus the Neigong formula, plus the answers' MaxMP bonus.
                charData.Data[CharacterProperty.MaxMP].Base = random.Next(100, 200) + mpNum + mpFlagBouns;
                charData.Data[CharacterProperty.MP].Base = charData.Data[CharacterProperty.MaxMP].Base;
            }
            return charData;
        }

        /// <summary>
        /// 完成創角流程並寫入存檔
        /// </summary>
        /// <param name="charData">角色資料</param>
        public void FinishCreatePlayer(CharacterData charData)
        {
            //覆寫 Id
            charData.Id = specialCharacterID;
            //設定玩家角色的基本資料
            CharacterPropertyItem playerData = data.Get<CharacterPropertyItem>(GameConfig.PlayerTag);
            if (playerData == null)
            {
                // Without a player config entry, nothing is saved, not even the name.
                return;
            }
            playData.PlayerSurname = charData.SurName;
            playData.PlayerName = charData.Name;

            foreach (var prop in charData.Data)
            {
                // Every property's Base value is copied into the player's config entry, which then
                // serves as the player's template.
                playerData.Property[prop.Key] = prop.Value.Base;
            }
            if (charData.Nickname != null)
            {
                playerData.DefaultNicknameID = charData.NicknameID;
            }
            // Only the first clicked talent node becomes the default talent.
            string talentID = charData.TalentData.ClickedNodes.FirstOrDefault();
            if (!talentID.IsNullOrEmpty())
            {
                TalentItem talentNode = data.Get<TalentItem>(talentID);
                if (talentNode != null)
                {
                    playerData.DefaultTalent = new DefaultTalentItem()
                    {
                        TalentNodes = new List<TalentItem>() { talentNode }
                    };
                }
            }
            //稱號獲得條件執行
            if (nicknameList.HasData())
            {
                foreach (var item in nicknameList)
                {
                    // All collected nicknames are marked available and new. Their ids are appended
                    // without checking for existing entries.
                    item.isAvailable = true;
                    item.isNew = true;
                    playData.AvailableNicknames.Add(item.Id);
                }
            }
            //提交旗標結果
            if(flagDic.HasData())
            {
                // Relies on ApplyFlagEffect having run, because flagDic is created there.
                Game.Achievement.SetGameFlags(flagDic);
            }
            //如果為特殊角色
            if (isSpecialCharacter)
            {
                // A special character replaces the player's default skills, inventory and
                // equipment with those from its own config entry.
                CharacterPropertyItem cpi = data.Get<CharacterPropertyItem>(charData.Id);
                //換技能
                playerData.DefaultSkill.Clear();
                playerData.DefaultSkill.AddRange(cpi.DefaultSkill);
                //換物品
                playerData.Inventory.Clear();
                cpi.Inventory.ForEach(inv => playerData.Inventory.Add(inv.Key, inv.Value));
                //換裝備
                playerData.Equip.Clear();
                cpi.Equip.ForEach(eq => playerData.Equip.Add(eq.Key, eq.Value));
                //解鎖特殊角色圖鑑後給玩家能力值
                Game.Achievement.AssignFlag(AchievementMode.Total,
                    GameConfig.TotalAchievementTitle + "Create_" + charData.Id,
                    1);
            }
            if(replayTimes >= 1)
            {
                // On a replay, DefaultTalent must already exist, since Point is set on it
                // directly.
                playerData.DefaultTalent.Point = 10;
            }
        }

        private int GetRecoverAP(int Level)
        {
            // Reads from Game.Data rather than the injected provider, and returns 0 when the
            // formula is missing.
            FormulaItem item = Game.Data.Get<FormulaItem>("fm_ap_recover");
            int recover = 0;
            if (item != null)
            {
                recover = item.EvaluateToInt(("Level", Level));
            }
            return recover;
        }

        /// <summary>
        /// 取得問題集合周目編號
        /// </summary>
        /// <returns>周目編號</returns>
        private int GetQuestionCollectionNo()
        {
            AchievementManager achievement = Game.Achievement;
            int ending1 = achievement.GetEntry<int>("AA_End01");
            int ending2 = achievement.GetEntry<int>("AA_End02");
            int ending3 = achievement.GetEntry<int>("AA_End03");
            int ending4 = achievement.GetEntry<int>("AA_End04");
            // Adds the four ending entries together. Reaching endings 1 and 3 once each gives 2,
            // which GetQuestions clamps to collection 1.
            return ending1 + ending2 + ending3 + ending4;
        }

        /// <summary>
        /// 完成角色劇情敘事部分
        /// </summary>
        /// <param name="c">角色</param>
        public void FinishPlayer(Character c)
        {
            // Wraps the finished Character in new data, replacing the field, then saves it. It
            // depends on specialCharacterID, flagDic and nicknameList from the earlier steps.
            newCharacter = new CharacterData(c);
            FinishCreatePlayer(newCharacter);
        }
    }
}
