/*
 * Applies item-add and item-remove events to the event's character inventory. While the game is in
 * the in-game state, newly added herbs or forge stones that are not stolen are first reported to
 * play data as a battle event. Every path through OnEvent reaches InventoryEvent exactly once.
 */
using System;
using System.Collections.Generic;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Flow;

namespace Fenratro.Events
{
    public class InventoryItemEventHandler : GlobalEventHandler<InventoryItemEventArgs>
    {
        public InventoryItemEventHandler(EventRouter router) : base(router)
        {
        }

        public override void OnEvent(InventoryItemEventArgs e)
        {
            if (Game.FSM.enabledState is FSM.Main.InGame && !e.ItemEx.Stolen && e.State == SetFlagAction.Method.Add)
            {
                switch (e.ItemEx.Item.Type)
                {
                    case InventoryType.Herbs_Medicine:
                        Game.PlayData.OnEvent(BattleEventType.HerbsGet, e);
                        break;
                    case InventoryType.Stone_Forge:
                        Game.PlayData.OnEvent(BattleEventType.StoneGet, e);
                        break;
                    // Other item types update the inventory and then return, so the call after the
                    // switch does not run a second time. The herb and stone cases break and reach
                    // that call instead.
                    default:
                        InventoryEvent(e);
                        return;
                }
            }
            InventoryEvent(e);
        }

        private void InventoryEvent(InventoryItemEventArgs e)
        {
            // States other than Add and Sub leave the inventory unchanged.
            switch (e.State)
            {
                case SetFlagAction.Method.Add:
                    e.Character.Inventory.Add(e.ItemEx, e.Count);
                    break;
                case SetFlagAction.Method.Sub:
                    e.Character.Inventory.Remove(e.ItemEx, e.Count);
                    break;
            }
        }
    }
}
