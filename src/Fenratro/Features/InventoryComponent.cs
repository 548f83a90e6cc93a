/*
 * Builds an Inventory from a dictionary of item id to count: each pair becomes an InventoryEx with
 * its ItemId and is added with its count. A null dictionary leaves the inventory empty. The enable
 * and disable hooks do nothing.
 */
using System.Collections.Generic;
using Artemis;
using Artemis.Interface;
using Fenratro.Data;

namespace Fenratro.Features
{
    public class InventoryComponent : IGameComponent
    {
        //item_id 數量
        public Inventory Inventory { get; set; } = new Inventory();

        public InventoryComponent(Dictionary<string, int> inventory)
        {
            if (inventory == null)
            {
                return;
            }
            foreach (var pair in inventory)
            {
                InventoryEx item = new InventoryEx();
                item.ItemId = pair.Key;
                int count = 0;
                try
                {
                    count = pair.Value;
                }
                catch (System.Exception)
                {
                    Logger.Log($"{pair.Value}不是數字!!!!!!!!");
                }
                Inventory.Add(item, count);
            }
        }

        public void OnDisabled(Entity e)
        {
        }

        public void OnEnabled(Entity e)
        {
        }
    }
}
