/*
 * Decides which alchemy and forging recipes the player can use, and supplies the data and checks
 * that the crafting screen needs. LoadData fills per-type recipe lists from the data tables. Drug
 * and poison recipes can be unlocked by a skill node learned by any teammate. Drug, cook and forge
 * recipes can be unlocked by a blackboard flag equal to 1. The lookup methods return names, icons,
 * counts, effects and materials for the chosen recipe, and SetMaterial and SetForgeMaterial report
 * shortfalls through the two UI callbacks. AddItem, RemoveItem and SetAchievement then apply the
 * crafting result to the inventory and raise the completion event.
 */
namespace Fenratro.UI
{
    using Battle;
    using Fenratro.Battle;
    using Data;
    using Flow;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using Utility;
    using static Fenratro.Utility.Extensions;

    /// <summary>
    /// Holds one snapshot of the player's new recipes and one set of loaded recipe lists per
    /// instance; a new instance is needed to see later changes to either.
    /// </summary>
    public class AlchemyController
    {
        /// <summary>
        /// 文字表控制器
        /// </summary>
        private StringTableController stringTableController;
        /// <summary>
        /// 空道具圖片
        /// </summary>
        private Sprite nullImagePrite;
        /// <summary>
        /// 配方List
        /// </summary>
        private EnumArray<AlchemyType, List<AlchemyFormulaItem>> formulaList;
        /// <summary>
        /// 配方List
        /// </summary>
        private EnumArray<BluePrintType, List<ForgeItem>> forgeList;
        /// <summary>
        /// 顯示製作按鈕
        /// </summary>
        public Action<bool> showConfirmButton;
        /// <summary>
        /// 設定材料是否可選取
        /// </summary>
        public Action<bool> setMaterialListSelectable;
        /// <summary>
        ///  拿到配方
        /// </summary>
        public List<AlchemyFormulaItem> GetFormulas(AlchemyType type)
        {
            // Only LoadData's loaders put entries into formulaList, so this holds data only for
            // the types that were requested there.
            return formulaList[type];
        }
        public List<ForgeItem> GetForges()
        {
            // Flattens every blueprint list into one new list, in the order forgeList enumerates
            // its keys; the ForgeItem objects themselves are the ones held in forgeList.
            List<ForgeItem> ForgeItemList = new List<ForgeItem>();
            foreach (var ForgeData in forgeList)
            {
                ForgeItemList.AddRange(forgeList[ForgeData.Key]);
            }
            return ForgeItemList;
        }

        public List<BluePrintType> GetForgeType()
        {
            // Lists every key registered in the constructor, including blueprint types whose list
            // is still empty.
            List<BluePrintType> ForgeTypeList = new List<BluePrintType>();
            foreach (var ForgeData in forgeList)
            {
                ForgeTypeList.Add(ForgeData.Key);
            }
            return ForgeTypeList;
        }

        /// <summary>
        /// 已習得技能
        /// </summary>
        private List<string> skillList = new List<string>();
        /// <summary>
        /// 新配方
        /// </summary>
        private Dictionary<string, AlchemyType> newFormulas = new Dictionary<string, AlchemyType>();
        /// <summary>
        /// 初始化
        /// </summary>
        public AlchemyController(Sprite sprite)
        {
            // 初始化文字表控制器
            stringTableController = new StringTableController();
            // 初始化空道具圖
            nullImagePrite = sprite;
            // 初始化配方List
            formulaList = new EnumArray<AlchemyType, List<AlchemyFormulaItem>>();
            // 初始化配方List
            forgeList = new EnumArray<BluePrintType, List<ForgeItem>>() {
                { BluePrintType.Fight,new List<ForgeItem>() },
                { BluePrintType.Sword,new List<ForgeItem>() },
                { BluePrintType.Blade,new List<ForgeItem>() },
                { BluePrintType.Long,new List<ForgeItem>() },
                { BluePrintType.Short,new List<ForgeItem>() },
                { BluePrintType.Arrow,new List<ForgeItem>() },
                { BluePrintType.Armor,new List<ForgeItem>() }
            };
            // Copies the pending new-recipe ids into a separate dictionary, so later changes to
            // Game.PlayData.NewFormulas are not seen by this instance.
            newFormulas.Clear();
            // 取得新配方
            foreach (var item in Game.PlayData.NewFormulas)
            {
                newFormulas.Add(item.Key, item.Value);
            }
        }
        /// <summary>
        /// 載入資料
        /// </summary>
        public void LoadData(bool drug, bool poison, bool cook, bool forge)
        {
            // 取得技能
            GetSkills();
            // 取得藥品配方
            if (drug)
            {
                // GetSkills has already run at the top of this method, so drug recipes can be
                // unlocked by either a Drug_ flag or a learned skill.
                GetDrugFormulas();
            }
            // 取得毒品配方
            if (poison)
            {
                // Poison recipes are unlocked only through learned skills; no blackboard flag is
                // checked for them.
                GetPoisinFormulas();
            }
            // 取得食物配方
            if (cook)
            {
                // Cook recipes are unlocked only through Cook_ flags.
                GetCookingFormulas();
            }
            // 取得鍛造配方
            if (forge)
            {
                // Forge recipes are appended to the lists created in the constructor, so calling
                // LoadData again with forge set adds the same items a second time.
                GetForgeFormulas();
            }
        }
        /// <summary>
        /// 取得技能
        /// </summary>
        private void GetSkills()
        {
            // 先取得角色技能樹
            var characters = Game.Teammates.GetAllData<CharacterData>();
            // Gathers the clicked node ids from every learned skill tree of every teammate into
            // one flat list, which CheckConditions later compares with recipe ids. Repeated ids
            // are harmless because only existence is tested.
            foreach (var item in characters)
            {
                foreach (var item2 in item.SkillTree.LearnedSkill)
                {
                    // For example, if two teammates clicked nodes ["P01"] and ["P01","P02"],
                    // skillList becomes P01, P01, P02, and recipes P01 and P02 both count as
                    // learned.
                    List<string> SkillList = item2.Value.ClickedNodes;
                    skillList.AddRange(SkillList);
                }
            }
        }
        /// <summary>
        /// 取得藥品配方
        /// </summary>
        private void GetDrugFormulas()
        {
            // 資料表資料
            Dictionary<string, AlchemyFormulaItem> dataSheet = Game.Data.Get<AlchemyFormulaItem>();
            // Scans the whole recipe table and keeps only Drug entries that are unlocked by a flag
            // or by a skill. The flag is checked first, so the skill check runs only when the flag
            // is missing or not 1.
            List<AlchemyFormulaItem> formulas = new List<AlchemyFormulaItem>();
            foreach (var item in dataSheet)
            {
                // 檢查類型是否正確
                if (item.Value.Type == AlchemyType.Drug)
                {
                    // 檢查劇情任務
                    if (CheckBlackboard(item.Value.Id, AlchemyType.Drug))
                    {
                        // 達成條件放到formulaList[AlchemyType.Drug]list
                        formulas.Add(item.Value);
                    }
                    else if (CheckConditions(item.Value.Id))
                    {
                        // 達成條件放到formulaList[AlchemyType.Drug]list
                        formulas.Add(item.Value);
                    }
                }
            }
            // Registers the filtered list under Drug, even when it is empty, so
            // GetFormulas(AlchemyType.Drug) has an entry after loading.
            formulaList.Add(AlchemyType.Drug, formulas);
        }
        /// <summary>
        /// 取得毒品配方
        /// </summary>
        private void GetPoisinFormulas()
        {
            // 資料表資料
            Dictionary<string, AlchemyFormulaItem> dataSheet = Game.Data.Get<AlchemyFormulaItem>();
            // Keeps Poison entries whose id matches a learned skill node id.
            List<AlchemyFormulaItem> formulas = new List<AlchemyFormulaItem>();
            foreach (var item in dataSheet)
            {
                // 檢查類型是否正確
                if (item.Value.Type == AlchemyType.Poison)
                {
                    // 檢查條件
                    if (CheckConditions(item.Value.Id))
                    {
                        // 達成條件放到formulaList[AlchemyType.Poison]list
                        formulas.Add(item.Value);
                    }
                }
            }
            // Registers the poison list, possibly empty.
            formulaList.Add(AlchemyType.Poison, formulas);
        }
        /// <summary>
        /// 取得食物配方
        /// </summary>
        private void GetCookingFormulas()
        {
            // 資料表資料
            Dictionary<string, AlchemyFormulaItem> dataSheet = Game.Data.Get<AlchemyFormulaItem>();
            // Keeps Cook entries only when their Cook_ flag is set to 1.
            List<AlchemyFormulaItem> formulas = new List<AlchemyFormulaItem>();
            foreach (var item in dataSheet)
            {
                // 檢查類型是否正確
                if (item.Value.Type == AlchemyType.Cook)
                {
                    // 檢查劇情任務
                    if (CheckBlackboard(item.Value.Id, AlchemyType.Cook))
                    {
                        // 達成條件放到formulaList[AlchemyType.Cook]list
                        formulas.Add(item.Value);
                    }
                }
            }
            // Registers the cooking list, possibly empty.
            formulaList.Add(AlchemyType.Cook, formulas);
        }
        /// <summary>
        /// 取得鍛造配方
        /// </summary>
        private void GetForgeFormulas()
        {
            // 資料表資料
            Dictionary<string, ForgeItem> dataSheet = Game.Data.Get<ForgeItem>();
            // Sorts each forge recipe into the list for its blueprint type. Recipes whose Type is
            // not one of the seven registered keys are skipped.
            if (dataSheet.Count > 0)
            {
                foreach (var item in dataSheet)
                {
                    // 檢查類型是否正確
                    if (forgeList.ContainsKey(item.Value.Type))
                    {
                        // 檢查劇情任務
                        if (CheckBlackboard(item.Value.Id, AlchemyType.Forge))
                        {
                            // 達成條件放到forgeList[類型]list
                            forgeList[item.Value.Type].Add(item.Value);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 確認技能包含
        /// </summary>
        /// <param name="skillId"></param>
        private bool CheckConditions(string skillId)
        {
            // The recipe id is used directly as a skill node id, and the match is an exact,
            // case-sensitive string comparison.
            return skillList.Exists(x => x.Equals(skillId));
        }
        /// <summary>
        /// 確認劇本旗標
        /// </summary>
        /// <param name="formulaId">配方ID</param>
        /// <param name="type">類型</param>
        private bool CheckBlackboard(string formulaId, AlchemyType type)
        {
            // Builds the flag key from a type prefix and the recipe id, for example recipe "X1" of
            // type Cook becomes "Cook_X1". The recipe counts as unlocked only if that entry exists
            // and reads exactly 1; any other value, such as 0 or 2, counts as locked.
            if (type == AlchemyType.Drug)
            {
                string key = "Drug_" + formulaId;
                // The ContainsKey test comes first, so GetEntry is read only for keys that exist.
                if (Game.Blackboard.EntryList().ContainsKey(key) && Game.Blackboard.GetEntry<int>(key) == 1)
                {
                    return true;
                }
            }
            else if (type == AlchemyType.Cook)
            {
                string key = "Cook_" + formulaId;
                if (Game.Blackboard.EntryList().ContainsKey(key) && Game.Blackboard.GetEntry<int>(key) == 1)
                {
                    return true;
                }
            }
            else if (type == AlchemyType.Forge)
            {
                string key = "Forge_" + formulaId;
                if (Game.Blackboard.EntryList().ContainsKey(key) && Game.Blackboard.GetEntry<int>(key) == 1)
                {
                    return true;
                }
            }
            // Types without a prefix branch, such as Poison, always get false.
            return false;
        }
        /// <summary>
        /// 檢查新的配方
        /// </summary>
        /// <param name="tabIndex">類別</param>
        public bool HasNewItem(int tabIndex)
        {
            // Maps tab positions to recipe types: 0 Drug, 1 Poison, 2 Cook, 3 Forge. Any other
            // index returns false.
            bool HasNew = false;
            switch (tabIndex)
            {
                case 0:
                    HasNew = newFormulas.ContainsValue(AlchemyType.Drug);
                    break;
                case 1:
                    HasNew = newFormulas.ContainsValue(AlchemyType.Poison);
                    break;
                case 2:
                    HasNew = newFormulas.ContainsValue(AlchemyType.Cook);
                    break;
                case 3:
                    HasNew = newFormulas.ContainsValue(AlchemyType.Forge);
                    break;
            }
            return HasNew;
        }
        /// <summary>
        /// 檢查配方為新的
        /// </summary>
        /// <param name="itemId">道具ID</param>
        /// <param name="type">類型</param>
        public bool IsItemNewLearned(string itemId, AlchemyType type)
        {
            // Finds the recipe that produces the item: forge recipes match on BaseEquipId and the
            // others on ItemId. The first match wins, and it is then looked up by recipe id in the
            // new-recipe snapshot.
            if (type == AlchemyType.Forge)
            {
                //取得配方ID
                var ForgeItemData = GetForges().Where(x => x.BaseEquipId == itemId).FirstOrDefault();
                // An item with no loaded recipe is never reported as new.
                if (ForgeItemData is null)
                {
                    return false;
                }
                return newFormulas.ContainsKey(ForgeItemData.Id);
            }
            else
            {
                //取得配方ID
                var formulaData = GetFormulas(type).Where(x => x.ItemId == itemId).FirstOrDefault();
                if (formulaData is null)
                {
                    return false;
                }
                return newFormulas.ContainsKey(formulaData.Id);
            }
        }
        /// <summary>
        /// 設定材料
        /// </summary>
        /// <param name="cell">材料</param>
        /// <param name="materialId">道具ID</param>
        /// <param name="needCount">道具需求數量</param>
        public void SetMaterial(WgMaterialCell cell, string materialId, int needCount)
        {
            // Fills one material cell with the item's icon, name, held count and required count,
            // and switches off the cell effect on a shortfall. For example, holding 2 when 3 are
            // needed disables the confirm button and the material list.
            Sprite image = GetItemImage(materialId);
            var name = GetItemName(materialId);
            var IventoryCount = GetItemCount(materialId);
            cell.SetData(image, materialId, name, IventoryCount, needCount);
            if (IventoryCount < needCount)
            {
                cell.SetEffect(false);
                // showConfirmButton is invoked without a null check, so it must be assigned before
                // this is called. setMaterialListSelectable may be left null.
                showConfirmButton(false);
                setMaterialListSelectable?.Invoke(false);
            }
            else
            {
                // A sufficient material only sets its own cell effect; it never turns the confirm
                // button back on, so the caller has to reset that before filling the cells.
                cell.SetEffect(true);
            }
        }
        /// <summary>
        /// 取得道具圖片
        /// </summary>
        /// <param name="id">道具ID</param>
        public Sprite GetItemImage(string id)
        {
            // Falls back to the placeholder sprite given to the constructor when the item is
            // unknown or has no icon.
            return Game.Data.Get<InventoryItem>(id)?.Icon ?? nullImagePrite;
        }
        /// <summary>
        /// 取得道具名稱
        /// </summary>
        /// <param name="id">道具ID</param>
        public string GetItemName(string id)
        {
            // Returns an empty string rather than null when the id has no NormalInventoryItem.
            NormalInventoryItem item = Game.Data.Get<NormalInventoryItem>(id);
            if (item == null)
            {
                return string.Empty;
            }
            return item.Name;
        }
        /// <summary>
        /// 取得配方所需材料
        /// </summary>
        /// <param name="itemId">道具ID</param>
        /// <param name="itemType">類型</param>
        public Dictionary<string, int> GetMaterials(string itemId, AlchemyType itemType)
        {
            // Searches only the loaded list for itemType and returns null when no recipe produces
            // itemId; the caller must handle that null.
            var itemForumla = this.formulaList[itemType].Find(x => x.ItemId.Equals(itemId));
            if (itemForumla is null)
            {
                return null;
            }
            return itemForumla.Materials;
        }
        /// <summary>
        /// 道具取得總數(同道具包含在倉庫)
        /// </summary>
        /// <param name="id">道具ID</param>
        public int GetItemCount(string id)
        {
            // Adds up the Count of every inventory entry with this id, so stacks of 5 and 3 give
            // 8, and an id not held gives 0.
            return Game.PlayData.PlayerInventory.Where(x => x.ItemId == id).ToList().Sum(y => y.Count);
        }
        /// <summary>
        /// 取得道具說明
        /// </summary>
        /// <param name="id">道具ID</param>
        public Dictionary<string, int> GetItemEffect(string id)
        {
            // Builds a map from localized stat label to value. Normal items contribute their
            // non-zero properties and equipment items contribute their non-zero damage values; an
            // item matching both types contributes both.
            Dictionary<string, int> keyValuePairs = new Dictionary<string, int>();

            InventoryItem item = Game.Data.Get<InventoryItem>(id);
            if (item != null)
            {
                // 根據道具類型 轉型實作 取得資料
                if (item is NormalInventoryItem)
                {
                    NormalInventoryItem normalItem = item as NormalInventoryItem;
                    // 道具屬性
                    if (normalItem.Property != null)
                    {
                        foreach (KeyValuePair<CharacterProperty, int> addProperty in normalItem.Property)
                        {
                            if (addProperty.Value == 0)
                            {
                                continue;
                            }
                            // CharacterProperty型別名稱
                            string property = stringTableController.GetValue("CharacterProperty" + (int)addProperty.Key);
                            // Dictionary.Add throws if two entries resolve to the same label text.
                            keyValuePairs.Add(property, addProperty.Value);
                        }
                    }
                }
                if (item is EquipInventoryItem)
                {
                    EquipInventoryItem equipItem = item as EquipInventoryItem;
                    // 道具屬性
                    if (equipItem.Hurt != null && equipItem.Hurt.Count > 0)
                    {
                        foreach (KeyValuePair<HurtType, int> addHurt in equipItem.Hurt)
                        {
                            // 0時不顯示
                            if (addHurt.Value == 0)
                            {
                                continue;
                            }
                            // HurtType型別名稱
                            string hurt = stringTableController.GetValue("Hurt" + (int)addHurt.Key);
                            keyValuePairs.Add(hurt, addHurt.Value);
                        }
                    }
                }
            }
            return keyValuePairs;
        }

        public string GetItemBuff(string id)
        {
            string resultStr = string.Empty;
            // 取得道具資料
            NormalInventoryItem item = Game.Data.Get<NormalInventoryItem>(id);
            // 道具資料存在，Buff存在
            if (item != null && item.normalBuffer != null)
            {
                // 屬性 數值
                var BufferProperty = item.normalBuffer.Property.Where(b => b.Value != 0).FirstOrDefault();
                // CharacterProperty型別名稱
                string property = stringTableController["CharacterProperty" + (int)BufferProperty.Key];
                // The sign is written out separately and the magnitude is taken with Math.Abs, so
                // a value of -10 with Percent arithmetic becomes label, "-", "10", "%", then a
                // full-width comma and the formatted duration.
                string symbol = BufferProperty.Value >= 0 ? "+" : "-";
                bool Arithmetic = item.normalBuffer.Arithmetic == ArithmeticType.Percent;
                string Duration = string.Format(stringTableController["UITeamDuration"], item.normalBuffer.TotalTime);
                resultStr = property + symbol + Math.Abs(BufferProperty.Value) + (Arithmetic ? "%" : "") + "，" + Duration;
            }
            return resultStr;
        }
        /// <summary>
        /// 取得道具描述
        /// </summary>
        /// <param name="id">道具ID</param>
        public string GetItemDescription(string id)
        {
            // Unknown ids give an empty description instead of null.
            return Game.Data.Get<NormalInventoryItem>(id)?.Description ?? string.Empty;
        }
        /// <summary>
        /// 材料是否足夠
        /// </summary>
        public bool IsMaterialEnough(AlchemyFormulaItem item)
        {
            Dictionary<string, int> Materials = item.Materials;
            // A recipe with no materials counts as craftable.
            if (!Materials.HasData())
            {
                return true;
            }
            bool isMaterialEnough = true;
            foreach (KeyValuePair<string, int> material in Materials)
            {
                // 道具ID
                string materialId = material.Key;
                // 需求數目
                int materialNeedCount = material.Value;
                // 道具持有數目
                if (this.GetItemCount(materialId) < materialNeedCount)
                {
                    // 材料數不夠
                    isMaterialEnough = false;
                    // Stops at the first material whose total held count is below its requirement;
                    // the remaining materials are not checked.
                    break;
                }
            }

            return isMaterialEnough;
        }
        /// <summary>
        /// 取得成品
        /// </summary>
        /// <param name="id">道具ID</param>
        /// <param name="count">道具數量</param>
        public void AddItem(string id, int count)
        {
            // 取得自身道具
            InventoryAction itemAction = new InventoryAction() {
                // 道具ID
                inventoryId = id,
                // 取得數量
                count = count,
                // 加入
                state = SetFlagAction.Method.Add
            };
            // The effect of the action comes from GetValue. AddItem and RemoveItem differ only in
            // the Add or Sub state they set.
            itemAction.GetValue();
        }
        /// <summary>
        /// 消耗道具
        /// </summary>
        /// <param name="id">道具ID</param>
        /// <param name="count">道具數量</param>
        public void RemoveItem(string id, int count)
        {
            // 取得自身道具
            InventoryAction itemAction = new InventoryAction
            {
                // 道具ID
                inventoryId = id,
                // 取得數量
                count = count,
                // 拿掉
                state = SetFlagAction.Method.Sub
            };
            itemAction.GetValue();
        }
        /// <summary>
        /// 連接成就
        /// </summary>
        /// <param name="tabIndex">分到哪類</param>
        public void SetAchievement(int tabIndex, string itemID)
        {
            // Maps the tab index to a completion event: 0 Drug, 1 Poison, 2 Cook. The forge tab
            // (3) and any other index log an error and return without raising an event, so the
            // initial DrugComplete value is never sent for them.
            BattleEventType battleEvent = BattleEventType.DrugComplete;
            switch (tabIndex)
            {
                case 0:
                    battleEvent = BattleEventType.DrugComplete;
                    break;
                case 1:
                    battleEvent = BattleEventType.PoisonComplete;
                    break;
                case 2:
                    battleEvent = BattleEventType.CookComplete;
                    break;
                default:
                    Logger.LogError("找不到對應成就類別");
                    return;
            }
            Game.PlayData.OnEvent(battleEvent, itemID);
        }
        /// <summary>
        /// 取得鍛造類別
        /// </summary>
        /// <param name="type">類別ID</param>
        public string GetForgeTypeName(BluePrintType type)
        {
            string forgeTtypeName = string.Empty;
            switch (type)
            {
                case BluePrintType.Fight:
                    // Names come from the keys BluePrintType1 to BluePrintType7, in the order the
                    // types are registered in the constructor. An unlisted value falls back to its
                    // enum name.
                    forgeTtypeName = stringTableController.GetValue("BluePrintType1");
                    break;
                case BluePrintType.Sword:
                    forgeTtypeName = stringTableController.GetValue("BluePrintType2");
                    break;
                case BluePrintType.Blade:
                    forgeTtypeName = stringTableController.GetValue("BluePrintType3");
                    break;
                case BluePrintType.Long:
                    forgeTtypeName = stringTableController.GetValue("BluePrintType4");
                    break;
                case BluePrintType.Short:
                    forgeTtypeName = stringTableController.GetValue("BluePrintType5");
                    break;
                case BluePrintType.Arrow:
                    forgeTtypeName = stringTableController.GetValue("BluePrintType6");
                    break;
                case BluePrintType.Armor:
                    forgeTtypeName = stringTableController.GetValue("BluePrintType7");
                    break;
                default:
                    forgeTtypeName = type.ToString();
                    break;
            }
            return forgeTtypeName;
        }
        /// <summary>
        /// 取得鍛造裝備名稱
        /// </summary>
        /// <param name="id">道具ID</param>
        public string GetForgeItemName(string id)
        {
            // Unlike GetItemName, the result of Get is used without a null check.
            return Game.Data.Get<EquipInventoryItem>(id).Name;
        }
        /// <summary>
        /// 取得鍛造配方所需材料
        /// </summary>
        /// <param name="itemId">道具ID</param>
        /// <param name="type">類型</param>
        public Dictionary<string, EnumArray<InventoryType, int>> GetForgeMaterials(string itemId, BluePrintType type)
        {
            // Builds one entry per equipment part of the recipe, keyed by the part's localized
            // name. Each entry maps every material type the part accepts to the part's GridCount.
            // For example, a part with GridCount 3 that accepts two types becomes {typeA: 3,
            // typeB: 3}.
            Dictionary<string, EnumArray<InventoryType, int>> alchemyMaterial = new Dictionary<string, EnumArray<InventoryType, int>>();
            // The recipe is found by BaseEquipId only within the list for the given type. If none
            // matches, the following loop dereferences null.
            var itemForgeData = this.forgeList[type].Find(x => x.BaseEquipId.Equals(itemId));
            foreach (var equipPart in itemForgeData.EquipParts)
            {
                string partName = GetEquipPartTypeName(equipPart.PartType);
                int gridCount = equipPart.GridCount;
                var materialsList = equipPart.Materials;
                var materialsDic = new EnumArray<InventoryType, int>();
                foreach (InventoryType material in materialsList)
                {
                    materialsDic.Add(material, gridCount);
                }
                // Two parts whose names resolve to the same text would make this Add throw.
                alchemyMaterial.Add(partName, materialsDic);
            }
            return alchemyMaterial;
        }
        /// <summary>
        /// 取得鍛造裝備描述
        /// </summary>
        /// <param name="id">道具ID</param>
        public string GetForgeItemDescription(string id)
        {
            // The result of Get is used without a null check, as in GetForgeItemName.
            return Game.Data.Get<EquipInventoryItem>(id).Description;
        }
        /// <summary>
        ///  設定鍛造材料
        /// </summary>
        /// <param name="cell">材料</param>
        /// <param name="materialName">材料名稱</param>
        /// <param name="materialList">需求材料數</param>
        public void SetForgeMaterial(WgMaterialCell cell, string materialName, EnumArray<InventoryType, int> materialList)
        {
            // Builds the cell label "Part：TypeA/TypeB/", then cuts the last character to drop the
            // trailing slash. It also sums the player's holdings across all accepted types.
            var materialNameTex = materialName + "：";
            var needMaterialCount = 0;
            var inventoryCount = 0;
            foreach (var material in materialList)
            {
                materialNameTex = materialNameTex + GetForgeMaterialTypeName(material.Key) + "/";
                // Every value in materialList is the same GridCount when it comes from
                // GetForgeMaterials, so keeping the last one gives the part's requirement.
                needMaterialCount = material.Value;
                // The accepted types pool together: holding 2 of typeA and 1 of typeB meets a
                // requirement of 3.
                inventoryCount += GetTotalCountOfInventoryType(material.Key);
            }
            // The material id is passed as null because the cell stands for a group of material
            // types rather than one item.
            cell.SetData(nullImagePrite, null, materialNameTex.Trim().Substring(0, materialNameTex.Length - 1), inventoryCount, needMaterialCount);
            if (inventoryCount < needMaterialCount)
            {
                cell.SetEffect(false);
                // As in SetMaterial, a shortfall turns off the confirm button and the list, and a
                // sufficient part never turns them back on.
                showConfirmButton(false);
                setMaterialListSelectable?.Invoke(false);
            }
            else
            {
                cell.SetEffect(true);
            }
        }
        /// <summary>
        /// 取得道具類型名稱
        /// </summary>
        /// <param name="type">類型</param>
        private string GetEquipPartTypeName(EquipPartType type)
        {
            // Reads the label "EquipPartType" plus the enum's integer value.
            return stringTableController.GetValue("EquipPartType" + (int)type);
        }
        /// <summary>
        /// 取得道具類型名稱
        /// </summary>
        /// <param name="type">類型</param>
        private string GetForgeMaterialTypeName(InventoryType type)
        {
            // Reads the label "InventoryType" plus the enum's integer value.
            return stringTableController.GetValue("InventoryType" + (int)type);
        }
        /// <summary>
        /// 根據類型 取得倉庫數量
        /// </summary>
        /// <param name="type">類型</param>
        public int GetTotalCountOfInventoryType(InventoryType type)
        {
            // Sums the Count of every inventory entry whose item has this type, giving 0 when none
            // match.
            return Game.PlayData.PlayerInventory.Where(x => x.Item.Type == type).ToList().Sum(y => y.Count);
        }
        /// <summary>
        /// 材料是否足夠
        /// </summary>
        public bool IsMaterialEnough(ForgeItem item)
        {
            EnumArray<InventoryType, int> materialList = new EnumArray<InventoryType, int>();
            var EquipParts = item.EquipParts;
            // A forge recipe with no equipment parts counts as craftable.
            if (!EquipParts.HasData())
            {
                return true;
            }
            foreach (var equipPart in item.EquipParts)
            {
                foreach (var materials in equipPart.Materials)
                {
                    var materialName = GetForgeMaterialTypeName(materials);
                    var gridCount = equipPart.GridCount;
                    if (materialList.ContainsKey(materials))
                    {
                        materialList[materials] += gridCount;
                    }
                    else
                    {
                        materialList.Add(materials, gridCount);
                    }
                }
            }
            bool isMaterialEnough = true;
            // Each part is checked on its own against the whole inventory, comparing the sum of
            // its accepted types with its GridCount. Stock counted for one part is counted again
            // for the next part.
            foreach (var equipPart in EquipParts)
            {
                int materialNeedCount = equipPart.GridCount;
                // 道具持有數目
                if (equipPart.Materials.Sum(x => this.GetTotalCountOfInventoryType(x)) < materialNeedCount)
                {
                    // 材料數不夠
                    isMaterialEnough = false;
                    // The first part that falls short ends the check with false.
                    break;
                }
            }
            return isMaterialEnough;
        }
    }
}
