/*
 * Timed restock actions registered with the game clock under a token name. ReplenishAction tops a
 * character's item stock up toward the count in its CharacterPropertyItem, and
 * ReplenishMoneyAction does the same for money. NormalBufferAction counts down a food buff hour by
 * hour. Each run counts the whole intervals elapsed since the stored time and adds that much,
 * capped at the target. If the target is still not reached, it registers a fresh instance that
 * carries the advanced timestamp forward.
 */
using Artemis.Attributes;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Utility;
using System;
using System.Linq;
using System.ComponentModel;
using static UnityEngine.Mathf;

namespace Fenratro.Flow
{
    /// <summary>
    /// NPC註冊補貨
    /// </summary>

    [Description("程式用/NPC註冊補貨")]
    public class ReplenishAction : GameAction
    {
        public string characterID;
        public string itemExId;
        public string tokenName;
        public (int days, int hours) replenushTime;
        public string lastReplenishTime;

        public ReplenishAction()
        {

        }

        /// <summary>
        /// Registering inside the constructor means that creating an instance schedules it; the
        /// parameterless constructor does not register.
        /// </summary>
        public ReplenishAction(string id, string itemExId, string tokenName, (int days, int hours) replenushTime, string lastReplenishTime)
        {
            this.characterID = id;
            this.itemExId = itemExId;
            this.replenushTime = replenushTime;
            this.lastReplenishTime = lastReplenishTime;
            this.tokenName = tokenName;
            Game.Time.Register(tokenName, this, replenushTime.days, replenushTime.hours);
        }

        public override bool GetValue()
        {
            if (characterID.IsNullOrEmpty()) return false;
            if (itemExId.IsNullOrEmpty()) return false;

            CharacterPropertyItem characterPropertyItem = Game.Data.Get<CharacterPropertyItem>(characterID);
            if (characterPropertyItem == null)
                return false;

            if (!characterPropertyItem.Inventory.ContainsKey(itemExId))
                return false;

            int itemSetValue = characterPropertyItem.Inventory[itemExId];
            Character character = Game.Character[characterID];

            var itemInventory = character.Inventory.FindAll(i => i != null && i.ItemId == itemExId);
            var itemCount = character.Inventory?.CheckCount(itemInventory) ?? 0;

            if (itemCount >= itemSetValue)
                return false;

            if (!DateTime.TryParse(lastReplenishTime, out DateTime lastReplenishDateTime))
                return false;

            var timeSpan = Game.Time.CurrentTime - lastReplenishDateTime;
            // Elapsed hours use only the Days and Hours parts of the span, so minutes and seconds
            // are dropped.
            int timeWithHour = timeSpan.Hours + timeSpan.Days *24;
            int waitTimeWithHour = replenushTime.hours + replenushTime.days * 24;
            int supply = 0;
            // Adds one unit per whole interval, and the interval must total at least one hour for
            // the loop to end. Example: an interval of 24 hours and 53 hours elapsed give supply
            // 2, leave 5 hours, and move the stored time 48 hours on.
            while (timeWithHour >= waitTimeWithHour)
            {
                supply++;
                timeWithHour -= waitTimeWithHour;
                lastReplenishDateTime = lastReplenishDateTime.AddHours(waitTimeWithHour);
            }
            // Caps the supply at the target: with a target of 5 and 3 in stock, a supply of 4 is
            // cut to 2.
            supply = (itemCount + supply > itemSetValue) ? itemSetValue - itemCount : supply;
            // Adds to the existing stack entry when there is one, otherwise to a new InventoryEx
            // for the item.
            character.Inventory.Add(itemInventory.Count>0? itemInventory.First(): new InventoryEx() { ItemId = itemExId }, supply);
            Logger.Log($"{characterID}補給了{supply}個{itemExId}");

            itemInventory = character.Inventory.FindAll(i => i != null && i.ItemId == itemExId);
            itemCount = character.Inventory?.CheckCount(itemInventory) ?? 0;
            // Stock is recounted after adding. If it is still below target, the new action's
            // constructor registers it, and the advanced timestamp lets leftover hours count
            // toward the next unit.
            if (itemCount < itemSetValue)
            {
                int totalWaitTimeWithHour = waitTimeWithHour - timeWithHour;
                ReplenishAction newRegistration = new ReplenishAction(characterID, itemExId, tokenName, replenushTime, lastReplenishDateTime.ToString("yyyy/MM/dd HH:mm:ss"));
                Logger.Log($"{characterID}再次註冊了補貨{itemExId}！{replenushTime.days}天{replenushTime.hours}小時之後補給({Game.Time.CurrentTime.AddHours(totalWaitTimeWithHour)})");
            }

            return base.GetValue();
        }
    }

    /// <summary>
    /// NPC註冊補錢
    /// </summary>

    [Description("程式用/NPC註冊補錢")]
    public class ReplenishMoneyAction : GameAction
    {
        public string characterID;
        public string tokenName;
        public (int days, int hours) replenushTime;
        public string lastReplenishTime;

        public override bool GetValue()
        {
            if (characterID.IsNullOrEmpty()) return false;

            CharacterPropertyItem characterPropertyItem = Game.Data.Get<CharacterPropertyItem>(characterID);
            if (characterPropertyItem == null)
                return false;

            if (!characterPropertyItem.Property.ContainsKey(CharacterProperty.Money))
                return false;

            int itemSetValue = characterPropertyItem.Property[CharacterProperty.Money];
            Character character = Game.Character[characterID];

            int itemCount = character.Data[CharacterProperty.Money].Value;

            if (itemCount >= itemSetValue)
                return false;

            // Each interval gives a quarter of the target, rounded: a target of 100 gives 25. With
            // 40 held and three intervals passed, 75 exceeds the room left, so 60 is added.
            int supply = RoundToInt(itemSetValue * 0.25f);
            // DateTime.Parse throws on a malformed stored time.
            DateTime lastReplenishDateTime = DateTime.Parse(lastReplenishTime);
            var timeSpan = Game.Time.CurrentTime - lastReplenishDateTime;
            int timeWithHour = timeSpan.Hours + timeSpan.Days * 24;
            int waitTimeWithHour = replenushTime.hours + replenushTime.days * 24;

            int times = 0;
            while (timeWithHour >= waitTimeWithHour)
            {
                times += supply;
                timeWithHour -= waitTimeWithHour;
                lastReplenishDateTime = lastReplenishDateTime.AddHours(waitTimeWithHour);
            }
            times = (itemCount + times > itemSetValue) ? itemSetValue - itemCount : times;
            character.Data[CharacterProperty.Money].Base += times;
            Logger.Log($"{characterID}補給了{times}文錢");

            itemCount = character.Data[CharacterProperty.Money].Value;
            if (itemCount < itemSetValue)
            {
                // Registers only the remaining wait: a 48-hour interval with 10 hours left over
                // gives 38 hours, that is 1 day and 14 hours.
                int totalWaitTimeWithHour = waitTimeWithHour - timeWithHour;
                int days = totalWaitTimeWithHour / 24;
                int hours = totalWaitTimeWithHour % 24;
                ReplenishMoneyAction newRegistration = new ReplenishMoneyAction() { characterID = characterID, tokenName = tokenName, replenushTime = replenushTime, lastReplenishTime = lastReplenishDateTime.ToString("yyyy/MM/dd HH:mm:ss") };
                Game.Time.Register(tokenName, newRegistration, days, hours);
                Logger.Log($"{characterID}再次註冊了補錢！{days}天{hours}小時之後補給({Game.Time.CurrentTime.AddHours(totalWaitTimeWithHour)})");
            }

            return base.GetValue();

        }
    }


    [Description("程式用/NormalBufferAction")]
    public class NormalBufferAction : GameAction
    {
        public string characterID;
        public string itemId;

        public NormalBufferAction()
        {
        }

        /// <summary>
        /// Schedules this instance one hour ahead under the key characterID_itemId.
        /// </summary>
        public NormalBufferAction(Character character, NormalBufferItem item)
        {
            characterID = character.Id;
            itemId = item.Id;
            Game.Time.Register($"{characterID}_{itemId}", this, 0, 1);
        }

        public override bool GetValue()
        {
            if (characterID.IsNullOrEmpty()) return false;

            GameData gameData = Game.PlayData;
            if (!Game.Character.ContainsKey(characterID))
                return false;

            Data.Character character = Game.Character[characterID];
            if (character == null)
                return false;

            NormalBufferItem normalBufferItem = Game.Data.Get<NormalBufferItem>(itemId);
            if (normalBufferItem == null)
                return false;

            if (!gameData.NormalBuffers.ContainsKey(characterID))
                return false;
            (string, int,bool) currentGameData = gameData.NormalBuffers[characterID];
            var timeOption=currentGameData.Item2 - 1;
            Logger.Log($"{character.SurName+character.Name}{normalBufferItem.Name} 食物效果觸發 剩下{timeOption}時");
            // Example: 3 remaining becomes 2, the effect fires if TriggerTime is 1, and a new
            // instance is scheduled for the next hour. 1 becomes 0 and scheduling stops; anything
            // lower is written back as 0.
            if (timeOption > 0)
            {
                if(normalBufferItem.TriggerTime == 1)
                    normalBufferItem.OnEvent(character, null, currentGameData.Item3);
                new NormalBufferAction(character, normalBufferItem);
            }
            else
                timeOption = 0;

            gameData.NormalBuffers[characterID] = (currentGameData.Item1, timeOption,currentGameData.Item3);

            return base.GetValue();
        }
    }
}
