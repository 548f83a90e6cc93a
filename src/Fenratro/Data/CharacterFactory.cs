/*
 * Builds Character objects from CharacterPropertyItem records. Create(id) throws when the id is
 * empty or has no record. Create(item) sets identity fields and level, then builds properties,
 * skill tree, equipment and talents in that order. The order matters because equipment bonuses are
 * added onto character.Data, which CreateProperty must fill first. Each helper reuses a part
 * already present on the character, else makes a new one. Stored neigong, talent and skill bonuses
 * are only recorded here and get applied later by CharacterEventHandler.OnInitial when the
 * character is added to a CharacterManager.
 */
using Artemis;
using MoreLinq;
using System;
using Fenratro.Utility;

namespace Fenratro.Data
{
    public class CharacterFactory
    {
        private IDataProvider data;

        /// <summary>
        /// Built once from the same data provider and made public; the factory itself never calls
        /// it.
        /// </summary>
        public readonly CharacterFormulas defaultFormulas;

        public CharacterFactory(IDataProvider data)
        {
            this.data = data;
            defaultFormulas = new CharacterFormulas(data);
        }

        public Character Create(string id)
        {
            if (id.IsNullOrEmpty())
            {
                throw new Exception("建立 Character 時 ID 為空 !!");
            }

            var item = data.Get<CharacterPropertyItem>(id);
            if (item == null)
            {
                throw new Exception("建立 Character 時找不到 ID = " + id + " 的 CharacterPropertyItem !!");
            }

           return Create(item);
        }

        public Character Create(CharacterPropertyItem item)
        {
            Character character = new Character();
            character.Id = item.Id;
            character.Description = item.Desc;
            character.NicknameID = item.DefaultNicknameID;
            character.TakeWeaponMode = item.TakeWeaponMode;
            character.CharacteristicId = item.BattleCharacteristicId;
            
            character.SetLevel(item.Level);
            
            character.Inventory = new Inventory(item.Inventory);
            character.Data = CreateProperty(character, item);
            character.SkillTree = CreateSkillTree(character, item);
            // Must run after CreateProperty, because equipment stats are added onto the Base
            // values set there.
            character.Equip = CreateEquip(character, item);
            character.TalentData = CreateTalent(character, item);

            return character;
        }

        private CharacterPropertyArray CreateProperty(Character character, CharacterPropertyItem item)
        {
            // Reuses the character's existing property array when one is set, otherwise starts a
            // new one.
            CharacterPropertyArray properties = character.Data ?? new CharacterPropertyArray();
            if (item.Property != null)
            {
                foreach (var member in Utility.EnumCacheFor<CharacterProperty>.Members)
                {
                    CharacterProperty property = member.value;
                    // Overwrites Base for every CharacterProperty member from the record, leaving
                    // other fields of each entry untouched.
                    properties[property].Base = item.Property[property];
                }
            }
            return properties;
        }

        private LearnedSkillTree CreateSkillTree(Character character, CharacterPropertyItem item)
        {
            LearnedSkillTree skillTree = character.SkillTree ?? new LearnedSkillTree();
            if (item.DefaultSkill.HasData())
            {
                for (int i = 0; i < item.DefaultSkill.Count; i++)
                {
                    DefaultSkillItem skill = item.DefaultSkill[i];
                    // Skips null entries, empty book ids and books already learned, so the first
                    // entry for a book wins.
                    if (skill != null && !skill.BookId.IsNullOrEmpty() 
                        && !skillTree.LearnedSkill.ContainsKey(skill.BookId))
                    {
                        var skillItem = data.Get<SkillTreeItem>(skill.BookId);
                        skillTree.LearnedSkill.Add(skill.BookId, new LearnSkill(skill, skillItem.MaxExp, false));

                        if (skillItem.Type == InventoryType.Neigong_Book)
                        {
                            // Only records the id. The inner-art bonus is added later by
                            // OnInitial; when several neigong books are listed, the last one wins.
                            character.CurrentNeiGongID = skillItem.Id;
                        }
                    }
                }
            }
            return skillTree;
        }

        private CharacterEquipArray CreateEquip(Character character, CharacterPropertyItem item)
        {
            CharacterEquipArray equipment = character.Equip ?? new CharacterEquipArray();
            if (item.Equip != null)
            {
                foreach (var member in Utility.EnumCacheFor<EquipType>.Members)
                {
                    EquipType type = member.value;
                    string id = item.Equip[type];
                    if (!id.IsNullOrEmpty())
                    {
                        // The item is resolved from the id through InventoryEx. Ids that do not
                        // resolve are skipped, and their slot stays empty.
                        InventoryEx inventory = new InventoryEx() { ItemId = id, IsNew = false };
                        if (inventory.Item != null)
                        {
                            EquipInventoryItem equip = inventory.Item as EquipInventoryItem;
                            if (equip != null && equip.Property != null)
                            {
                                foreach (var mamber in Utility.EnumCacheFor<CharacterProperty>.Members)
                                {
                                    CharacterProperty property = mamber.value;
                                    int amount = equip.Property[mamber.value];
                                    if (amount != 0)
                                    {
                                        // MaxHP and MaxMP bonuses also raise current HP and MP so
                                        // a new character starts full. Example: 100/100 HP with
                                        // +20 MaxHP becomes 120/120.
                                        if (property == CharacterProperty.MaxHP)
                                        {
                                            character.Data[property].Base += amount;
                                            character.Data[CharacterProperty.HP].Base += amount;
                                        }
                                        else if (property == CharacterProperty.MaxMP)
                                        {
                                            character.Data[property].Base += amount;
                                            character.Data[CharacterProperty.MP].Base += amount;
                                        }
                                        else
                                        {
                                            // All other stats go through AddProperty with a false
                                            // flag.
                                            character.AddProperty(property, amount, false);
                                        }
                                    }
                                }
                            }

                            // Only resolved items are slotted and reported through OnEquipChange.
                            equipment[type] = inventory;
                            character.OnEquipChange(type, inventory);
                        }
                    }
                }
            }
            return equipment;
        }

        private TalentData CreateTalent(Character character, CharacterPropertyItem item)
        {
            TalentData talentData = character.TalentData ?? new TalentData();
            if (item.DefaultTalent != null)
            {
                // Only the starting points and node ids are stored here; each node's values are
                // added later in OnInitial.
                talentData.NewPoint = item.DefaultTalent.Point;
                var nodes = item.DefaultTalent.TalentNodes;
                if (nodes.HasData())
                {
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        if (nodes[i] != null)
                        {
                            talentData.ClickedNodes.Add(nodes[i].Id);
                        }
                    }
                }
            }
            return talentData;
        }
    }
}
