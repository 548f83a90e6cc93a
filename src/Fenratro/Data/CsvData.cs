/*
 * Defines tab-delimited record types for NPC dialogue lines, NPC voice clip lists and character
 * part colours, plus the talent data a player's talent tree keeps. Column order comes from
 * FieldOrder, not declaration order, and converters turn cells into enums, string lists, JSON
 * colours or flow graphs. Most record properties raise OnPropertyChanged only when the assigned
 * value differs from the stored one. NpcTalkItem keeps string ids next to hidden object fields
 * named by LinkTo, and GetAllTalkItem walks those object links. TalentData holds capped
 * per-property values, learned node ids and remaining points, and AutoLearnNode searches a loaded
 * tree graph for the nearest unlearned node and learns it.
 */
using FileHelpers;
using System.Collections.Generic;
using UnityEngine;

using Fenratro.Data.Converter;
using Fenratro.Data.Graph;
using Newtonsoft.Json;
using Fenratro.Flow;
using System;
using Fenratro.Resource;
using Fenratro.Utility;
using System.ComponentModel;
using System.Linq;

namespace Fenratro.Data
{
    #region CSV實體類別

    /// <summary>
    /// NPC對話編輯
    /// </summary>
    [ParallelRead]
    [DelimitedRecord("\t")]
    public class NpcTalkItem : Item
    {
        /// <summary>
        /// 此段對話的類型 : 一般 選項 敘述
        /// </summary>
        [DisplayName("對話型態")]
        [FieldOrder(5)]
        [FieldConverter(typeof(EnumConverter<eTalkItemType>))]
        public eTalkItemType TalkItemType;

        /// <summary>
        /// The setter uses static string.Equals, so null compared with null counts as equal and
        /// raises no notification; only a real text change notifies.
        /// </summary>
        [DisplayName("TalkID")]
        [FieldOrder(30)]
        public string TalkID
        {
            get => ftw;
            set
            {
                if (string.Equals(ftw, value))
                    return;
                ftw = value;
                OnPropertyChanged("TalkID");
            }
        }

        /// <summary>
        /// 下一個對話
        /// <para>只用於TalkItemType.Dialog</para>
        /// </summary>
        [DisplayName("下一個對話")]
        [LinkTo("NextDialog")]
        [FieldOrder(20)]
        public string NextTalkID;
        /// <summary>
        /// The object side of NextTalkID's LinkTo pair is hidden from the columns; GetAllTalkItem
        /// follows this reference, not the id string.
        /// </summary>
        [Filter]
        [FieldHidden]
        public NpcTalkItem NextDialog;

        /// <summary>
        /// 失敗對話
        /// </summary>
        [LinkTo("NextFalseDialog")]
        [DisplayName("失敗對話")]
        [FieldOrder(25)]
        public string NextFalseTalkID;
        [FieldHidden]
        [Filter]
        public NpcTalkItem NextFalseDialog;

        [FieldOrder(40)]
        [FieldConverter(typeof(EnumConverter<eImageDirectionType>))]
        [DisplayName("立繪方向")]
        public eImageDirectionType ImageDirectionType;

        [DisplayName("訊息")]
        [FieldOrder(50)]
        public string Message
        {
            get => ftx;
            set
            {
                if (string.Equals(ftx, value))
                    return;
                ftx = value;
                OnPropertyChanged("Message");
            }
        }

        /// <summary>
        /// A single id column here is paired through LinkTo with the whole ButtonList, whose
        /// entries GetAllTalkItem pushes as children.
        /// </summary>
        [FieldOrder(60)]
        [LinkTo("ButtonList")]
        [Filter]
        public string ButtonID;

        [DisplayName("按鈕資料")]
        [FieldHidden]
        public List<NpcTalkItem> ButtonList;

        /// <summary>
        /// The setter compares list references, so assigning a new list with identical contents
        /// still notifies, while adding to the current list never does.
        /// </summary>
        [DisplayName("播放動畫")]
        [FieldOrder(70)]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> Animations
        {
            get => fty;
            set
            {
                if (fty == value)
                    return;
                fty = value;
                OnPropertyChanged("Animations");
            }
        }
        /// <summary>
        /// The backing list starts empty, so Animations is non-null until someone assigns null.
        /// </summary>
        List<string> fty = new List<string>();

        /// <summary>
        /// Orders 1000 and 1010 put the two flow-graph columns after every other column of the
        /// record.
        /// </summary>
        [FieldOrder(1000)]
        [FieldConverter(typeof(BaseFlowGraphConverter))]
        [DisplayName("條件")]
        public BaseFlowGraph Condition;

        [DisplayName("動作")]
        [FieldOrder(1010)]
        [FieldConverter(typeof(BaseFlowGraphConverter))]
        public BaseFlowGraph Action;

        /// <summary>
        /// 此對話的人物, 繪製立繪時用
        /// </summary>
        [FieldHidden]
        public string TalkName { get => ftz; set { if (string.Equals(ftz, value)) return; ftz = value; OnPropertyChanged("TalkName"); } }

        /// <summary>
        /// 此段對話的類型
        /// </summary>
        public enum eTalkItemType
        {
            /// <summary>
            /// 一般
            /// </summary>
            Dialog,
            /// <summary>
            /// 選項
            /// </summary>
            Option,
            /// <summary>
            /// 敘述
            /// </summary>
            Rumor
        }

        /// <summary>
        /// 立繪方向
        /// </summary>
        public enum eImageDirectionType
        {
            Left, Right, NoPainted, Aside, Center
        }

        public override string ToString() => $"對話編號 : {Id}, {Message}";

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares ButtonList, the Animations list, the
        /// linked dialog objects and the Condition and Action graphs with the original; changing
        /// any of them affects both.
        /// </summary>
        public NpcTalkItem Copy()
        {
            var item = (NpcTalkItem)MemberwiseClone();
            item.Condition = Condition;
            item.Action = Action;
            return item;
        }

        private string ftw;
        private string ftx;
        private string ftz;

        /// <summary>
        /// 該對話的所有子選項
        /// </summary>
        public List<NpcTalkItem> GetAllTalkItem()
        {
            // Depth-first walk over NextDialog, NextFalseDialog and ButtonList starting from this
            // item, with List.Contains as the visited check, so cycles and shared children appear
            // once. Example: A.NextDialog is B and B.NextDialog is A; pop A and add it, push B;
            // pop B and add it, A is already in result, so the result is [A, B].
            List<NpcTalkItem> result = new List<NpcTalkItem>();
            Stack<NpcTalkItem> stack = new Stack<NpcTalkItem>();
            stack.Push(this);

            while (stack.Count > 0)
            {
                NpcTalkItem current = stack.Pop();
                // An item reachable from two parents can be pushed twice before it is added, so it
                // is checked again when popped.
                if (result.Contains(current))
                    continue;
                result.Add(current);

                if (current.NextDialog != null && !result.Contains(current.NextDialog))
                    stack.Push(current.NextDialog);

                if (current.NextFalseDialog != null && !result.Contains(current.NextFalseDialog))
                    stack.Push(current.NextFalseDialog);

                if (current.ButtonList != null)
                {
                    // Buttons are pushed after the two dialog links, so they are popped and listed
                    // before them.
                    foreach (var item in current.ButtonList)
                    {
                        if (!result.Contains(item))
                            stack.Push(item);
                    }
                }
            }

            return result;
        }
    }

    /// <summary>
    /// NPC語音
    /// </summary>
    [DelimitedRecord("\t")]
    public class NpcVoiceItem : Item
    {
        [DisplayName("NPC姓名")]
        [FieldOrder(5)]
        public string NpcName { get => fua; set { if (string.Equals(fua, value)) return; fua = value; OnPropertyChanged("NpcName"); } }

        /// <summary>
        /// Each voice list setter compares references, so only assigning a different list instance
        /// notifies.
        /// </summary>
        [DisplayName("一般對話語音檔")]
        [FieldOrder(10)]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> Normal { get => fub; set { if (fub == value) return; fub = value; OnPropertyChanged("Normal"); } }

        [DisplayName("戰鬥點擊頭像語音")]
        [FieldOrder(20)]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> Portrait { get => fuc; set { if (fuc == value) return; fuc = value; OnPropertyChanged("Portrait"); } }

        [DisplayName("戰鬥語音(長)")]
        [FieldOrder(30)]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> SkillLong { get => fud; set { if (fud == value) return; fud = value; OnPropertyChanged("SkillLong"); } }

        [DisplayName("戰鬥語音(短)")]
        [FieldOrder(40)]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> SkillShort { get => fue; set { if (fue == value) return; fue = value; OnPropertyChanged("SkillShort"); } }

        [DisplayName("戰鬥語音(死亡)")]
        [FieldOrder(50)]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> Dead { get => fuf; set { if (fuf == value) return; fuf = value; OnPropertyChanged("Dead"); } }

        private string fua;
        private List<string> fub;
        private List<string> fuc;
        private List<string> fud;
        private List<string> fue;
        private List<string> fuf;
    }

    /// <summary>
    /// 角色顏色
    /// </summary>
    [DelimitedRecord("\t")]
    public class PartColorItem : Item
    {
        /// <summary>
        /// Each garment colour is stored in its cell as JSON and parsed by JsonConverter into a
        /// PartColor.
        /// </summary>
        [DisplayName("衣服顏色")]
        [FieldOrder(10)]
        [FieldConverter(typeof(JsonConverter<PartColor>))]
        public PartColor BodyColor { get { return fug; } set { if (fug == value) return; fug = value; OnPropertyChanged("BodyColor"); } }

        [DisplayName("褲子顏色")]
        [FieldOrder(20)]
        [FieldConverter(typeof(JsonConverter<PartColor>))]
        public PartColor FootColor { get { return fuh; } set { if (fuh == value) return; fuh = value; OnPropertyChanged("FootColor"); } }

        [DisplayName("鞋子顏色")]
        [FieldOrder(30)]
        [FieldConverter(typeof(JsonConverter<PartColor>))]
        public PartColor FeetColor { get { return fui; } set { if (fui == value) return; fui = value; OnPropertyChanged("FeetColor"); } }

        /// <summary>
        /// SkinColor is a plain field with no change notification, and its order 50 places it after
        /// HairColor (40) in the row.
        /// </summary>
        [DisplayName("膚色")]
        [FieldOrder(50)]
        public float SkinColor;

        [DisplayName("頭髮顏色")]
        [FieldOrder(40)]
        [FieldConverter(typeof(ColorConverter))]
        public Color HairColor { get { return fuj; } set { if (fuj == value) return; fuj = value; OnPropertyChanged("HairColor"); } }

        private PartColor fug;
        private PartColor fuh;
        private PartColor fui;
        private Color fuj;
    }
    #endregion

    #region 解析用的Data
    /// <summary>
    /// 天賦資料
    /// <para>玩家天賦樹使用方式</para>
    /// <para>其他人不會使用到該資料結構</para>
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class TalentData : ITalnetRadar
    {
        /// <summary>
        /// 新增感悟數值
        /// </summary>
        public void AddValue(TalentProperty item, int value)
        {
            // Values are clamped only at the top, to Max; example: 130 plus 20 gives 150, stored
            // as 140. A negative value is added without any lower bound.
            Values[item] += value;
            if (Values[item] > Max)
            {
                Values[item] = Max;
            }
        }

        /// <summary>
        /// 新增一堆數值
        /// </summary>
        public void AddValues(Dictionary<TalentProperty, int> values)
        {
            // Each pair is applied through AddValue, so the cap is enforced per property.
            values.ForEach(item =>
            {
                AddValue(item.Key, item.Value);
            });
        }

        /// <summary>
        /// 感悟節點是否已經完全學習
        /// </summary>
        public bool IsTreeNodeAllLearned(TalentType type)
        {
            // The tree is loaded from "Talent/{type}_TalentTree" on every call, and the tree
            // counts as complete when the learned ids for this type equal the number of vertices.
            string path = $"Talent/{type}_TalentTree";
            var Graph = GameBidirectionalTree<TalentNode>.Load(path, new TalentTreeSerializerSettings(Game.Data));
            return GetNodeCount(type) == Graph.Vertices.Count();
        }

        /// <summary>
        /// 取得習得的節點數量
        /// </summary>
        public int GetNodeCount(TalentType type)
        {
            // Learned ids are matched by their first character against the type's integer value,
            // e.g. type 3 matches "3…" ids; this assumes single-digit type values and non-empty
            // ids, since Substring(0, 1) throws on an empty string.
            if (!ClickedNodes.HasData())
                return 0;
            return ClickedNodes.CountIf(id =>
            id.Substring(0, 1).Equals(((int)type).ToString()));
        }

        /// <summary>
        /// 自動學習支線
        /// <para>此行為不會扣感悟點</para>
        /// </summary>
        /// <param name="character">學習的角色</param>
        /// <param name="type">要自動學習的類別</param>
        public void AutoLearnNode(Character character, TalentType type)
        {
            string path = $"Talent/{type}_TalentTree";
            var Graph = GameBidirectionalTree<TalentNode>.Load(path, new TalentTreeSerializerSettings(Game.Data));
            // Learns one node: returns false if its id is already in ClickedNodes; otherwise it
            // marks the node Clicked, records it, adds its talent values and character properties,
            // raises TalentLearned and decrements NewPoint by one.
            Func<TalentNode, bool> autoAction = talentNode =>
            {
                if (ClickedNodes.Exists(id => id == talentNode.Item.Id))
                {
                    return false;
                }

                talentNode.CurrentState = eSkillNodeType.Clicked;
                ClickedNodes.Add(talentNode.Item.Id);

                if (talentNode.Item.Values.HasData())
                {
                    AddValues(talentNode.Item.Values);
                }
                if (talentNode.Item.PropertyValues.HasData())
                {
                    character.PropertiesAdd(talentNode.Item.PropertyValues, true);
                }
                TalentLearned?.Invoke(talentNode.Item.Id);
                NewPoint--;

                // When the node names an OpenNextId, that node is learned too, in the tree chosen
                // by the id's first digit, without a ClickedNodes check, a state change or a
                // NewPoint decrement.
                if (!talentNode.Item.OpenNextId.IsNullOrEmpty())
                {
                    // int.Parse throws FormatException if the first character of OpenNextId is not
                    // a digit.
                    var openType = (TalentType)int.Parse(talentNode.Item.OpenNextId.Substring(0, 1));
                    string nextPath = $"Talent/{openType}_TalentTree";
                    var graph = GameBidirectionalTree<TalentNode>.Load(nextPath, new TalentTreeSerializerSettings(Game.Data));
                    // If no vertex has that id, only the original node stays learned.
                    var nextNode = graph.Vertices.Where(n => n.Item.Id == talentNode.Item.OpenNextId).FirstOrDefault();
                    if (nextNode != null)
                    {
                        ClickedNodes.Add(nextNode.Item.Id);

                        if (nextNode.Item.Values.HasData())
                        {
                            AddValues(nextNode.Item.Values);
                        }
                        if (nextNode.Item.PropertyValues.HasData())
                        {
                            character.PropertiesAdd(nextNode.Item.PropertyValues, true);
                        }
                        TalentLearned?.Invoke(nextNode.Item.Id);
                    }
                }
                return true;
            };

            // Both helpers return null rather than an empty list when there are no edges, which is
            // why the search loop tests for null.
            Func<TalentNode, List<TalentNode>> getTargets = (source) =>
            {
                var targets = Graph.OutEdges(source).ToList();
                if (!targets.HasData())
                {
                    return null;
                }

                List<TalentNode> re = new List<TalentNode>();

                foreach (var item in targets)
                {
                    re.Add(item.Target);
                }

                return re;
            };

            Func<TalentNode, List<TalentNode>> getSources = (target) =>
            {
                var targets = Graph.InEdges(target).ToList();
                if (!targets.HasData())
                {
                    return null;
                }

                List<TalentNode> re = new List<TalentNode>();

                foreach (var item in targets)
                {
                    re.Add(item.Source);
                }

                return re;
            };

            // The first vertex flagged IsStart seeds the search; without one, an error is logged
            // and nothing is learned.
            TalentNode startNode = Graph.Vertices.Where(node => node.IsStart).FirstOrDefault();

            if (startNode == null)
            {
                Logger.LogError($"{character.Id}的{type}感悟樹找不到起點");
                return;
            }

            // Breadth-first search from the start node over both outgoing and incoming edges, so
            // it can reach nodes on other branches. The first node autoAction accepts ends the
            // call, so each call learns at most one node plus its OpenNextId node. Example: start
            // already learned, returns false, its neighbours are queued, and the first unlearned
            // neighbour is learned.
            System.Collections.Generic.List<string> searchedNode = new System.Collections.Generic.List<string>();
            Queue<TalentNode> qu = new Queue<TalentNode>();
            qu.Enqueue(startNode);
            bool isSuccse = false;
            while (!isSuccse)
            {
                // An empty queue means every reachable node is already learned; this is logged as
                // an error and nothing changes.
                if (qu.Count <= 0)
                {
                    Logger.LogError($"{character.Id}找不到下一個感悟點了");
                    return;
                }
                TalentNode temp = qu.Dequeue();
                // Ids are recorded only when dequeued, so a node can be queued twice before its
                // first visit; the repeat visit is harmless because autoAction rejects it as
                // already learned.
                searchedNode.Add(temp.Item.Id);

                if (autoAction(temp))
                {
                    isSuccse = true;
                    return;
                }
                if (getTargets(temp) is var targets && targets != null)
                {
                    foreach (var item in targets)
                    {
                        if (!searchedNode.Exists(id => id == item.Item.Id))
                            qu.Enqueue(item);
                    }
                }
                if (getSources(temp) is var sources && sources != null)
                {
                    foreach (var item in sources)
                    {
                        if (!searchedNode.Exists(id => id == item.Item.Id))
                            qu.Enqueue(item);
                    }
                }
            }
        }

        /// <summary>
        /// 目前剩餘的感悟點數
        /// </summary>
        public int NewPoint { get; set; }

        /// <summary>
        /// 學會天賦節點時觸發
        /// </summary>
        [JsonIgnore]
        [MessagePack.IgnoreMember]
        public System.Action<string> TalentLearned;

        /// <summary>
        /// 各屬性的加成
        /// </summary>
        [JsonIgnore]
        [MessagePack.IgnoreMember]
        public EnumDictionary<TalentProperty, int> Values { get; private set; }

        /// <summary>
        /// 已點點陣的節點IDName
        /// </summary>
        public List<string> ClickedNodes { get; set; } = new List<string>();

        /// <summary>
        /// Max is ignored by both serializers and has a private setter, so every instance uses the
        /// cap of 140 set here.
        /// </summary>
        [JsonIgnore]
        [MessagePack.IgnoreMember]
        public int Max { get; private set; } = 140;

        /// <summary>
        /// Values is not serialized either, so each instance, including one produced by
        /// deserialization, starts from the dictionary built here.
        /// </summary>
        public TalentData()
        {
            Values = new EnumDictionary<TalentProperty, int>(true);
        }
    }

    #endregion
}
