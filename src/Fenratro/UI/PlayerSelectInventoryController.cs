/*
 * Holds the items a player has picked from their own inventory to sell. Each price is ComputePrice
 * of the item's SellPrice with the sign flipped, so 40 becomes -40.
 */
using Fenratro.Data;

namespace Fenratro.UI
{
    public class PlayerSelectInventoryController : CharacterSelectInvnetoryController
    {
        public PlayerSelectInventoryController(Inventory model, params IView<Inventory>[] view) : base(model, view)
        {
        }

        /// <summary>
        /// 計算物品售價
        /// </summary>
        /// <param name="itemEx"></param>
        /// <returns></returns>
        public override int Price(InventoryEx itemEx)
        {
            return -ComputePrice(itemEx, itemEx.Item.SellPrice);
        }
    }
}
