/*
 * Applies an inventory item as a battle action by unit. The process gates on the event type, the
 * item and the unit's AP. It then waits out the use-item animation, adds the item's stat bonuses
 * and runs its scripted action. Finally it removes the item from the right inventory and charges
 * the AP cost.
 */
using System.Collections.Generic;

using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Utility;

using UnityEngine;
using System.Threading.Tasks;

namespace Fenratro.Battle
{
    /// <summary>
    /// 道具類型攻擊
    /// </summary>
    public class InvnetoryProcessStrategy : BattleProcessStrategy
    {
        public InvnetoryProcessStrategy(BattleController controller, Data.IDataProvider data, Resource.IResourceProvider resource) : base(controller, data, resource)
        {
        }

        public override async Task Process(AttackEventArgs e)
        {
            // Any other attack event, a missing item or too little AP ends the turn step with no
            // effect.
            if (!(e is InventoryEventArgs inventoryEvent)) { return; }
            if (inventoryEvent.ItemEx == null) { return; }
            if (inventoryEvent.Attacker.AP < inventoryEvent.Attacker.UseItemAP) { return; }
            var item = inventoryEvent.ItemEx.Item as NormalInventoryItem;
            var mode = e.Attacker.Character.TakeWeaponMode;
            e.Attacker.Character.TakeWeaponMode = TakeWeaponMode.None;
            // Waits on the use-item clip length, floored at zero.
            await Mathf.Max(0, e.Attacker.Owner.GetComponent<BattleAnimationComponent>()[BattleAnimationComponent.State.UseItem].length);
            if (item.Property != null && item.Property.Count > 0)
            {
                foreach (var pair in item.Property)
                {
                    // Zero entries are skipped. A value of 5 is printed and then added, so that
                    // stat rises by 5.
                    if (pair.Value != 0)
                    {
                        controller.PrintProp(inventoryEvent.Attacker, item.Name, pair.Key.ToBattleProperty(), pair.Value);
                        inventoryEvent.Attacker[pair.Key.ToBattleProperty()] += pair.Value;
                    }
                }
            }
            if (item.Action != null)
            {
                // Binds the unit, controller and item as variables before evaluation. They are
                // cleared afterwards so the next use starts with no leftover bindings.
                item.Action.AddVariableIfNotFound<BattleUnit>().SetValue(e.Attacker);
                item.Action.AddVariableIfNotFound<BattleController>().SetValue(controller);
                item.Action.AddVariableIfNotFound<NormalInventoryItem>().SetValue(item);
                item.Action?.GetValue();
                item.Action.Variables.Clear();
            }
            // Non-player units draw from their character's own inventory, and player units draw
            // from the shared play-data inventory.
            Inventory inventory = (inventoryEvent.Attacker.UnitParty != Party.Player) ? inventoryEvent.Attacker.Character.Inventory : Game.PlayData.PlayerInventory;
            if (item.IsRemove)
            {
                // Only one unit of the stack is removed per use.
                inventory.Remove(inventoryEvent.ItemEx, 1);
            }
            inventoryEvent.Attacker.AP -= inventoryEvent.ApCost;
            e.Attacker.Character.TakeWeaponMode = mode;
            e.Attacker.IsUsingItem = true;
        }
    }
}
