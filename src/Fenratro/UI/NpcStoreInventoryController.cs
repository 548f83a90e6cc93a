/*
 * Shows an NPC's stock during a trade and keeps track of the NPC's money. The constructor reads
 * the NPC and its CharacterData from the entity. Filter hides items the NPC's favorite levels rule
 * out, and ClickCell removes single items or opens an overlay for stacks. Transaction takes money
 * from the NPC, tells the other side, and starts a money restock timer if none is pending.
 * UpdateMoney writes Money back to the character data.
 */
using System.Collections.Generic;
using Fenratro.Data;
using Fenratro.Flow;
using Fenratro.Utility;
using static Fenratro.Utility.Extensions;
using UnityEngine;
using System;

namespace Fenratro.UI
{
    public class NpcStoreInventoryController : CharacterStoreInventoryContorller
    {
        #region Fields

        private List<Area> area;
        private NpcItem npcItem;
        private CharacterData charData;
        public Action ShowNpcWarning;
        #endregion

        #region Constructors

        public NpcStoreInventoryController(Artemis.Entity e, Inventory model, params IView<Inventory>[] view)
            : base(model, view)
        {
            npcItem = e.GetComponent<Features.NpcObjectComponent>().Npc;
            charData = e.GetComponent<CharacterData>();
            favorites = npcItem.FavoriteLevel;
            // NPCs without favorite levels get an empty array, so Filter lets through everything
            // the base filter accepts.
            if (favorites == null)
            {
                favorites = new Utility.EnumArray<InventoryType, int>();
            }
            area = npcItem.Area;
            // Money starts from the current Value of the Money property, while UpdateMoney writes
            // to Base.
            Money = charData.Data[CharacterProperty.Money].Value;
        }

        #endregion


        #region Methods

        /// <summary>
        /// 箱庫過濾
        /// </summary>
        /// <param name="itemEx"></param>
        /// <returns></returns>
        protected override bool Filter(InventoryEx itemEx)
        {
            if (!base.Filter(itemEx))
                return false;

            if (favorites.Count == 0) return true;

            // An item is hidden once the favorite level of its exact type or of its hundreds group
            // reaches 3. For example, a type value of 205 is also checked under the group value 2.
            if (favorites[itemEx.Item.Type] >= 3) return false;
            if (favorites[(InventoryType)((int)itemEx.Item.Type / 100)] >= 3)
                return false;

            return true;
        }

        public override int Price(InventoryEx itemEx)
        {
            // Unlike the selection lists, this price is returned without a sign flip.
            return ComputePrice(itemEx, itemEx.Item.BuyPrice);
        }

        /// <summary>
        /// 交易完成處理
        /// </summary>
        /// <param name="value"></param>
        public override void Transaction(int value)
        {
            // The value is taken from this side's Money, and the same positive value goes to
            // ChangeOtherSideMoney.
            Money -= value;
            ChangeOtherSideMoney?.Invoke(value);
            OnMoneyChanged();
        }

        public void UpdateMoney()
        {
            charData.Data[CharacterProperty.Money].Base = Money;
        }

        /// <summary>
        /// 點擊物品欄時
        /// </summary>
        /// <param name="index"></param>
        public override void ClickCell(int index)
        {
            var it = filterInventory[index];
            if (it == null) return;
            // Clicks are ignored when IsFavoriteItem rejects the index.
            if (!IsFavoriteItem(index)) return;
            // Stacks of more than one go to OpenOverlay instead of being removed here.
            if (it.Count > 1)
            {
                OpenOverlay?.Invoke(it);
                return;
            }
            RemoveCell(it, 1);
            // The warning fires after the removal whenever the Money favorite level is above zero.
            if(favorites[InventoryType.Money] > 0)
            {
                ShowNpcWarning?.Invoke();
            }
        }

        #endregion

        #region Properties
        public Sprite HeadImage
        {
            get
            {
                return npcItem.HeadImage;
            }
        }
        #endregion

        /// <summary>
        /// 取的打折後的價錢
        /// </summary>
        /// <param name="value">原價</param>
        /// <returns></returns>
        protected override float PriceOff(float value)
        {
            var orginPrice = value;
            if (!area.HasData())
            {
                return value;
            }
            // Same stacking rule as the NPC selection list: for each area the 80 flag is checked
            // first, and the 90 flag only when the 80 flag is not set.
            foreach (Area item in area)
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
            if (value != orginPrice)
                Logger.Log("有打折喔：原價" + orginPrice + "  特價：" + value);
            return value;
        }

        private void OnMoneyChanged()
        {
            var tokenName = npcItem.Id + "_Money";
            // Only one money restock may be pending per NPC; an existing token with a Name ends
            // the call.
            if(Game.Time.GetTimeToken(tokenName).Name != null)
            {
                return;
            }
            var replenishInterval = charData?.ReplenushInterval ?? 0;
            if (replenishInterval <= 0) return;
            // Interval hours are split into whole days and leftover hours, so 30 gives 1 day and 6
            // hours, and both are passed to Register.
            var replenishTime = replenishInterval / 24;
            var hours = replenishInterval % 24;
            var replenishMoney = new ReplenishMoneyAction
            {
                characterID = charData?.Character?.Id,
                tokenName = tokenName,
                replenushTime = (replenishTime, hours),
                lastReplenishTime = Game.Time.CurrentTime.ToString("yyyy/MM/dd HH:mm:ss")
            };

            Game.Time.Register(tokenName, replenishMoney, replenishTime, hours);
            Logger.Log( npcItem.Id + "註冊了補錢！" 
                + replenishTime + "天" 
                + hours + "小時之後補給(" 
                + Game.Time.CurrentTime.AddHours(replenishInterval) + ")");
        }
    }
}
