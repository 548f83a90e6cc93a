/*
 * Hearsay inquiry: during play, a speaker NPC or the player voices either a randomly drawn pending
 * hearsay or a default talk for when there is none. GetValue first creates the string table and
 * caches the data provider in fields, and every helper reads these, so the helpers may only run
 * after that point. For a hearsay it resolves the speaker and turns the first NPC, location and
 * inventory IDs into display text. It fills that text into a copy of the event's talk and sends a
 * talk event whose callback removes the entry from the pending list.
 */
using Artemis;
using Artemis.Attributes;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Utility;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

namespace Fenratro.Flow
{
    /// <summary>
    /// Abstract base that holds lists of NPCs, positions and inventory items; InquireHearsayAction
    /// below derives from GameAction directly, not from this class.
    /// </summary>
    public abstract class HearsayAction : GameAction
    {
        public System.Collections.Generic.List<NpcItem> npcs { get; set; }
        public System.Collections.Generic.List<Vector3> locations { get; set; }
        public System.Collections.Generic.List<InventoryItem> inventories { get; set; }
    }

    [Description("傳言/打聽傳言")]
    public class InquireHearsayAction : GameAction
    {
        /// <summary>
        /// Entity ID of the speaker; an empty value or the player tag makes the player speak.
        /// </summary>
        [InputField("NpcId")]
        public string entityId;

        StringTableController StringTable;
        IDataProvider dataProvider;

        public override bool GetValue()
        {
            if (!Application.isPlaying) return false;
            StringTable = new StringTableController();
            dataProvider = Game.Data;

            var itemIds = Game.PlayData.Hearsay.InquiryHearsay;
            if (itemIds.HasData())
            {
                //如果列表不為空 照理說隨機挑一個出來就好
                HearsayEventDetail itemDetails = itemIds.Random();
                HearsayEventItem eventItem = GetItem<HearsayEventItem>(itemDetails.EventId);
                // If the event ID has no item, no talk is sent, yet the method still falls through
                // to base.GetValue().
                if (eventItem != null)
                {
                    Artemis.Entity speakerEntity = null;
                    string speakerId = GetSpeakerId(ref speakerEntity);

                    string evnetNpcString = GetEventNpc(itemDetails.NpcId);
                    string eventLocationString = GetEventLocation(itemDetails.LocationId);
                    string inventoryItemString = GetEventInventory(itemDetails.inventoryId);

                    if(eventItem.TalkItem == null)
                    {
                        return false;
                    }
                    // Placeholders are filled in on the object returned by Copy(), not on
                    // eventItem.TalkItem itself.
                    NpcTalkItem talkItem = eventItem.TalkItem.Copy();
                    var allTalkItems = talkItem.GetAllTalkItem();
                    string spkeaerString = "Speaker";
                    string targetNpcString = "Target";
                    string locationString = "Location";
                    string inventoryString = "Inventory";
                    // A line's TalkID becomes the speaker ID when it is empty or equals Speaker in
                    // any letter case. In Message, every case-sensitive occurrence of Target,
                    // Location and Inventory is replaced by the resolved text wrapped in red
                    // colour tags.
                    foreach (var npcTalk in allTalkItems)
                    {
                        if (npcTalk.TalkID.IsNullOrEmpty())
                        {
                            npcTalk.TalkID = speakerId;
                        }
                        else
                        {
                            if (npcTalk.TalkID.Equals(spkeaerString, System.StringComparison.InvariantCultureIgnoreCase))
                            {
                                npcTalk.TalkID = speakerId;
                            }
                        }
                        npcTalk.Message = npcTalk.Message.Replace(targetNpcString, $"<color=#ff2222>{evnetNpcString}</color>");
                        npcTalk.Message = npcTalk.Message.Replace(locationString, $"<color=#ff2222>{eventLocationString}</color>");
                        npcTalk.Message = npcTalk.Message.Replace(inventoryString, $"<color=#ff2222>{inventoryItemString}</color>");
                       
                    }
                    Game.Event.Send(new TalkEventArgs() { TalkItem = talkItem, TargetEntity = speakerEntity, FaceTo = true,
                        CallBack = () => 
                        { 
                            // Consumes the hearsay only after the talk ends.
                            Game.PlayData.Hearsay.InquiryHearsay.Remove(itemDetails);
                        }}, true);
                }
            }
            else
            {
                //如果列表為空 則顯示一句經典否沒有情報的對話
                Artemis.Entity speakerEntity = null;
                string speakerId = GetSpeakerId(ref speakerEntity);
                // Fixed default talk used when no hearsay is pending; if it is missing, the error
                // is logged and the action fails.
                NpcTalkItem noneTalkItem = dataProvider.Get<NpcTalkItem>("n8999901020");
                if (noneTalkItem == null)
                {
                    Logger.LogError("找不到沒有傳言時的預設對話Item :  ID = n8999901020");
                    return false;
                }
                NpcTalkItem talkItem = noneTalkItem.Copy();
                var allTalkItems = talkItem.GetAllTalkItem();
                string spkeaerString = "Speaker";
                foreach (var npcTalk in allTalkItems)
                {
                    if (npcTalk.TalkID.IsNullOrEmpty())
                    {
                        npcTalk.TalkID = speakerId;
                    }
                    else
                    {
                        if (npcTalk.TalkID.Equals(spkeaerString, System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            npcTalk.TalkID = speakerId;
                        }
                    }
                }
                Game.Event.Send(new TalkEventArgs() { TalkItem = talkItem, TargetEntity = speakerEntity, FaceTo = true }, true);
            }
            return base.GetValue();
        }

        /// <summary>
        /// Returns the talk ID and sets speakerEntity through ref. The player gives "0" and an NPC
        /// gives its Npc.Id, which is null if the NPC has no Npc data. A missing entity or one
        /// without an NPC component gives "99", and speakerEntity may then be null.
        /// </summary>
        private string GetSpeakerId(ref Artemis.Entity speakerEntity)
        {
            string speakerId = string.Empty;
            if (entityId.IsNullOrEmpty() || entityId.Equals(GameConfig.PlayerTag, System.StringComparison.InvariantCultureIgnoreCase))
            {
                speakerEntity = Game.EntityManager.GetPlayerEntity();
                speakerId = "0";
            }
            else
            {
                speakerEntity = Game.EntityManager.GetEntity(entityId);
                var npcObj = speakerEntity?.GetComponent<Features.NpcObjectComponent>();
                if(npcObj != null)
                {
                    speakerId = npcObj.Npc?.Id;
                }
                else
                {
                    speakerId = "99";
                }
            }
            return speakerId;
        }

        /// <summary>
        /// Builds area text, area unit and name from the first NPC ID only. With no ID or an
        /// unknown item, the result is the none-area text plus the unit, with an empty name.
        /// </summary>
        private string GetEventNpc(System.Collections.Generic.List<string> npcs)
        {
            string eventNpcName = string.Empty;
            string eventNpcArea = StringTable["HearsayNoneArea"];

            string eventNpcId = npcs.FirstOrDefault();
            if (!eventNpcId.IsNullOrEmpty())
            {
                HearsayNpcItem npcItem = GetItem<HearsayNpcItem>(eventNpcId);
                if (npcItem != null)
                {
                    eventNpcName = npcItem.NpcItem.Name;
                    if(npcItem.NpcItem.Area.HasData())
                    {
                        // Only area values 1 to 99 are kept. If none qualify, FirstOrDefault
                        // returns the enum's zero value, so the lookup key becomes Area0.
                        Area npcArea = npcItem.NpcItem.Area.FindAll(a=>(int)a>0 && (int)a<100).FirstOrDefault();  //過濾掉有的id代表陷阱類的
                        // If the lookup throws, the error is logged and the none-area text is
                        // kept.
                        try
                        {
                            eventNpcArea = StringTable["Area" + (int)npcArea];
                        }
                        catch
                        {
                            Logger.LogError($"傳言事件發生人{eventNpcId}找不到所屬區域");
                        }
                    }
                }
            }
            eventNpcArea += StringTable["HearsayAreaUnit"];
            return eventNpcArea + eventNpcName;
        }

        /// <summary>
        /// Uses only the first location ID; an empty or unknown ID yields an empty string.
        /// </summary>
        private string GetEventLocation(System.Collections.Generic.List<string> locations)
        {
            string eventLocationString = string.Empty;

            string eventLocationId = locations.FirstOrDefault();
            if (!eventLocationId.IsNullOrEmpty())
            {
                HearsayLocationItem locationItem = GetItem<HearsayLocationItem>(eventLocationId);
                if (locationItem != null)
                {
                    if(locationItem.Area == Area.無)
                    {
                        // Any other area gives its Area<number> text. A compass direction follows,
                        // taken from the AreaItem whose Name equals the enum name, or the AreaNear
                        // text when no such item exists.
                        eventLocationString = StringTable["AreaNone"];
                    }
                    else
                    {
                        eventLocationString = StringTable["Area" + (int)locationItem.Area];
                        AreaItem areaItem = Game.Data.Get<AreaItem>().Select(a => a.Value).Where(a => a.Name == $"{locationItem.Area}")
                            .FirstOrDefault();
                        if (areaItem != null)
                        {
                            eventLocationString += GetIndicatorString(areaItem.Position, locationItem.Location);
                            
                        }
                        else
                        {
                            eventLocationString += StringTable["AreaNear"];
                        }
                    }
                }
            }

            return eventLocationString;
        }
        /// <summary>
        /// Name of the first inventory entry's item, or an empty string.
        /// </summary>
        private string GetEventInventory(System.Collections.Generic.List<string> inventory)
        {
            string eventInventoryName = string.Empty;

            string eventInventoryId = inventory.FirstOrDefault();
            if (!eventInventoryId.IsNullOrEmpty())
            {
                HearsayInventoryItem inventoryItem = GetItem<HearsayInventoryItem>(eventInventoryId);
                if (inventoryItem != null)
                {
                    eventInventoryName = inventoryItem.InventoryItem.Name;
                }
            }
            return eventInventoryName;
        }

        /// <summary>
        /// Empty IDs return null without reaching the provider; dataProvider must already be set by
        /// GetValue.
        /// </summary>
        private T GetItem<T>(string id) where T : Item
        {
            if (id.IsNullOrEmpty())
            {
                return null;
            }
            return dataProvider.Get<T>(id);
        }

        /// <summary>
        /// The sign of x picks east or west and the sign of y picks south or north, with zero
        /// counting as east and south. For example, target - center = (-5, 3, 0) gives west + south
        /// + unit.
        /// </summary>
        private string GetIndicatorString(Vector3 center, Vector3 target)
        {
            string east = StringTable["UICompassDirection1"];
            string west = StringTable["UICompassDirection2"];
            string north = StringTable["UICompassDirection3"];
            string south = StringTable["UICompassDirection4"];
            string u = StringTable["DirectionUnit"];

            Vector3 dir = target - center;
            string direction1 = dir.x >= 0 ? east : west;
            string direction2 = dir.y >= 0 ? south : north;
            return direction1 + direction2 + u;
        }
    }
}
