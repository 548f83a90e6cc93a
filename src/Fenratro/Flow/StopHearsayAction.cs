/*
 * Ends an in-progress hearsay. It runs the hearsay's FinishedAction, moves the detail from the
 * in-progress list to the completed list, drops it from the inquiry list and frees the locations
 * it occupied. When the ID is not in progress, it only logs an error. Both paths return
 * base.GetValue.
 */
using Fenratro.Data;
using Fenratro.FSM.Main;
using Fenratro.Utility;
using System.ComponentModel;
using UnityEngine;

namespace Fenratro.Flow
{
    [Description("傳言/結束傳言事件")]
    public class StopHearsayAction : GameAction
    {

        [InputField("傳言事件ID")]
        public string hearsayId;

        public override bool GetValue()
        {
            if (!Application.isPlaying) return false;
            if (hearsayId.IsNullOrEmpty()) return false;

            HearsayData hearsayData = Game.PlayData.Hearsay;
            // Matches the ID exactly and case-sensitively, unlike CheckHearsayAction, which
            // ignores case.
            HearsayEventDetail inprogress = hearsayData.InprogressHearsay.Find(item => item.EventId == hearsayId);
            if (inprogress != null)
            {
                var item = Game.Data.Get<HearsayEventItem>(inprogress.EventId);
                //判斷傳言結束後是否需要執行劇情
                if (item.FinishedAction != null)
                {
                    // The finish action runs before any list changes, so it still sees the hearsay
                    // as in progress.
                    var _ = item.FinishedAction.GetValue<bool>();
                }
                RemoveInquiryIfExists(hearsayData, inprogress);
                hearsayData.CompletedHearsay.Add(inprogress);
                hearsayData.InprogressHearsay.Remove(inprogress);
                
                if (inprogress.LocationId.HasData())
                {
                    foreach (var locationId in inprogress.LocationId)
                    {
                        // Frees each location the hearsay held so other hearsays can use it.
                        hearsayData.OccupiedLocation.Remove(locationId);
                    }
                }
                
                Logger.Log("結束傳聞事件:" + hearsayId);
            }
            else
            {
                Logger.LogError($"找不到發生中的傳聞事件，或已經結束了： ID = {hearsayId}");
            }
            
            return base.GetValue();
        }

        private void RemoveInquiryIfExists(HearsayData hearsayData, HearsayEventDetail item)
        {
            // The inquiry list is touched only when it holds an entry with the same EventId.
            if (hearsayData.InquiryHearsay.Exists(i => i.EventId == item.EventId))
            {
                hearsayData.InquiryHearsay.Remove(item);
            }
        }
    }

}
