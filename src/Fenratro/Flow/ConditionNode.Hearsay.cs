/*
 * Tests whether a hearsay ID appears in the play data's in-progress or completed lists, matching
 * the ID case-insensitively. The status picks which list or lists to check, and exist says whether
 * presence or absence makes the condition true.
 */
using Fenratro.Data;
using Fenratro.FSM.Main;
using System;
using System.ComponentModel;

namespace Fenratro.Flow
{
    #region 傳言

    [Description("傳言/檢查傳言")]
    public class CheckHearsayAction : ConditionNode
    {
        [InputField("傳言ID", true)]
        public string hearsayId;
        [InputField("狀態", true)]
        public HearsaySatus status;
        [InputField("存在", true)]
        public bool exist = true;

        public enum HearsaySatus
        {
            [DisplayName("未發生")]
            None = 0,
            [DisplayName("進行中")]
            Inprogress = 1,
            [DisplayName("已結束")]
            Finished = 2,
        }

        public override bool GetValue()
        {
            // An empty ID gives false whatever status and exist say.
            if (string.IsNullOrEmpty(hearsayId))
            {
                return false;
            }

            HearsayData hearsayData = Game.PlayData.Hearsay;
            bool result;
            // None means the hearsay is in neither list. With exist false, the test flips to "in
            // either list". For example, a hearsay found only in the completed list with status
            // None and exist true gives false.
            if (status == HearsaySatus.None)
            {
                if (this.exist)
                {
                    result = (!hearsayData.InprogressHearsay.Exists((HearsayEventDetail id) => id.EventId.Equals(this.hearsayId, StringComparison.OrdinalIgnoreCase)) && !hearsayData.CompletedHearsay.Exists((HearsayEventDetail id) => id.EventId.Equals(this.hearsayId, StringComparison.OrdinalIgnoreCase)));
                }
                else
                {
                    result = (hearsayData.InprogressHearsay.Exists((HearsayEventDetail id) => id.EventId.Equals(this.hearsayId, StringComparison.OrdinalIgnoreCase)) || hearsayData.CompletedHearsay.Exists((HearsayEventDetail id) => id.EventId.Equals(this.hearsayId, StringComparison.OrdinalIgnoreCase)));
                }
            }
            else if (this.status == HearsaySatus.Inprogress)
            {
                // Only the in-progress list is checked; the result is true when being found
                // matches exist. A completed hearsay with status Inprogress and exist false
                // therefore gives true.
                result = (((hearsayData.InprogressHearsay.Exists((HearsayEventDetail id) => id.EventId.Equals(this.hearsayId, StringComparison.OrdinalIgnoreCase)) && this.exist) || (!hearsayData.InprogressHearsay.Exists((HearsayEventDetail id) => id.EventId.Equals(this.hearsayId, StringComparison.OrdinalIgnoreCase)) && !this.exist)));
            }
            else
            {
                // Same rule as the in-progress case, checked against the completed list only.
                result = (((hearsayData.CompletedHearsay.Exists((HearsayEventDetail id) => id.EventId.Equals(this.hearsayId, StringComparison.OrdinalIgnoreCase)) && this.exist) || (!hearsayData.CompletedHearsay.Exists((HearsayEventDetail id) => id.EventId.Equals(this.hearsayId, StringComparison.OrdinalIgnoreCase)) && !this.exist)));
            }
            return result;
        }

        public override string ToString()
        {
            return "檢查傳言事件" + hearsayId + ((exist ? "有" : "沒有")) + "存在於" + status;
        }
    }
    #endregion
}
