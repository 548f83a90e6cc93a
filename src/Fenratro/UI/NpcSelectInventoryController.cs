/*
 * Holds the items a player has picked from an NPC's stock in a trade. Transaction passes each
 * picked stack to AddToOtherSide and then clears the list. For each sold item it checks whether a
 * restock entry keyed by NPC and item already exists before building one. Prices come from the
 * item's BuyPrice through ComputePrice with the sign flipped, and discounts depend on achievement
 * flags for the NPC's areas.
 */
using System.Linq;
using Artemis;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.Utility;
using UnityEngine;
using static Fenratro.Utility.Extensions;

namespace Fenratro.UI
{
    public class NpcSelectInventoryController : CharacterSelectInvnetoryController
    {
        private CharacterData characterData;

        /// <summary>
        /// Looked up again on every access, so it is null whenever the NPC entity has no
        /// NpcObjectComponent.
        /// </summary>
        public NpcItem NpcItem
        {
            get => Game.EntityManager.GetComponent<NpcObjectComponent>(npcId)?.Npc;
        }
        string npcId = string.Empty;

        public NpcSelectInventoryController(string npcId, Inventory model, params IView<Inventory>[] view) : base(model, view)
        {
            this.npcId = npcId;
            characterData = Game.EntityManager.GetComponent<CharacterData>(npcId);
        }

        /// <summary>
        /// 計算物品價格
        /// </summary>
        /// <param name="itemEx"></param>
        /// <returns></returns>
        public override int Price(InventoryEx itemEx)
        {
            // The computed price comes back with its sign flipped, so a price of 50 is returned as
            // -50.
            return -ComputePrice(itemEx, itemEx.Item.BuyPrice);
        }

        public override void Transaction()
        {
            for (int i = 0; i < Model.Count; i++)
            {
                Model[i].IsNew = false;
                AddToOtherSide?.Invoke(Model[i], Model[i].Count);
                // OnItemSold runs before Model.Clear, while Model[i] is still valid.
                OnItemSold(Model[i]);
            }
            Model.Clear();
            Money = 0;
            UpdateInventoryView(string.Empty, 0, 0);
        }

        /// <summary>
        /// 取的打折後的價錢
        /// </summary>
        /// <param name="value">原價</param>
        /// <returns></returns>
        protected override float PriceOff(float value)
        {
            var originPrice = value;
            if (NpcItem != null && NpcItem.Area.HasData())
            {
                // Discounts stack across areas. Within each area the 80 flag is checked before the
                // 90 flag, so with one area at 80 and another at 90 a price of 100 becomes 100 ×
                // 0.8 × 0.9 = 72.
                foreach (Area item in NpcItem?.Area)
                {
                    string achievementName = GameConfig.AchievementTitle + "Area" + (int)item + "_80";
                    if (Game.Blackboard.GetEntry<int>(achievementName) == 1)
                    {
                        value *= 0.8f;
                        continue;
                    }

                    achievementName = GameConfig.AchievementTitle + "Area" + (int)item + "_90";
                    if (Game.Blackboard.GetEntry<int>(achievementName) == 1)
                    {
                        value *= 0.9f;
                        continue;
                    }
                }
            }
            if (value != originPrice)
                Logger.Log("有打折喔：原價" + originPrice + "  特價：" + value);
            return value;
        }

        private void OnItemSold(InventoryEx itemEx)
        {
            var tokenName = npcId + "_" + itemEx.ItemId;
            // A token with a non-null Name means a restock for this NPC and item is already
            // pending, so nothing more is set up.
            if(Game.Time.GetTimeToken(tokenName).Name != null)
            {
                return;
            }
            var replenishInterval = characterData?.ReplenushInterval ?? 0;
            // The item's GetReplenish receives the character's interval (0 without character
            // data), and its result decides; zero or less ends the call.
            replenishInterval = itemEx.GetReplenish(replenishInterval);
            if (replenishInterval <= 0) return;
            // The interval is in hours and is split into whole days and leftover hours, so 50
            // becomes 2 days and 2 hours.
            var replenishTime = replenishInterval / 24;
            var hours = replenishInterval % 24;
            var replenishAction = new ReplenishAction(characterData.Id,
                                                      itemEx.ItemId,
                                                      tokenName,
                                                      (replenishTime,hours),
                                                      Game.Time.CurrentTime.ToString("yyyy/MM/dd HH:mm:ss"));
            Logger.Log(npcId + "註冊了補貨" + itemEx.ItemId + "！"
                + replenishTime + "天"
                + hours + "小時之後補給(" 
                + Game.Time.CurrentTime.AddHours(replenishInterval) + ")");
        }
    }
}
