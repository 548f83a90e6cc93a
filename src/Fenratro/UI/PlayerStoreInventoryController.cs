/*
 * Player side of a store: its Money is seeded from the player's money property and only written
 * back through UpdateMoney. Items are priced from their sell price through the store's favorite
 * multipliers.
 */
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Utility;
using System;
using UnityEngine;

using static Fenratro.Utility.Extensions;

namespace Fenratro.UI
{
    public class PlayerStoreInventoryController : CharacterStoreInventoryContorller
    {
        private Sprite headimage;
        public Sprite HeadImage => headimage;

        public PlayerStoreInventoryController(Inventory model, params IView<Inventory>[] view) : base(model, view)
        {
            // Money is read from the property's Value here, while UpdateMoney writes the Base.
            Money = Game.PlayData.Player.Data[CharacterProperty.Money].Value;
            var path = string.Format(GameConfig.HeadImagePath, GameConfig.PlayerTag);
            var sprite = Game.Resource.Load<Sprite>(path);
            if (sprite != null) headimage = sprite; 
            else headimage = null;
        }

        protected override bool Filter(InventoryEx itemEx)
        {
            var flagBase = base.Filter(itemEx);
            if (!flagBase)
            {
                return flagBase;
            }

            // With no favorites, nothing is shown; otherwise every item that passes the base
            // filter is kept.
            if (favorites.Count == 0)
            {
                return false;
            }

            if (favorites[itemEx.Item.Type] > 0)
            {
                return true;
            }
            return true;
        }

        public override int Price(InventoryEx itemEx)
        {
            // Sell price goes through ComputePrice, so the store's favorite multipliers and the
            // fm_store formula apply.
            return ComputePrice(itemEx, itemEx.Item.SellPrice);
        }

        public override void Transaction(int value)
        {
            base.Transaction(value);
        }

        public void UpdateMoney()
        {
            // The player's stored money only changes when this is called, not on each Transaction.
            Game.PlayData.Player.Data[CharacterProperty.Money].Base = Money;
        }
    }
}
