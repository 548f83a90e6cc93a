/*
 * Player inventory grids and their item actions. PlayerInventoryController routes a clicked item
 * by its parent category (type code / 100): weapons open a slot-choice overlay, armor is equipped
 * directly, and books and consumables ask for confirmation first. Every other category sends an
 * event at once. The clicked item is held in inventoryEx between the click and the dialog or
 * overlay result, and UseItem turns it into an EquipEventArgs whose callback closes the overlay
 * and clears it. SkillBookInventoryController and BookInventoryController show only books, laid
 * out as a null row 0, then the equipped book, the current neigong book and the rest, padded with
 * nulls.
 */
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Utility;
using Fenratro.Resource;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Image = UnityEngine.UI.Image;
using static Fenratro.Utility.Extensions;

namespace Fenratro.UI
{
    public class PlayerInventoryController : TypeInventoryController
    {
        public Action<RectTransform, InventoryEx, InventoryEx> ShowCompare;
        public Action HideCompare;
        public Action<EquipType[], InventoryEx[]> OpenOverlay;
        public Action AfterUseItem;

        public Action<Sprite> CreateDragImaeg;
        public Action DragImaeg;

        /// <summary>
        /// Item chosen by the last click, kept until a dialog answer, an equip callback or
        /// CancelItem clears it; the dialog lambdas read this field when the answer arrives, not
        /// the value it had at click time.
        /// </summary>
        protected InventoryEx inventoryEx;

        /// <summary>
        /// Set through OnCharacterChange or a subclass constructor; the weapon and fashion branches
        /// of ClickCell read it without a null check, so it has to be set before those items are
        /// clicked.
        /// </summary>
        protected ICharacter currentCharacter;
        protected StringTableController stringTableController;

        public void OnCharacterChange(ICharacter character)
        {
            currentCharacter = character;
        }

        public PlayerInventoryController(Inventory model, params IView<Inventory>[] view) : base(model)
        {
            stringTableController = new StringTableController();
        }

        public void CancelItem()
        {
            inventoryEx = null;
        }

        public override void ClickCell(int index)
        {
            // Any open tip is hidden before the click is handled, even when the slot turns out to
            // be empty.
            HideTip?.Invoke();

            InventoryEx itemEx = filterInventory[index];
            if (itemEx == null)
            {
                return;
            }

            inventoryEx = itemEx;
            InventoryType itemType = inventoryEx.Item.Type;
            // Integer division groups item types by category, e.g. a type coded 1203 maps to
            // category 12.
            InventoryType parentType = (InventoryType)((int)itemType / 100);
            switch (parentType)
            {
                case InventoryType.Weapon:
                    {
                        // The overlay gets both weapon slots with what the character currently
                        // holds in each, so the player picks which hand to replace.
                        EquipType[] equipTypes = new EquipType[] { EquipType.MajorWeapon, EquipType.MinorWeapon };
                        InventoryEx[] inventoryExs = new InventoryEx[2];
                        inventoryExs[0] = currentCharacter.Equip[EquipType.MajorWeapon];
                        inventoryExs[1] = currentCharacter.Equip[EquipType.MinorWeapon];
                        OpenOverlay?.Invoke(equipTypes, inventoryExs);
                        return;
                    }
                case InventoryType.Armor:
                    // Armor defaults to the cloth slot; jewelry and fashion types pick their own
                    // slots.
                    EquipType equip = EquipType.Cloth;
                    if (itemType == InventoryType.Jewelry_Armor)
                        equip = EquipType.Jewelry;
                    else if (itemType == InventoryType.Fashion_Armor)
                    {
                        equip = EquipType.Fashion;
                        // Fashion may only be equipped by the player character; for anyone else
                        // the click ends here with inventoryEx still set.
                        if (currentCharacter.Id != GameConfig.PlayerTag)
                            return;
                    }
                    else
                        equip = EquipType.Cloth;
                    UseItem(equip);
                    return;
                case InventoryType.Book:
                    {

                        string title = string.Empty;
                        string message = string.Format(stringTableController.GetValue("InventoryDialogText2"), inventoryEx.Item.Name);
                        Action<bool> onResult = (bool confirm) =>
                        {
                            if (confirm)
                            {
                                UseItem(EquipType.Book);
                            }
                            else
                            {
                                inventoryEx = null;
                            }
                        };
                        Game.UI.ShowDialog(title, message, onResult);
                    }
                    return;
                case InventoryType.Medicine:
                case InventoryType.Food:
                    {
                        if (inventoryEx.Item is NormalInventoryItem item)
                        {
                            // Items usable only in battle, or with no use time, are ignored here;
                            // the selection stays set.
                            if (item.UseTIme == InventoryUseTime.Battle || item.UseTIme == InventoryUseTime.None)
                                return;
                        }

                        string title = string.Empty;
                        // Unlike the book message, this one is built by appending the item name
                        // rather than by string.Format.
                        string message = stringTableController.GetValue("InventoryDialogText") + inventoryEx.Item.Name;
                        Action<bool> onResult = (bool confirm) =>
                        {
                            if (confirm)
                            {
                                // The event is built when the player confirms, so it carries
                                // whatever inventoryEx holds at that moment.
                                NormalEventArgs args = new NormalEventArgs()
                                {
                                    ItemEx = inventoryEx,
                                    Character = currentCharacter
                                };
                                Game.Event.Send(args);
                            }
                            else
                            {
                                inventoryEx = null;
                            }
                        };
                        Game.UI.ShowDialog(title, message, onResult);
                    }
                    return;
                default:
                    // Remaining categories need no confirmation and are sent straight to the event
                    // system.
                    NormalEventArgs args2 = new NormalEventArgs()
                    {
                        ItemEx = inventoryEx,
                        Character = currentCharacter
                    };
                    Game.Event.Send(args2);
                    return;
            }
        }

        public override void UpdateCell(UIScrollCellBase cell, int index)
        {
            InventoryEx itemEx = filterInventory[index];
            // Empty slots still get a fully cleared cell so a reused cell shows no leftover data.
            InventoryCell cellData = new InventoryCell()
            {
                Sprite = null,
                Count = string.Empty,
                Name = string.Empty,
                IsNew = false,
                IsFavorite = false,
                YinAndYangColor = Color.clear
            };
            if (itemEx != null)
            {
                cellData.Sprite = GetItemSprite(index);
                cellData.Count = itemEx.Count.ToString();
                cellData.Name = itemEx.Item.Name;
                cellData.IsNew = itemEx.IsNew;
                cellData.IsFavorite = IsFavoriteItem(index);
                // Only skill-tree items carry a yin-yang color; anything else gets Color.clear.
                cellData.YinAndYangColor = (itemEx.Item as SkillTreeItem)?.YinYangColor ?? Color.clear;
            }
            cell.SetCellView(cellData);
        }

        public bool UseItem(EquipType equipType)
        {
            HideTip?.Invoke();
            HideCompare?.Invoke();
            // Stays true unless the book restriction below blocks the equip; it is also the return
            // value.
            bool flag = true;
            // 是否可以裝備判斷
            if (equipType == EquipType.Book)
            {
                if (inventoryEx?.Item != null)
                    if (inventoryEx.Item is SkillTreeItem skillTreeItem)
                    {
                        // A book with a non-empty CharacterOnlyList can only be equipped by a
                        // character whose Id is in that list.
                        if (skillTreeItem.CharacterOnlyList.HasData() && !skillTreeItem.CharacterOnlyList.Exists(id => id == currentCharacter.Id))
                        {
                            string msg = Game.Data.Get<StringTableItem>("InventoryTip98").StringValue;
                            Action<bool> onResult = (confirm) => { };
                            // The refusal dialog is shown after a 0.1 second timer instead of
                            // immediately.
                            new Timer(0.1f, () => { Game.UI.ShowDialog(string.Empty, msg, onResult, true); }).Start();
                            flag = false;
                        }
                    }
            }
            // Normal (non-equipment) items are cleared before the event is built, so the
            // EquipEventArgs for them carries a null ItemEx.
            if (inventoryEx != null && inventoryEx.Item is NormalInventoryItem)
            {
                inventoryEx = null;
            }

            if (flag)
            {
                // A null ItemEx is also sent when inventoryEx is already null, which is how row 0
                // of the book lists sends a Book equip with no item.
                EquipEventArgs args = new EquipEventArgs()
                {
                    ItemEx = inventoryEx,
                    Character = currentCharacter,
                    Type = equipType,
                    CallBack = () =>
                    {
                        // The callback runs when the event handler calls it, closing the overlay
                        // if one is open and dropping the selection.
                        Game.UI.Get<UIOverlay>()?.Close();
                        inventoryEx = null;
                    }
                };
                Game.Event.Send(args);
            }

            return flag;
        }

        public virtual void DoOrder()
        {
            // Nulls are dropped, then items sort by ItemId and, within the same id, by level, e.g.
            // two entries of one id at levels 2 and 1 come out level 1 first.
            var newFilterList = filterInventory.Where(item => item != null).OrderBy(item => item.ItemId).ThenBy(item => (int)item.Item.Level).ToList();
            filterInventory.Clear();
            foreach (var item in newFilterList)
            {
                filterInventory.Add(item, item.Count);
                Logger.Log(item.Item.Id);
            }
            // After rebuilding, padding is added back to fill whole rows and pages, and the view
            // is told the new length.
            filterInventory.SupplementNull(OnePageCount(), OneLineCount());
            UpdateView?.Invoke(filterInventory.Count);

            // The backing Model gets the same ordering, without padding, so it matches the
            // displayed order.
            var newList = Model.Where(itemEx => itemEx != null).OrderBy(itemEx => itemEx.ItemId).ThenBy(itemEx => (int)itemEx.Item.Level).ToList();
            Model.Clear();
            foreach (var item in newList)
            {
                Model.Add(item, item.Count);
            }
        }

        public void CompareEquip(RectTransform transform, InventoryEx itemEx)
        {
            // The hovered item is compared with the item currently selected by a click, which may
            // be null.
            ShowCompare?.Invoke(transform, itemEx, inventoryEx);
        }
    }


    public class SkillBookInventoryController : PlayerInventoryController
    {
        /// <summary>
        /// Copy of filterInventory taken the first time FilterOrder runs; every later tab filters
        /// this copy, so later changes to filterInventory do not reach it.
        /// </summary>
        private FilterInventory originalFilterInventory;
        /// <summary>
        /// Per-type flags for the book types the current tab shows.
        /// </summary>
        private EnumArray<InventoryType, bool> filterType;
        public Action<SkillTreeItem> UpdateSkillTree;
        public SkillBookInventoryController(Inventory model, Character character, params IView<Inventory>[] view) : base(model, view)
        {
            // Only the book category is listed, and currentType starts at tab 0.
            InventoryTypeArray = new InventoryType[] { InventoryType.Book };
            filterType = new EnumArray<InventoryType, bool>();
            currentCharacter = character;
            currentType = 0;
        }

        protected override int MatchNewType(InventoryItem item)
        {
            // Non-book items return -1; every book returns 0, the only tab index this controller
            // uses.
            if ((int)item.Type / 100 != (int)InventoryType.Book)
                return -1;
            return 0;
        }

        public void OnTabChange(int type)
        {
            currentType = type;
            if (filterType != null)
            {
                // All flags are cleared first so only the new tab's types stay visible.
                foreach (var item in filterType)
                {
                    filterType[item.Key] = false;
                }
            }
            switch (currentType)
            {
                case 0:
                    filterType[InventoryType.Fight_Book] = true;
                    break;
                case 1:
                    filterType[InventoryType.Sword_Book] = true;
                    break;
                case 2:
                    filterType[InventoryType.Blade_Book] = true;
                    break;
                case 3:
                    filterType[InventoryType.Spear_Book] = true;
                    break;
                case 4:
                    filterType[InventoryType.Arrow_Book] = true;
                    break;
                case 5:
                    filterType[InventoryType.Short_Book] = true;
                    break;
                case 6:
                    filterType[InventoryType.Neigong_Book] = true;
                    break;
                // Tab 7 turns on every enum value from Qinggong_Book up to and including numeric
                // value 318; a tab index outside 0 to 7 leaves all flags off, so only the null row
                // 0 and padding are shown.
                case 7:
                    for (var i = InventoryType.Qinggong_Book; (int)i <= 318; i++)
                    {
                        filterType[i] = true;
                    }
                    break;
            }
            FilterOrder();
        }

        public override void ClickCell(int index)
        {
            InventoryEx itemEx = filterInventory[index];
            // Row 0 is checked before the null check because FilterOrder always puts a null
            // placeholder there; clicking it sends a Book equip with no item and clears the skill
            // tree view.
            if (index == 0)
            {
                inventoryEx = null;
                UseItem(EquipType.Book);
                UpdateSkillTree?.Invoke(null);
                return;
            }
            if (itemEx == null)
            {
                return;
            }

            inventoryEx = itemEx;
            // The skill tree is only refreshed when UseItem was not blocked by the book's
            // character restriction.
            if (UseItem(EquipType.Book))
            {
                var skillTreeItem = Game.Data.Get<SkillTreeItem>(itemEx.ItemId);
                UpdateSkillTree?.Invoke(skillTreeItem);
            }
        }

        public override void UpdateCell(UIScrollCellBase cell, int index)
        {
            var itemEx = filterInventory[index];
            Sprite sprite = null;
            string name = string.Empty;
            bool isNew = false;
            bool isEquip = false;
            bool isCurrent = false;
            bool isExpert = false;
            Color color = Color.clear;

            if (itemEx != null)
            {
                sprite = GetItemSprite(index);
                name = itemEx.Item.Name;
                isNew = itemEx.IsNew;
                // When currentCharacter is not a Character, the flags are read from the player.
                var character = currentCharacter as Character ?? Game.PlayData.Player;

                isEquip = character.Equip[EquipType.Book]?.ItemId == itemEx.ItemId;
                isCurrent = character.CurrentNeiGongID == itemEx.ItemId;
                // Expert state is only looked up for skills the character has learned; others stay
                // false.
                if (character.SkillTree.LearnedSkill.ContainsKey(itemEx.ItemId))
                {
                    isExpert = character.SkillTree[itemEx.ItemId].IsExpert;
                }
                color = (itemEx.Item as SkillTreeItem).YinYangColor;
            }
            else if (index == 0)
            {
                // The null row 0 shows the unequip sprite and text; other null rows stay blank.
                sprite = Game.Resource.Load<Sprite>("UI/Sprite/SkillTree/Img_UnEquipBook.png");
                name = Game.Data.Get<StringTableItem>("UISkillRemovebook")?.StringValue;
            }
            // The cell receives seven values in this order, so the order here has to match what
            // the cell reads.
            object[] args = new object[] { sprite, name, isNew, isEquip, isCurrent, isExpert, color };
            cell.SetCellView(args);
        }

        public void FilterOrder()
        {
            if (originalFilterInventory == null)
            {
                originalFilterInventory = new FilterInventory();
                originalFilterInventory.AddRange(filterInventory);
            }

            // An empty snapshot leaves the list as it is, without the null row 0 or padding.
            if (!originalFilterInventory.HasData())
            {
                return;
            }

            var list = new List<InventoryEx>();
            InventoryEx current = null;
            InventoryEx equip = null;

            foreach (var item in originalFilterInventory)
            {
                // Items whose type is not enabled for the current tab are skipped.
                if (item == null || item.Item == null || !filterType.ContainsKey(item.Item.Type) || !filterType[item.Item.Type])
                    continue;
                // The book in the character's book slot is pulled out to be pinned first; if
                // several entries match, the last one wins.
                if (currentCharacter.Equip[EquipType.Book] != null && item.ItemId == currentCharacter.Equip[EquipType.Book].ItemId)
                {
                    equip = item;
                    continue;
                }
                // The current neigong book is pulled out to be pinned second.
                if (item.ItemId == currentCharacter.CurrentNeiGong?.Id)
                {
                    current = item;
                    continue;
                }
                list.Add(item);
            }

            filterInventory.Clear();
            if (equip != null)
            {
                // Pinned books are added with count 1, while the remaining list is added as it is.
                filterInventory.Add(equip, 1);
            }
            if (current != null)
            {
                filterInventory.Add(current, 1);
            }
            if (list.HasData())
            {
                filterInventory.AddRange(list);
            }

            // E.g. equipped E, current C and others A, B give [null, E, C, A, B] followed by null
            // padding.
            filterInventory.Insert(0, null);
            filterInventory.SupplementNull(OnePageCount(), OneLineCount());
            UpdateView?.Invoke(filterInventory.Count);
        }
    }

    public class BookInventoryController : PlayerInventoryController
    {
        /// <summary>
        /// Equipped book as last read by GetEquipBook during DoOrder; FilterOrder pins it only if
        /// DoOrder has already run.
        /// </summary>
        private InventoryEx equipSkillBook;

        public InventoryEx EquipSkillBook => equipSkillBook;

        private FilterInventory originalFilterInventory;

        public Action<SkillTreeItem> UpdateSkillTree;

        public BookInventoryController(Inventory model, params IView<Inventory>[] view) : base(model)
        {
            currentType = 0;
            // Same book-only setup as SkillBookInventoryController, but the filter flags are
            // passed in by the caller.
            InventoryTypeArray = new InventoryType[] { InventoryType.Book };
        }

        public override void ClickCell(int index)
        {
            InventoryEx itemEx = filterInventory[index];
            // Row 0 holds the null placeholder; clicking it sends a Book equip with no item and
            // clears the skill tree view.
            if (index == 0)
            {
                inventoryEx = null;
                UseItem(EquipType.Book);
                UpdateSkillTree?.Invoke(null);
                return;
            }
            if (itemEx == null)
            {
                return;
            }
            inventoryEx = itemEx;
            if (UseItem(EquipType.Book))
            {
                var skillTreeItem = Game.Data.Get<SkillTreeItem>(itemEx.ItemId);
                UpdateSkillTree?.Invoke(skillTreeItem);
            }
        }

        /// <summary>
        /// Ordering matches SkillBookInventoryController.FilterOrder, except that the type flags
        /// come from filterList and the pinned book is equipSkillBook instead of the character's
        /// book slot.
        /// </summary>
        public void FilterOrder(EnumArray<InventoryType, bool> filterList)
        {
            if (originalFilterInventory == null)
            {
                originalFilterInventory = new FilterInventory();
                originalFilterInventory.AddRange(filterInventory);
            }

            if (!originalFilterInventory.HasData())
            {
                return;
            }

            var list = new List<InventoryEx>();
            InventoryEx current = null;
            InventoryEx equip = null;

            foreach (var item in originalFilterInventory)
            {
                if (item == null || item.Item == null || !filterList.ContainsKey(item.Item.Type) || !filterList[item.Item.Type])
                    continue;
                // The equipped book is pinned first; if several entries match, the last one wins.
                if (equipSkillBook != null && item.ItemId == equipSkillBook.ItemId)
                {
                    equip = item;
                    continue;
                }
                if (item.ItemId == currentCharacter.CurrentNeiGong?.Id)
                {
                    current = item;
                    continue;
                }
                list.Add(item);
            }

            filterInventory.Clear();
            if (equip != null)
            {
                filterInventory.Add(equip, 1);
            }
            if (current != null)
            {
                filterInventory.Add(current, 1);
            }
            if (list.HasData())
            {
                filterInventory.AddRange(list);
            }

            // Row 0 is kept as a null placeholder, then padding fills whole rows and pages.
            filterInventory.Insert(0, null);
            filterInventory.SupplementNull(OnePageCount(), OneLineCount());
            UpdateView?.Invoke(filterInventory.Count);
        }

        protected override int MatchNewType(InventoryItem item)
        {
            if ((int)item.Type / 100 != (int)InventoryType.Book)
                return -1;
            return 0;
        }


        public override void UpdateCell(UIScrollCellBase cell, int index)
        {
            var itemEx = filterInventory[index];
            Sprite sprite = null;
            string name = string.Empty;
            bool isNew = false;
            // This view sends only five values, with no expert flag or color.
            bool isEquip = false;
            bool isCurrent = false;

            if (itemEx != null)
            {
                sprite = GetItemSprite(index);
                name = itemEx.Item.Name;
                isNew = itemEx.IsNew;
                var character = currentCharacter as Character ?? Game.PlayData.Player;

                isEquip = character.Equip[EquipType.Book]?.ItemId == itemEx.ItemId;
                isCurrent = character.CurrentNeiGongID == itemEx.ItemId;
            }
            else if (index == 0)
            {
                sprite = Game.Resource.Load<Sprite>("UI/Sprite/SkillTree/Img_UnEquipBook.png");
                name = Game.Data.Get<StringTableItem>("UISkillRemovebook")?.StringValue;
            }
            // The cell receives five values in this order.
            object[] args = new object[] { sprite, name, isNew, isEquip, isCurrent };
            cell.SetCellView(args);
        }

        public override void DoOrder()
        {
            // Without a character the player is used, so GetEquipBook and the neigong check always
            // have one.
            currentCharacter = currentCharacter ?? Game.PlayData.Player;
            // Must run before the loop so equipSkillBook is current when it is excluded below.
            GetEquipBook();
            var list = new List<InventoryEx>();
            InventoryEx current = null;
            foreach (var item in filterInventory)
            {
                // The scan stops at the first null slot.
                if (item == null) break;
                // The equipped book is skipped here and re-added from equipSkillBook with count 1.
                if (equipSkillBook == null || item.ItemId != equipSkillBook.ItemId)
                {
                    if (currentCharacter.CurrentNeiGong != null && item.ItemId == currentCharacter.CurrentNeiGong.Id)
                    {
                        current = item;
                    }
                    else
                    {
                        list.Add(item);
                    }
                }
            }
            filterInventory.Clear();
            if (equipSkillBook != null)
            {
                filterInventory.Add(equipSkillBook, 1);
            }
            if (current != null)
            {
                filterInventory.Add(current, 1);
            }
            if (list.Count > 0)
            {
                foreach (var item in list)
                {
                    // Unpinned books keep their stack counts.
                    filterInventory.Add(item, item.Count);
                }
            }
            // Row 0 is the null placeholder that ClickCell treats as the unequip row.
            filterInventory.Insert(0, null);
            filterInventory.SupplementNull(OnePageCount(), OneLineCount());
            UpdateView?.Invoke(filterInventory.Count);
        }

        private void GetEquipBook()
        {
            var character = currentCharacter as Character;
            // With no current skill tree, equipSkillBook keeps whatever value it had before.
            if (character.SkillTree.CurrentSkillTreeId.IsNullOrEmpty())
            {
                return;
            }
            equipSkillBook = character.Equip[EquipType.Book];
            if (equipSkillBook == null)
            {
                return;
            }
            // The equipped book is added to Model with count 1 each time this runs with a book
            // equipped.
            Model.Add(equipSkillBook, 1);
        }
    }
}
