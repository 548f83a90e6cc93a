/*
 * Handles equip and item-use events for a character and the player inventory.
 * `InventoryEvrntHandler<T>` supplies two shared steps. `UseEquip` swaps the item in an equipment
 * slot and moves its property bonuses with it. The base `OnEvent` drops consumed items from the
 * inventory and then runs the caller's callback. `EquipEvrntHandler` swaps equipment, plays slot
 * and NPC voice audio, and then runs the base step. `NormalEventHandler` applies a consumable's
 * NPC reaction, buffer, properties and action. It either runs the base step at once or defers it
 * to an `OpenUIRestAction` callback.
 */
using Fenratro.Audio;
using Fenratro.Data;
using Fenratro.Flow;
using Fenratro.Utility;
using System;
using System.Linq;

namespace Fenratro.Events
{
    /// <summary>
    /// `CallBack` is invoked last by the base `OnEvent`. Handlers that return early, or that defer
    /// the base step, also skip or delay the callback.
    /// </summary>
    public class InventoryEventArgs : EventArgs
    {
        public InventoryEx ItemEx { get; set; }

        public Action CallBack { get; set; }
    }

    public class NormalEventArgs : InventoryEventArgs
    {
        public ICharacter Character { get; set; }
    }

    public class EquipEventArgs : NormalEventArgs
    {
        public EquipType Type { get; set; }
    }

    /// <summary>
    /// Shared base for inventory handlers. Subclasses decide when to call the base `OnEvent`,
    /// because that call is what consumes the item and fires the callback.
    /// </summary>
    public class InventoryEvrntHandler<T> : GlobalEventHandler<T> where T : NormalEventArgs
    {
        public InventoryEvrntHandler(EventRouter router) : base(router)
        {
        }

        /// <summary>
        /// Swaps the item in one equipment slot. The outgoing item's non-zero properties are
        /// subtracted and it goes back to the player inventory. The incoming item, which may be
        /// null to unequip, is stored and its properties are added. Example: replacing an Attack +5
        /// item with an Attack +8 item calls `AddProperty(Attack, -5)` and then
        /// `AddProperty(Attack, 8)`, a net +3.
        /// </summary>
        protected void UseEquip(EquipType equipType, ICharacter character, InventoryEx itemEx)
        {
            InventoryEx equip = character.Equip[equipType];

            // An empty slot, or an entry with no item, skips both the bonus removal and the return
            // to the inventory.
            if (equip?.Item != null)
            {
                if (equip.Item is EquipInventoryItem eqItem)
                {
                    if (eqItem.Property != null)
                    {
                        foreach (var pro in eqItem.Property)
                        {
                            if (pro.Value != 0)
                            {
                                character.AddProperty(pro.Key, -pro.Value);
                            }
                        }
                    }
                }

                // The old item is re-added even if it carried no properties, so unequipping never
                // loses it.
                Game.PlayData.PlayerInventory.Add(equip);
            }

            // Assigning a null `itemEx` leaves the slot empty, and the add-bonus block below then
            // does nothing.
            character.Equip[equipType] = itemEx;

            if (itemEx?.Item != null)
            {
                if (itemEx.Item is EquipInventoryItem eqItem)
                {
                    if (eqItem.Property != null)
                    {
                        foreach (var pro in eqItem.Property)
                        {
                            if (pro.Value != 0)
                            {
                                character.AddProperty(pro.Key, pro.Value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after the handler-specific work. It assumes `ItemEx.Item` is set whenever `ItemEx`
        /// is.
        /// </summary>
        public override void OnEvent(T e)
        {
            if (e.ItemEx != null)
            {
                if (e.ItemEx.Item.IsRemove)
                {
                    Game.PlayData.PlayerInventory.Remove(e.ItemEx);
                }
            }
            e.CallBack?.Invoke();
        }
    }

    public class EquipEvrntHandler : InventoryEvrntHandler<EquipEventArgs>
    {
        public EquipEvrntHandler(EventRouter router) : base(router)
        {
        }

        /// <summary>
        /// Each handler instance creates its own sound effects once, at construction.
        /// </summary>
        SoundEffect EquipWeaponSound = new SoundEffect("EquipWeapon"); 
        SoundEffect EquipClothSound = new SoundEffect("EquipCloth");
        SoundEffect EquipJewelrySound = new SoundEffect("EquipJewelry");
        SoundEffect EquipFashionSound = new SoundEffect("EquipFashion");
        SoundEffect EquipBookSound = new SoundEffect("EquipBook");

        public override void OnEvent(EquipEventArgs e)
        {
            // The swap runs for an unequip (null `ItemEx`) or for any item that is not a
            // consumable `NormalInventoryItem`.
            if (e.ItemEx == null || !(e.ItemEx.Item is NormalInventoryItem))
            {
                UseEquip(e.Type, e.Character, e.ItemEx);
                //equip audio
                switch (e.Type)
                {
                    // Any equipment type without a case here plays no slot sound.
                    case EquipType.MajorWeapon:
                    case EquipType.MinorWeapon:
                        EquipWeaponSound.PlayOnce();
                        break;
                    case EquipType.Cloth:
                        EquipClothSound.PlayOnce();
                        break;
                    case EquipType.Jewelry:
                        EquipJewelrySound.PlayOnce();
                        break;
                    case EquipType.Fashion:
                        EquipFashionSound.PlayOnce();
                        break;
                }

                if (e.ItemEx != null)
                {
                    // Collects the "like" reactions recorded for this character; the id is
                    // compared case-insensitively.
                    var responses = Game.Data.Get<NpcInventoryItem>().Where(f => f.Value.CharacterID.Equals(e.Character.Id, StringComparison.InvariantCultureIgnoreCase) && f.Value.IsLike).Select(f => f.Value).ToList();
                    if (responses.HasData())
                    {
                        // Picks between a reaction tied to this exact item id and the generic "eq"
                        // entry by descending string order. For example, an id of "sword01" sorts
                        // above "eq" and is chosen.
                        var response = responses.FindAll(i => i.ItemID == e.ItemEx.ItemId || i.ItemID == "eq").OrderByDescending(i=>i.ItemID).FirstOrDefault();
                        if(response != null)
                        {
                            var voice = response.GetVoice();
                            if(voice != null)
                            {
                                Game.Audio.Play(GameAudioType.Voice, voice);
                            }
                        }
                    }
                }
            }

            // The book sound is checked separately, so it plays whether or not the swap branch
            // ran.
            if(e.ItemEx != null && e.ItemEx.Item is SkillTreeItem)
            {
                EquipBookSound.PlayOnce();
            }

            base.OnEvent(e);
        }
    }

    public class NormalEventHandler : InventoryEvrntHandler<NormalEventArgs>
    {
        public NormalEventHandler(EventRouter router) : base(router)
        {
        }

        SoundEffect UseFoodSound =new SoundEffect("UseFood");
        SoundEffect UseMedicineSound=new SoundEffect("UseMedicine");
        
        /// <summary>
        /// Applies a consumable to an optional character. Which steps run depends on the item's use
        /// time and the NPC reaction records.
        /// </summary>
        public override void OnEvent(NormalEventArgs e)
        {
            var item = e.ItemEx.Item as NormalInventoryItem;
            // Items usable only from the world map return here without running the base step, so
            // nothing is removed and the callback is not invoked.
            if (item.UseTIme == InventoryUseTime.FromWorldmap)
            {
                return;
            }
            if (e.Character != null)
            {
                bool counterActive = false;
                bool hasCounter = false;

                // Only the first reaction record matching both this character and this item id is
                // used.
                var responses = Game.Data.Get<NpcInventoryItem>().Where(f => f.Value.CharacterID.Equals(e.Character.Id, StringComparison.InvariantCultureIgnoreCase) && f.Value.ItemID == item.Id).Select(f => f.Value).ToList();
                if (responses.Count > 0)
                {
                    var response = responses[0];
                    counterActive = response.IsLike;
                    hasCounter = true;
                    var talkId = response.TalkID;
                    // A non-empty `TalkID` is applied right away through `SetTalkIdAction`, before
                    // any buffer check.
                    if (!talkId.IsNullOrEmpty())
                    {
                        new SetTalkIdAction() { talkId = talkId }.GetValue();
                    }
                }

                if (item.normalBuffer != null)
                {
                    if (hasCounter)
                    {
                        if (counterActive)
                        {
                            Game.PlayData.AddNormalBuffer(e.Character as Character, item.normalBuffer, counterActive);
                            item.normalBuffer.OnEvent(e.Character, null, counterActive);
                        }
                        else
                        {
                            // A recorded reaction that is not a "like" refuses the item.
                            // Properties, sounds, actions and the base step are all skipped, so
                            // the item stays in the inventory.
                            return;
                        }
                    }
                    else
                    {
                        // With no reaction record, the buffer is applied with the flag false. A
                        // liked item passes true above.
                        Game.PlayData.AddNormalBuffer(e.Character as Character, item.normalBuffer, hasCounter);
                        item.normalBuffer.OnEvent(e.Character, null, hasCounter);
                    }
                }

                // Property values are added without a zero check. The character branch is skipped
                // when `Character` is null, but sounds and actions below still run.
                if (item.Property != null)
                {
                    foreach (var pro in item.Property)
                    {
                        e.Character.AddProperty(pro.Key, pro.Value);
                    }
                }
                if (item.Action != null)
                {
                    item.Action.SetVariable("ICharacter", e.Character);
                }
            }

            // The item type's hundreds digit picks the sound. For example, a type value of 412
            // gives group 4, the medicine sound; 650 gives group 6, the food sound. Any other
            // group is silent.
            var group = (int)item.Type / 100;
            if (group == 4)//Medicine
            {
                UseMedicineSound.PlayOnce();
            }
            else if (group == 6)//Berverage(?)
            {
                UseFoodSound.PlayOnce();
            }

            bool has = false;
            if (item.Action != null)
            {
                if(item.Action != null)
                {
                    foreach(var node in item.Action)
                    {
                        if(node is OpenUIRestAction openUIRestAction)
                        {
                            // The callback defers consumption until the rest UI confirms. It
                            // returns false when the player no longer holds this item id;
                            // otherwise it runs the base step and returns true.
                            openUIRestAction.Callback = () => {

                                var actions = Game.PlayData.PlayerInventory.FindAll(i => i.ItemId == e.ItemEx.ItemId);
                                if(Game.PlayData.PlayerInventory.CheckCount(actions) <= 0)
                                {
                                    return false;
                                }
                                base.OnEvent(e);
                                return true;
                            };
                            // Marks that consumption is owned by the callback, so the immediate
                            // base call below is skipped.
                            has = true;
                        }
                    }
                }

                item.Action.GetValue();
                // The variables are cleared after running, so the character set above does not
                // carry over into the next use of the same item.
                item.Action.Variables.Clear();
            }
            if(!has)
            {
                base.OnEvent(e);
            }
        }
    }
}
