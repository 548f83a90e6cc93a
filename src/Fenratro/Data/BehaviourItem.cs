/*
 * Describes one NPC behaviour entry read as a tab-delimited record: hour, description, interaction
 * status, weapon mode, default animation, position, facing, turn flag, schedule ID, talk and
 * appearance IDs, and two flow graphs. Property setters store a value and raise OnPropertyChanged
 * only when it changes. The hidden Clip and Schedule stay unset after parsing and are filled only
 * when OnAfterItemParse runs with a resource provider.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using FileHelpers;
using Fenratro.Flow;
using Fenratro.Resource;
using Fenratro.Utility;
using UnityEngine;

using Logger = Fenratro.Logger;

namespace Fenratro.Data {
	/// <summary>
	/// NPC 行為
	/// </summary>
	[DelimitedRecord("\t")]
	[Description("作息")]
	public class BehaviourItem : Item, IAfterItemParse {
		/// <summary>
		/// NPC 外觀
		/// </summary>
		[FieldHidden]
		[Filter]
		public AppearanceItem Appearance = AppearanceItem.Default;

		/// <summary>
		/// 對話編號
		/// </summary>
		[FieldOrder(30)]
		[LinkTo(nameof(TalkItem))]
		[DisplayName("對話編號")]
		public string TalkID;

		/// <summary>
		/// 外觀編號
		/// </summary>
		[FieldOrder(40)]
		[LinkTo(nameof(Appearance))]
		[DisplayName("外觀編號")]
		public string AppearanceId;

		/// <summary>
		/// 對話 : 資料讀取時會自動連結
		/// </summary>
		[FieldHidden]
		[Filter]
		public NpcTalkItem TalkItem;

		/// <summary>
		/// 行為
		/// </summary>
		[FieldOrder(45)]
		[DisplayName("行為")]
		[FieldConverter(typeof(BaseFlowGraphConverter))]
		public BaseFlowGraph Behaviour;

		/// <summary>
		/// 觸發條件
		/// </summary>
		[FieldConverter(typeof(BaseFlowGraphConverter))]
		[FieldOrder(1000)]
		[DisplayName("條件")]
		public BaseFlowGraph Condition;

		/// <summary>
		/// Backing fields for the properties below; Hour accepts any int, because no range is
		/// checked here.
		/// </summary>
		int hour;
		string desc;
		NpcStatus status;
		TakeWeaponMode weaponMode;
		string animation;

		/// <summary>
		/// 時間
		/// </summary>
		[FieldOrder(5)]
		[DisplayName("時間")]
		public int Hour {
			get => hour;
			set {
				if (hour == value)
					return;
				hour = value;
				OnPropertyChanged(nameof(Hour));
			}
		}

		/// <summary>
		/// 描述
		/// </summary>
		[FieldOrder(10)]
		[DisplayName("敘述")]
		public string Desc {
			get => desc;
			set {
				if (string.Equals(desc, value, StringComparison.Ordinal))
					return;
				desc = value;
				OnPropertyChanged(nameof(Desc));
			}
		}

		/// <summary>
		/// NPC 對應玩家互動狀態
		/// </summary>
		[FieldOrder(12)]
		[FieldConverter(typeof(EnumConverter<NpcStatus>))]
		[DisplayName("互動狀態")]
		public NpcStatus Status {
			get => status;
			set {
				if (status == value)
					return;
				status = value;
				OnPropertyChanged(nameof(Status));
			}
		}

		/// <summary>
		/// 武器裝備方式
		/// </summary>
		[FieldOrder(14)]
		[FieldConverter(typeof(EnumConverter<TakeWeaponMode>))]
		[DisplayName("武器裝備方式")]
		public TakeWeaponMode TakeWeaponMode {
			get => weaponMode;
			set {
				if (weaponMode == value)
					return;
				weaponMode = value;
				OnPropertyChanged(nameof(TakeWeaponMode));
			}
		}

		/// <summary>
		/// 預設動畫
		/// </summary>
		[FieldOrder(15)]
		[DisplayName("預設動畫")]
		public string DefaultAnimation {
			get => animation;
			set {
				if (string.Equals(animation, value, StringComparison.Ordinal))
					return;
				animation = value;
				OnPropertyChanged(nameof(DefaultAnimation));
			}
		}

		Vector3 position;

		/// <summary>
		/// 位置
		/// </summary>
		[FieldOrder(20)]
		[DisplayName("位置")]
		[FieldConverter(typeof(Vector3Converter))]
		public Vector3 Position {
			get => position;
			set {
				if (position == value)
					return;
				position = value;
				OnPropertyChanged(nameof(Position));
			}
		}

		float rot;

		/// <summary>
		/// 旋轉
		/// </summary>
		[FieldOrder(25)]
		[DisplayName("面向")]
		public float Rotation {
			get => rot;
			set {
				// Exact float comparison: any difference, however small, is stored and notified,
				// unlike the approximate Vector3 check in Position.
				if (rot == value)
					return;
				rot = value;
				OnPropertyChanged(nameof(Rotation));
			}
		}

		bool isTurn;

		/// <summary>
		/// 是否要在對話時轉向看玩家
		/// </summary>
		[FieldOrder(28)]
		[DisplayName("對話要不要轉向")]
		public bool IsTurn {
			get => isTurn;
			set {
				if (isTurn == value)
					return;
				isTurn = value;
				OnPropertyChanged(nameof(IsTurn));
			}
		}

		/// <summary>
		/// Backing field of SchedulerId; within this class the name Id refers to this field and
		/// hides any inherited member of that name.
		/// </summary>
		string Id;

		/// <summary>
		/// 室內及小型NPC 走位用，string.empty 表示以前的邏輯
		/// </summary>
		[FieldOrder(35)]
		[DisplayName("行程")]
		public string SchedulerId {
			get => Id;
			set {
				if (string.Equals(Id, value, StringComparison.Ordinal))
					return;
				Id = value;
				OnPropertyChanged(nameof(SchedulerId));
			}
		}

		ScheduleGraph schedule;

		/// <summary>
		/// Hidden from the columns and given a private setter, so it is set only by
		/// OnAfterItemParse; Schedule and Clip setters compare by reference.
		/// </summary>
		[FieldHidden]
		[Filter]
		public ScheduleGraph Schedule {
			get => schedule;
			private set {
				if (ReferenceEquals(schedule, value))
					return;
				schedule = value;
				OnPropertyChanged(nameof(Schedule));
			}
		}

		AnimationClip clip;

		[FieldHidden]
		[Filter]
		public AnimationClip Clip {
			get => clip;
			private set {
				if (ReferenceEquals(clip, value))
					return;
				clip = value;
				OnPropertyChanged(nameof(Clip));
			}
		}

		/// <summary>
		/// 從csv讀取為NpcBehaviour實例完成後，將呼叫該函式。
		/// </summary>
		/// <param name="res">呼叫時將傳入的資源取用介面。</param>
		/// <param name="data">呼叫時將傳入的資料取用介面。</param>
		public void OnAfterItemParse(IResourceProvider res, IDataProvider data) {
			// Builds the clip path from the animation name, e.g. "Idle" gives
			// GameConfig.NpcAnimationPath + "Idle.anim"; an empty name leaves any earlier Clip
			// unchanged.
			if (!string.IsNullOrEmpty(DefaultAnimation)) {
				string path = GameConfig.NpcAnimationPath + DefaultAnimation + ".anim";
				Clip = res.Load<AnimationClip>(path);
			}
			// An empty SchedulerId keeps whatever Schedule already holds; otherwise the graph is
			// rebuilt from the ID's JSON file, so "S01" reads "Config/Schedule/S01.json".
			if (!string.IsNullOrEmpty(SchedulerId)) {
				var json = res.LoadBytes("Config/Schedule/" + SchedulerId + ".json");
				// A missing or empty file clears Schedule and logs an error instead of building a
				// graph; the return skips nothing else, since this is the last step.
				if (json == null || json.Length == 0) {
					Logger.LogError("找不到排程或排程資料為空 " + SchedulerId + " !!");
					Schedule = null;
					return;
				}
				// The bytes are decoded as UTF-8 before ScheduleGraph receives the ID and the JSON
				// text.
				var text = System.Text.Encoding.UTF8.GetString(json);
				Schedule = new ScheduleGraph(SchedulerId, text);
			}
		}
	}
}
