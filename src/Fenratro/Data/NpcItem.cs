/*
 * Holds one tab-delimited NPC definition read by FileHelpers: its name, default animation,
 * portrait id, spawn position and facing, and dialogue options. It also carries appearance times,
 * linked talk, voice, movement, appearance, character and behaviour ids, gender, areas, status,
 * partners, flow graphs and favourite levels. Visible columns are ordered by their FieldOrder
 * numbers; hidden members hold related objects and runtime state. Property setters notify only on
 * real changes, but public fields notify nothing. The derived members pick an animator path from
 * Gender and lazily load and cache the portrait sprite.
 */
using FileHelpers;
using Fenratro.Flow;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Data
{
    [DelimitedRecord("\t")]
    public class NpcItem : Item
    {
        [DisplayName("名稱")]
        [FieldOrder(5)]
        public string Name
        {
            get { return name; }
            set
            {
                if (string.Equals(name, value, StringComparison.Ordinal)) return;
                name = value;
                OnPropertyChanged("Name");
            }
        }
        private string name;

        [FieldOrder(10)]
        [DisplayName("預設動畫")]
        public string DefaultAnimation
        {
            get { return defaultAnimation; }
            set
            {
                if (string.Equals(defaultAnimation, value, StringComparison.Ordinal)) return;
                defaultAnimation = value;
                OnPropertyChanged("DefaultAnimation");
            }
        }
        /// <summary>
        /// Used as-is whenever the column leaves the value unchanged, and a newly constructed item
        /// also starts with it.
        /// </summary>
        private string defaultAnimation = "ml_standA00";

        [DisplayName("人物大頭圖")]
        [FieldOrder(15)]
        public string ImageBigHeadId
        {
            get { return imageBigHeadId; }
            set
            {
                if (string.Equals(imageBigHeadId, value, StringComparison.Ordinal)) return;
                imageBigHeadId = value;
                // Raises HeadImage too, so anything bound to the portrait sprite hears about a
                // changed portrait id.
                OnPropertyChanged("HeadImage");
                OnPropertyChanged("ImageBigHeadId");
            }
        }
        private string imageBigHeadId;

        [DisplayName("初始位置")]
        [FieldOrder(20)]
        [FieldConverter(typeof(Vector3Converter))]
        public Vector3 Position
        {
            get { return position; }
            set
            {
                if (position == value) return;
                position = value;
                OnPropertyChanged("Position");
            }
        }
        private Vector3 position;

        [DisplayName("初始面向")]
        [FieldOrder(25)]
        public float Rotation
        {
            get { return rotation; }
            set
            {
                if (rotation == value) return;
                rotation = value;
                OnPropertyChanged("Rotation");
            }
        }
        private float rotation;

        /// <summary>
        /// Columns follow FieldOrder values rather than declaration order, so the sequence is
        /// Rotation (25), AppearTimes (30), IsTurn (35), IsShowImage (38), then TalkID (40).
        /// </summary>
        [DisplayName("對話要不要轉向")]
        [FieldOrder(35)]
        [FieldConverter(typeof(IgnoreCastBoolConverter))]
        public bool IsTurn
        {
            get { return isTurn; }
            set
            {
                if (isTurn == value) return;
                isTurn = value;
                OnPropertyChanged("IsTurn");
            }
        }
        private bool isTurn;
        [DisplayName("對話要不要出頭像")]
        [FieldOrder(38)]
        [FieldConverter(typeof(IgnoreCastBoolConverter))]
        public bool IsShowImage
        {
            get { return isShowImage; }
            set
            {
                if (isShowImage == value) return;
                isShowImage = value;
                OnPropertyChanged("IsShowImage");
            }
        }
        private bool isShowImage;

        [DisplayName("出現時間")]
        [FieldOrder(30)]
        [FieldConverter(typeof(TimeRangeListConverter))]
        public List<(int, int)> AppearTimes;

        /// <summary>
        /// Each LinkTo id column names the hidden field it pairs with, and the argument must match
        /// that field's name exactly. Here TalkID pairs with TalkItem, and later pairs work the
        /// same way, such as MoveStrategyId with MoveItem and AppearanceId with Appearance.
        /// </summary>
        [FieldOrder(40)]
        [LinkTo("TalkItem")]
        [DisplayName("對話編號")]
        public string TalkID;

        [FieldHidden]
        [Filter]
        public NpcTalkItem TalkItem;

        [DisplayName("VoiceItem編號")]
        [FieldOrder(45)]
        [LinkTo("VoiceItem")]
        public string VoiceItemID;

        [FieldHidden]
        [Filter]
        public NpcVoiceItem VoiceItem;

        [DisplayName("預設行程")]
        [FieldOrder(50)]
        public string DefScheduleId
        {
            get { return defScheduleId; }
            set
            {
                if (string.Equals(defScheduleId, value, StringComparison.Ordinal)) return;
                defScheduleId = value;
                OnPropertyChanged("DefScheduleId");
            }
        }
        private string defScheduleId;

        [DisplayName("行走策略")]
        [FieldOrder(55)]
        [LinkTo("MoveItem")]
        public string MoveStrategyId;

        [FieldHidden]
        [Filter]
        public MoveTypeItem MoveItem;

        [FieldOrder(60)]
        [DisplayName("特效名稱")]
        public string EffectFileName
        {
            get { return effectFileName; }
            set
            {
                if (string.Equals(effectFileName, value, StringComparison.Ordinal)) return;
                effectFileName = value;
                OnPropertyChanged("EffectFileName");
            }
        }
        private string effectFileName;

        [DisplayName("性別")]
        [FieldOrder(70)]
        [FieldConverter(typeof(EnumConverter<Gender>))]
        public Gender Gender;

        [DisplayName("區域")]
        [FieldOrder(75)]
        [FieldConverter(typeof(EnumListConverter<Area>))]
        public List<Area> Area;

        [FieldOrder(78)]
        [FieldConverter(typeof(EnumConverter<NpcStatus>))]
        [DisplayName("互動狀態")]
        public NpcStatus CurrentStatus
        {
            get { return currentStatus; }
            set
            {
                if (currentStatus == value) return;
                currentStatus = value;
                OnPropertyChanged("CurrentStatus");
            }
        }
        private NpcStatus currentStatus;

        [DisplayName("外觀編號")]
        [FieldOrder(80)]
        [LinkTo("Appearance")]
        public string AppearanceId;

        [FieldOrder(90)]
        [DisplayName("屬性編號")]
        [LinkTo("CharacterItem")]
        public string CharacterId;

        [FieldHidden]
        [Filter]
        public CharacterPropertyItem CharacterItem;

        [DisplayName("作息")]
        [FieldOrder(95)]
        [LinkTo("BehaviourNodes")]
        public string BehaviourID;

        [FieldOrder(100)]
        [DisplayName("互動夥伴(一個消失其他也消失)")]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> Patrners
        {
            get { return partners; }
            set
            {
                if (partners == value) return;
                partners = value;
                OnPropertyChanged("Patrners");
            }
        }
        private List<string> partners;

        /// <summary>
        /// The two flow graphs use orders 1000 and 1010, which places them after FavoriteLevel
        /// (110) as the last two columns of the row.
        /// </summary>
        [DisplayName("出現條件")]
        [FieldOrder(1000)]
        [FieldConverter(typeof(BaseFlowGraphConverter))]
        public BaseFlowGraph AppearCondition;

        [DisplayName("行為")]
        [FieldOrder(1010)]
        [FieldConverter(typeof(BaseFlowGraphConverter))]
        public BaseFlowGraph Behaviour;

        [DisplayName("喜愛程度")]
        [FieldOrder(110)]
        [FieldConverter(typeof(EnumIntArrayConverter<InventoryType>))]
        public EnumArray<InventoryType, int> FavoriteLevel
        {
            get { return favoriteLevel; }
            set
            {
                if (favoriteLevel == value) return;
                favoriteLevel = value;
                OnPropertyChanged("FavoriteLevel");
            }
        }
        /// <summary>
        /// Starts as an empty array rather than null, so code can read it before any value has been
        /// assigned.
        /// </summary>
        private EnumArray<InventoryType, int> favoriteLevel = new EnumArray<InventoryType, int>();

        [DisplayName("作息點")]
        [FieldHidden]
        [Filter]
        public List<BehaviourItem> BehaviourNodes;

        /// <summary>
        /// Initialized empty, so Flag is never null until a caller assigns null. The setter's check
        /// is on the dictionary reference, not its entries.
        /// </summary>
        private Dictionary<string, int> flag = new Dictionary<string, int>();

        [FieldHidden]
        [Filter]
        public Dictionary<string, int> Flag
        {
            get { return flag; }
            set
            {
                if (flag == value) return;
                flag = value;
                OnPropertyChanged("Flag");
            }
        }

        [Filter]
        [FieldHidden]
        public AppearanceItem Appearance = AppearanceItem.Default;

        [FieldHidden]
        public string AnimatorControllerPath
        {
            get
            {
                // Only Female and Child get their own controllers; Male and any other Gender value
                // fall back to the male path.
                switch (Gender)
                {
                    case Gender.Female:
                        return GameConfig.NpcFemaleAnimatorPath;
                    case Gender.Child:
                        return GameConfig.NpcChildAnimatorPath;
                    default:
                        return GameConfig.NpcMaleAnimatorPath;
                }
            }
        }

        [Filter]
        [FieldHidden]
        public Sprite HeadImage
        {
            get
            {
                // Loads on first access only. With ImageBigHeadId "5", the path is
                // string.Format(HeadImagePath, "5"). If the id is empty or the load returns null,
                // an empty Sprite is stored instead. After that, headImage is non-null, so later
                // calls neither reload nor fail, even if the id changes.
                if (headImage == null)
                {
                    if (!string.IsNullOrEmpty(ImageBigHeadId))
                    {
                        headImage = Game.Resource.Load<Sprite>(string.Format(GameConfig.HeadImagePath, ImageBigHeadId));
                    }
                    if (headImage == null)
                    {
                        headImage = new Sprite();
                    }

                }
                return headImage;
            }
        }
        [Filter]
        [FieldHidden]
        private Sprite headImage;

        public override string ToString()
        {
            // Joins Id, Name, DefaultAnimation, Position and Gender with commas, with no space
            // before Gender.
            return string.Format("{0}, {1}, {2}, {3},{4}", Id, Name, DefaultAnimation, Position, Gender);
        }
    }
}
