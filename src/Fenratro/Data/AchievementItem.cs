/*
 * Defines one tab-delimited achievement row that FileHelpers reads into properties in FieldOrder
 * sequence. Each setter returns early on an equal value and otherwise raises a change notification
 * named after the property. After parsing, OnAfterItemParse loads the achievement's sprites
 * through the resource provider and, for collection achievements only, a JSON node layout into
 * Graph. AchievementManager reads Mode, Condition, StartCondition, DayLimited and the event graphs
 * to build and fire its triggers. AchievementNodeInfo holds one node of that layout.
 */
using Fenratro.Flow;
using Fenratro.Resource;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Data
{
    using FileHelpers;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Text;

    [DelimitedRecord("\t")]
    public class AchievementItem : Item, IAfterItemParse
    {
        string m_Name;
        string m_Description;
        string m_ImageName;
        AchievementMode m_Mode;
        AchievementType m_Type;
        int m_Difficulty;
        bool m_HideContent;
        int m_ShownBaseValue;
        int m_DayLimited;
        /// <summary>
        /// Maps flag names to required minimum values; AchievementManager counts the achievement as
        /// met only when every flag's blackboard value is at least its number.
        /// </summary>
        Dictionary<string, int> m_Condition;
        /// <summary> 開始條件(開始倒數 or 追蹤) </summary>
        BaseFlowGraph m_StartCondition;
        string m_RewardDescription;
        /// <summary> 獎勵事件(領獎時觸發) </summary>
        BaseFlowGraph m_RewardEvent;
        /// <summary> 觸發事件(達成時觸發) </summary>
        BaseFlowGraph m_TriggerEvent;
        Sprite m_Image;
        
        /// <summary>
        /// Not read from the record; filled by OnAfterItemParse from a path built from Id.
        /// </summary>
        [Filter]
        [FieldHidden]
        public Sprite GraphBackground;
        /// <summary>
        /// Stays null unless Type is Collection and the JSON file exists and deserializes.
        /// </summary>
        [FieldHidden]
        [Filter]
        public List<AchievementNodeInfo> Graph;

        [DisplayName("成就名稱")]
        [FieldOrder(5)]
        public string Name
        {
            get => m_Name;
            set
            {
                // The static string.Equals accepts null on either side, so assigning null over
                // null raises no notification.
                if (string.Equals(m_Name, value))
                {
                    return;
                }
                m_Name = value;
                OnPropertyChanged("Name");
            }
        }

        [DisplayName("成就描述")]
        [FieldOrder(10)]
        public string Description
        {
            get => m_Description;
            set
            {
                if (string.Equals(m_Description, value))
                {
                    return;
                }
                m_Description = value;
                OnPropertyChanged("Description");
            }
        }

        [FieldOrder(15)]
        [DisplayName("成就圖片名稱")]
        public string ImageName
        {
            get => m_ImageName;
            set
            {
                if (string.Equals(m_ImageName, value))
                {
                    return;
                }
                m_ImageName = value;
                OnPropertyChanged("ImageName");
            }
        }

        [FieldOrder(20)]
        [DisplayName("成就機制")]
        [FieldConverter(typeof(EnumConverter<AchievementMode>))]
        public AchievementMode Mode
        {
            get => m_Mode;
            set
            {
                if (m_Mode == value)
                {
                    return;
                }
                m_Mode = value;
                OnPropertyChanged("Mode");
            }
        }

        [FieldOrder(25)]
        [DisplayName("成就類型")]
        [FieldConverter(typeof(EnumConverter<AchievementType>))]
        public AchievementType Type
        {
            get => m_Type;
            set
            {
                if (m_Type == value)
                {
                    return;
                }
                m_Type = value;
                OnPropertyChanged("Type");
            }
        }

        [DisplayName("成就難易度")]
        [FieldOrder(30)]
        public int Difficulty
        {
            get => m_Difficulty;
            set
            {
                if (m_Difficulty == value)
                {
                    return;
                }

                m_Difficulty = value;
                OnPropertyChanged("Difficulty");
            }
        }

        [DisplayName("是否隱藏內容(用問號顯示)")]
        [FieldOrder(35)]
        public bool HideContent
        {
            get => m_HideContent;
            set
            {
                if (m_HideContent == value)
                {
                    return;
                }

                m_HideContent = value;
                OnPropertyChanged("HideContent");
            }
        }

        /// <summary>
        /// The display name says a flag value at or above this is needed before the achievement
        /// appears in the interface.
        /// </summary>
        [FieldOrder(40)]
        [DisplayName("顯示基底值(旗標值大於等於此值才會顯示在介面)")]
        public int ShownBaseValue
        {
            get => m_ShownBaseValue;
            set
            {
                if (m_ShownBaseValue == value)
                {
                    return;
                }
                m_ShownBaseValue = value;
                OnPropertyChanged("ShownBaseValue");
            }
        }

        /// <summary>
        /// Any value of 0 or more is a limit; AchievementManager skips or removes the trigger once
        /// the day count exceeds it, e.g. limit 5 stops tracking on day 6.
        /// </summary>
        [FieldOrder(45)]
        [DisplayName("限制達成天數 (不限制請填-1)")]
        public int DayLimited
        {
            get => m_DayLimited;
            set
            {
                if (m_DayLimited == value)
                {
                    return;
                }
                m_DayLimited = value;
                OnPropertyChanged("DayLimited");
            }
        }

        [FieldConverter(typeof(StringDictionaryConverter))]
        [DisplayName("達成條件")]
        [FieldOrder(60)]
        public Dictionary<string, int> Condition
        {
            get => m_Condition;
            set
            {
                // This compares references, so assigning a new dictionary with identical contents
                // still raises a notification.
                if (m_Condition == value)
                {
                    return;
                }

                m_Condition = value;
                OnPropertyChanged("Condition");
            }
        }

        /// <summary>
        /// AchievementManager evaluates this as a bool; when it is false, the achievement's
        /// condition flags are recorded as disabled and flag changes to them are ignored.
        /// </summary>
        [FieldConverter(typeof(BaseFlowGraphConverter))]
        [DisplayName("開始條件(條件過了才會出現和計算)")]
        [FieldOrder(80)]
        public BaseFlowGraph StartCondition
        {
            get => m_StartCondition;
            set
            {
                if (m_StartCondition == value)
                {
                    return;
                }
                m_StartCondition = value;
                OnPropertyChanged("StartCondition");
            }
        }

        [DisplayName("獎勵描述")]
        [FieldOrder(100)]
        public string RewardDescription
        {
            get => m_RewardDescription;
            set
            {
                if (string.Equals(m_RewardDescription, value))
                {
                    return;
                }

                m_RewardDescription = value;
                OnPropertyChanged("RewardDescription");
            }
        }

        /// <summary>
        /// When this is null, AchievementManager sets the reward flag to 1 as soon as the
        /// achievement is reached.
        /// </summary>
        [FieldOrder(105)]
        [FieldConverter(typeof(BaseFlowGraphConverter))]
        [DisplayName("獎勵事件(領取時觸發)")]
        public BaseFlowGraph RewardEvent
        {
            get => m_RewardEvent;
            set
            {
                if (m_RewardEvent == value)
                {
                    return;
                }
                m_RewardEvent = value;
                OnPropertyChanged("RewardEvent");
            }
        }

        [FieldOrder(200)]
        [FieldConverter(typeof(BaseFlowGraphConverter))]
        [DisplayName("達成事件(達成時觸發)")]
        public BaseFlowGraph TriggerEvent
        {
            get => m_TriggerEvent;
            set
            {
                if (m_TriggerEvent == value)
                {
                    return;
                }
                m_TriggerEvent = value;
                OnPropertyChanged("TriggerEvent");
            }
        }

        /// <summary>
        /// The setter is protected; within the shown code only OnAfterItemParse assigns it.
        /// </summary>
        [FieldHidden]
        public Sprite Image
        {
            get => m_Image;
            protected set
            {
                if (m_Image == value)
                {
                    return;
                }

                m_Image = value;
                OnPropertyChanged("Image");
            }
        }

        /// <summary>
        /// Runs after the record's fields are parsed, so Id, ImageName and Type are already set
        /// when the paths are built.
        /// </summary>
        public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
        {
            // With an empty or null ImageName, Image keeps its current value, which is null on a
            // fresh item.
            if (!ImageName.IsNullOrEmpty())
            {
                string path = "UI/Sprite/Achievement/" + ImageName;
                Image = res.Load<Sprite>(path);
            }

            // Built for every type, with a .png suffix, e.g. Id "A01" gives
            // "UI/Sprite/Achievement/Graph/A01.png".
            string path2 = "UI/Sprite/Achievement/Graph/" + Id + ".png";
            GraphBackground = res.Load<Sprite>(path2);

            if (Type == AchievementType.Collection)
            {
                // Only collection achievements need a node layout; the file name is the Id, e.g.
                // "Config/Achievement/A01.json".
                byte[] bytes = res.LoadBytes("Config/Achievement/" + Id + ".json");
                if (bytes != null)
                {
                    try
                    {
                        // The bytes are decoded as UTF-8 text before Json.NET parses them into
                        // node records.
                        Graph = JsonConvert.DeserializeObject<List<AchievementNodeInfo>>(Encoding.UTF8.GetString(bytes));
                    }
                    catch (System.Exception e)
                    {
                        // A parse failure logs only the exception message and leaves Graph
                        // unchanged.
                        Logger.LogError(e.Message);
                    }
                }
                else
                {
                    Logger.LogError("找不到成就樹Json檔案 : " + Id);
                }
            }
        }
    }

    /// <summary>
    /// Json.NET fills these properties by matching JSON keys to property names, which it does
    /// without regard to case by default.
    /// </summary>
    public class AchievementNodeInfo
    {
        public string Id { get; set; }
        public float PositionX { get; set; }
        public float PositionY { get; set; }
        public string iconName { get; set; }
    }
}
