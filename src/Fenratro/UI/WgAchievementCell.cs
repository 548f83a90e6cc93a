/*
 * Renders one achievement row from a positional object[] and keeps its id, type, achieved flag and
 * rewarded flag for callers to read. SetCellView reads slots 0 to 9 by index and type, and updates
 * only the slots whose value has the expected type. It then calls SetRewardState, which recolours
 * the reward text, swaps the badge sprite and appends a reward label to the title. Slot 5 is
 * applied before slots 7 to 9 because those steps read isAchieved.
 */
namespace Fenratro.UI
{
    using System.Collections.Generic;
    using Fenratro.Data;
    using UnityEngine;
    using UnityEngine.UI;

    public class WgAchievementCell : UIScrollCellBase
    {

        [SerializeField]
        private Image icon;
        [SerializeField]
        private Text nameText;
        [SerializeField]
        private Text descText;
        [SerializeField]
        private Image achievedImage;
        [SerializeField]
        private WgTipCell progressCell;
        [SerializeField]
        private Text rewardText;
        [SerializeField]
        private List<Sprite> achieveImage;

        private string titleName;
        private AchievementType type;
        private string cellId;
        private bool isRewarded;
        private bool isAchieved;
        public AchievementType Type { get => type; }
        public string ID { get => cellId; }
        public bool IsRewarded { get => isRewarded; }
        public bool IsAchieved { get => isAchieved; }

        public System.Func<string, string> GetStringTable;

        public override void SetCellView(object param)
        {
            // Any param that is not an object[] is ignored, and the cell keeps its previous view.
            if (!(param is object[] obj))
            {
                return;
            }
            // Any exception hides the cell, including reading past an array shorter than ten slots
            // or a failure inside SetRewardState.
            try
            {
                if (obj[0] is string id)
                {
                    cellId = id;
                }
                if (obj[1] is AchievementType newType)
                {
                    type = newType;
                }
                if (obj[2] is Sprite sprite)
                {
                    if (icon != null)
                    { 
                        icon.overrideSprite = sprite;
                    }
                }
                if (obj[3] is string _title)
                {
                    if (nameText != null)
                    {
                        titleName = _title;
                        nameText.text = _title;
                    }
                }
                if (obj[4] is string desc)
                {
                    if (descText != null)
                    {
                        descText.text = desc;
                    }
                }
                if (obj[5] is bool complete)
                {
                    // isAchieved changes only when achievedImage exists. Without that image the
                    // cell keeps its previous achieved state.
                    if (achievedImage != null)
                    {
                        achievedImage.color = complete ? Color.white : Color.clear;
                        isAchieved = complete;
                    }
                }
                if (obj[6] is string reward)
                {
                    if (rewardText != null)
                    {
                        rewardText.text = reward;
                    }
                }
                if (obj[7] is bool canReward)
                {
                    SetRewardState(canReward);
                }
                // Achieved cells show max/max in white. Other cells show current/max in red, but
                // when both values are -99 each side shows a question mark.
                if (obj[8] is int current && obj[9] is int max)
                {
                    if (progressCell != null)
                    {
                        if (isAchieved)
                        {
                            progressCell.Text_1 = progressCell.Text_2 = max.ToString();
                            progressCell.Color_1 = Color.white;
                        }
                        else
                        {
                            if(current == -99 && max == -99)
                            {
                                progressCell.Text_1 = progressCell.Text_2 = "？";
                            }
                            else
                            {
                                progressCell.Text_1 = current.ToString();
                                progressCell.Text_2 = max.ToString();
                            }
                            progressCell.Color_1 = Color.red;
                        }
                    }
                }
                gameObject.SetActive(true);
            }
            catch
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Sets isRewarded and picks the reward text colour and badge sprite. It uses
        /// achieveImage[1] when rewarded and achieveImage[0] otherwise, so the list needs at least
        /// two sprites.
        /// </summary>
        public void SetRewardState(bool b)
        {
            isRewarded = b;
            rewardText.color = isRewarded ? new Color(0.764f, 0.71f, 0.659f) : new Color(1f, 0.561f, 0.169f);
            achievedImage.overrideSprite = isRewarded ? achieveImage[1] : achieveImage[0];
            // Only achieved cells get a suffix after titleName, taken from the string table. A
            // built-in label is used when StringValue is null. Unachieved cells keep the title
            // already set.
            if(isAchieved && !IsRewarded)
            {
                nameText.text = titleName + "   " + (Game.Data.Get<StringTableItem>("UIAchievementCanReward").StringValue ?? "(可領取獎勵)");
            }
            else if(isAchieved && IsRewarded)
            {
                nameText.text = titleName + "   " + (Game.Data.Get<StringTableItem>("UIAchievementRewarded").StringValue ?? "(已領取獎勵)");
            }
        }


    }
}
