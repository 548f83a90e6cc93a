using Fenratro.Data;
using Fenratro.Data.Converter;
using Fenratro.Features;
using Fenratro.Flow;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Battle
{
    /// <summary>
    /// 戰鬥參數
    /// </summary>
    public class BattleConfig
    {
        /// <summary>
        /// 被設定參數之後 Flow System 不可改動
        /// </summary>
        [Filter]
        public string Id { get; set; }

        [DisplayName("手動設定掉落物")]
        public bool IsDropItemManually { get; set; } = false;

        /// <summary>
        /// 是否為奇襲
        /// </summary>
        [Filter]
        public bool IsAmbush { get; set; } = false;

        /// <summary>
        /// 戰鬥範圍 (0 = 無限)
        /// </summary>
        [DisplayName("戰鬥範圍 (0 = 無限)")]
        public float Radius { get; set; } = 50f;

        /// <summary>
        /// 戰鬥發生點
        /// </summary>
        [DisplayName("戰鬥發生點 (目前不用填)")]
        [JsonConverter(typeof(ShortVector3Converter))]
        public Vector3 Position { get; set; }

        /// <summary>
        /// 戰鬥面對方向
        /// </summary>
        [JsonIgnore]
        [DisplayName("戰鬥面向 (不用填)")]
        public Vector3 Forward { get; set; }

        /// <summary>
        /// 可否撤退
        /// </summary>
        [DisplayName("是否可撤退")]
        public bool CanEscape { get; set; } = false;

        /// <summary>
        /// 是否拉周圍 NPC 加入戰鬥
        /// </summary>
        [DisplayName("拉周圍 NPC 加入戰鬥")]
        public bool IncludeAroundUnit { get; set; } = true;

        [DisplayName("我方隊伍類型")]
        public PlayerUnitSettingType PlayerUnitSettingType { get; set; } = PlayerUnitSettingType.Default;

        [DisplayName("我方參戰腳色設定")]
        public List<BattleUnitInfo> PlayerUnitSetting = new List<BattleUnitInfo>();

        /// <summary>
        /// 是否會受到地區影響
        /// </summary>
        [DisplayName("是否指定陣營")]
        public List<Area> AreaLimitation { get; set; } = new List<Area>();

        [DisplayName("參戰腳色設定")]
        public List<BattleUnitInfo> CreateUnitInfo = new List<BattleUnitInfo>();

        /// <summary>
        /// 是否可能受到地區影響
        /// </summary>
        [DisplayName("是否指定陣營協助")]
        public List<Area> AreaAssistance { get; set; } = new List<Area>();

        [DisplayName("預先定義的位置")]
        public Dictionary<string, Vector3> PredefinedPosition { get; set; } = new Dictionary<string, Vector3>();

        #region 戰鬥勝利 / 失敗相關
        /// <summary>
        /// 戰鬥勝利 Movie 編號
        /// </summary>
        [Segment("戰鬥勝利 / 失敗相關")]
        [DisplayName("戰鬥勝利 Movie 編號")]
        public string AfterMovieId { get; set; }

        /// <summary>
        /// 戰鬥失數 Movie 編號
        /// </summary>
        [DisplayName("戰鬥失敗 Movie 編號")]
        public string LoseMovieId { get; set; }

        /// <summary>
        /// 戰鬥失敗後是否繼續進行遊戲
        /// </summary>
        [DisplayName("戰鬥失敗後是否繼續進行遊戲")]
        public bool ContinueGameWhenLose { get; set; } = false;
        #endregion

        /// <summary>
        /// 參與戰鬥的腳色
        /// </summary>
        [JsonIgnore]
        [Filter]
        public List<NpcObjectComponent> Units { get; set; } = new List<NpcObjectComponent>();

        /// <summary>
        /// 背景音樂
        /// </summary>
        [DisplayName("背景音樂 ID")]
        public string BGM { get; set; } = default;

        /// <summary>
        /// 戰鬥事件
        /// </summary>
        [DisplayName("戰鬥事件")]
        public string LuaId { get; set; } = default;

        /// <summary>
        /// 掉落物設定
        /// </summary>
        [DisplayName("掉落物設定")]
        public List<DropItemSetting> DropItemSetting { get; set; } = new List<DropItemSetting>();
    }

    public class BattleUnitInfo
    {
        /// <summary>
        /// 敵方 ID
        /// </summary>
        public string NpcId { get; set; }

        /// <summary>
        /// 是否使用自訂位置
        /// </summary>
        [DisplayName("使用自訂位置")]
        public bool UseCustomPosition { get; set; }

        /// <summary>
        /// 出現位置
        /// 目前自訂位置會使用在 event 中
        /// </summary>
        [JsonConverter(typeof(ShortVector3Converter))]
        [DisplayName("出現位置")]
        public Vector3 Position { get; set; }

        /// <summary>
        /// 陣營
        /// </summary>
        [DisplayName("陣營")]
        public Party UnitParty { get; set; } = Party.Enemy;
    }

    public class DropItemSetting
    {
        /// <summary>
        /// 物品 ID
        /// </summary>
        [DisplayName("物品 ID")]
        public string itemId;

        /// <summary>
        /// 數量
        /// </summary>
        [DisplayName("數量 (不填視為 1 個)")]
        public int count;

        /// <summary>
        /// 機率
        /// </summary>
        [DisplayName("機率 (1 ~ 100，不填 = 100)")]
        public int probability;
    }
}
