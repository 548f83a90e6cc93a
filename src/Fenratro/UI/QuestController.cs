/*
 * Keeps in-progress, completed and failed quest records built from the model's quest ids, and
 * drives the quest panel and map icons through Action callbacks. LoadQuest rebuilds all three
 * lists. Once RegisterEvents has run, additions and removals on Game.PlayData.Quest's in-progress
 * list keep the in-progress list and map icons in step, and a change to TrackedQuestID raises
 * OnTrackedChanged. UnregisterEvents must detach from the same object. Clicking a cell changes the
 * tracked quest id on the model and updates markers, centring and the tip.
 */
using Fenratro.Data;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.UI
{
	public class QuestController : NotifyPropertyChangedController<QuestData>
	{
		#region implement

		/// <summary>
		/// Returns the backing list itself, so changes by a caller change this controller's state;
		/// any other state gives null.
		/// </summary>
		public List<QuestItem> this[QuestState state]
		{
			get
			{
				if (state == QuestState.InProgress)
				{
					return InprogressList;
				}
				else if (state == QuestState.Completed)
				{
					return CompletedList;
				}
				else if (state == QuestState.Failed)
				{
					return FailedList;
				}
				else
				{
					return null;
				}
			}
		}

		private List<QuestItem> InprogressList = new List<QuestItem>();

		private List<QuestItem> CompletedList = new List<QuestItem>();

		private List<QuestItem> FailedList = new List<QuestItem>();

		#endregion implement

		#region function

		/// <summary>
		/// 添加任務欄位
		/// </summary>
		public Action<int, QuestItem, bool, bool> AddCell;

		/// <summary>
		/// 在被選取
		/// </summary>
		public Action<string> MarkTrackedQuest;

		/// <summary>
		/// 不再被選取
		/// </summary>
		public Action<string> unMarkTrackedQuest;

		public Action<Vector3> iconCenterAlign;

		public Action resetCenter;

		public Action hideTip;

		public Action showTip;

		/// <summary>
		/// 更新任務提示
		/// </summary>
		public Action<string[], List<QuestItem>> UpdateTip;

		public Action<IMapInfoBase, QuestMapIconType> CreateIcon;

		public Action<string> DestroyIcon;

		/// <summary>
		/// 正在追蹤的任務改變時
		/// </summary>
		public Action OnTrackedChanged;

		/// <summary>
		/// Lists are filled immediately, so the panel can read them before any event arrives.
		/// </summary>
		public QuestController(QuestData model) : base(model, null)
		{
			LoadQuest();
		}

		/// <summary>
		/// 載入
		/// </summary>
		public void LoadQuest()
		{
			// Clearing first lets LoadQuest be called again without duplicating entries.
			InprogressList.Clear();
			CompletedList.Clear();
			FailedList.Clear();

			foreach (string id in Model[QuestState.InProgress])
			{
				QuestItem item = Game.Data.Get<QuestItem>(id);
				InprogressList.Add(item);
			}

			foreach (string id in Model[QuestState.Completed])
			{
				QuestItem item = Game.Data.Get<QuestItem>(id);
				CompletedList.Add(item);
			}
			foreach (string id in Model[QuestState.Failed])
			{
				QuestItem item = Game.Data.Get<QuestItem>(id);
				FailedList.Add(item);
			}
		}

		/// <summary>
		/// 添加事件註冊
		/// </summary>
		public void RegisterEvents()
		{
			//每當任務列表被改變的時候，呼叫OnQuestAdded/OnQuestRemove
			Game.PlayData.Quest.InProgressQuest.ItemAdded += OnQuestAdded;
			// Handlers attach to Game.PlayData.Quest, not to Model, so only changes on that object
			// reach them.
			Game.PlayData.Quest.InProgressQuest.ItemRemoved += OnQuestRemove;
			//每當追蹤任務改變的時候
			Game.PlayData.Quest.PropertyChanged += Quest_PropertyChanged;
		}

		/// <summary>
		/// 删除事件註冊
		/// </summary>
		public void UnregisterEvents()
		{
			//每當任務列表被改變的時候，呼叫OnQuestAdded/OnQuestRemove
			Game.PlayData.Quest.InProgressQuest.ItemAdded -= OnQuestAdded;
			Game.PlayData.Quest.InProgressQuest.ItemRemoved -= OnQuestRemove;
			//每當追蹤任務改變的時候
			Game.PlayData.Quest.PropertyChanged -= Quest_PropertyChanged;
		}

		private void Quest_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only a change to TrackedQuestID coming from a QuestData sender raises
			// OnTrackedChanged.
			if (sender is QuestData && e.PropertyName.Equals("TrackedQuestID"))
			{
				OnTrackedChanged?.Invoke();
			}
		}

		/// <summary>
		/// Each new id is added to the in-progress list. A map icon is created only for a quest
		/// with a non-zero position, and a main quest that has side quests gets no icon here.
		/// </summary>
		private void OnQuestAdded(object sender, EventBasedList<string>.ItemChangeEventArgs e)
		{
			foreach (string questId in e.Items)
			{
				QuestItem item = Game.Data.Get<QuestItem>(questId);
				this[QuestState.InProgress].Add(item);
				//如果是主線任務
				if (item.Type == QuestType.Main)
				{
					//如果主線任務沒有支線任務&&座標不是0 (沒座標的任務不需顯示)
					if (item.SideQuests == null || item.SideQuests.Count <= 0)
					{
						if (item.Position != Vector3.zero)
						{
							CreateIcon?.Invoke(item, QuestMapIconType.Quest);
						}
					}
					else //如果是主線任務有支線任務，就先不新增地圖上icon
					{
						continue;
					}
				}
				else //非主線的類型任務，只要不是0就加圖
				{
					if (item.Position != Vector3.zero)
					{
						CreateIcon.Invoke(item, QuestMapIconType.Quest);
					}
				}
			}
		}

		/// <summary>
		/// Removes the quest and requests icon removal for it and, if it is a main quest, for each
		/// of its side quests, whether or not an icon was created.
		/// </summary>
		private void OnQuestRemove(object sender, EventBasedList<string>.ItemChangeEventArgs e)
		{
			foreach (string questId in e.Items)
			{
				QuestItem item = Game.Data.Get<QuestItem>(questId);
				this[QuestState.InProgress].Remove(item);

				if (item.Type == QuestType.Main)
				{
					if (item.SideQuests != null && item.SideQuests.Count > 0)
					{
						foreach (QuestItem sideItem in item.SideQuests)
						{
							DestroyIcon?.Invoke(sideItem.Id);
						}
					}
				}
				DestroyIcon?.Invoke(questId);
			}
		}

		/// <summary>
		/// 添加控件
		/// </summary>
		/// <param name="idx"></param> 0. 進行中 1. 完成 2. 失敗
		public void AddCells(int idx)
		{
			// 0 is in progress, 1 completed and 2 failed; only top-level quests (no Parent) get a
			// cell, and other values add nothing.
			if (idx == 0)
			{
				foreach (QuestItem item in InprogressList)
				{
					//沒有其parent
					if (item.Parent == null)
					{
						bool isTracked = this.Model.TrackedQuestID == item.Id;
						bool isNewQuest = this.IsNewQuest(item.Id);
						AddCell?.Invoke(idx, item, isTracked, isNewQuest);
					}
				}
			}
			if (idx == 1)
			{
				foreach (QuestItem item in CompletedList)
				{
					if (item.Parent == null)
					{
						bool isTracked = this.Model.TrackedQuestID == item.Id;
						bool isNewQuest = this.IsNewQuest(item.Id);
						AddCell?.Invoke(idx, item, isTracked, isNewQuest);
					}
				}
			}
			if (idx == 2)
			{
				foreach (QuestItem item in FailedList)
				{
					if (item.Parent == null)
					{
						bool isTracked = this.Model.TrackedQuestID == item.Id;
						bool isNewQuest = this.IsNewQuest(item.Id);
						AddCell?.Invoke(idx, item, isTracked, isNewQuest);
					}
				}
			}
		}

		/// <summary>
		/// 當滑鼠滑過任務欄位
		/// </summary>
		/// <param name="item"></param>
		public void OnCellEnter(QuestItem item)
		{
			string des = "";
			// A stored message index selects which side quest's description is shown; otherwise
			// the quest's own description is used.
			if (Model.QuestCurrentMessage.ContainsKey(item.Id))
			{
				des = item.SideQuests[Model.QuestCurrentMessage[item.Id]]?.Desc;
			}
			else
			{
				des = item.Desc;
			}

			string header = string.Empty;
			header = item.Name;

			string[] str = { header, des };
			UpdateTip?.Invoke(str, item.SideQuests);
		}

		public void OnCellClick(QuestItem item)
		{
			// A null item only hides the tip; a quest that is not in progress only shows it.
			if (item != null)
			{
				//打點只是追蹤，所以可以追蹤父任務跟子任務
				if (item.CurrentType != QuestState.InProgress)
				{ //不是主線任務被點到不會有反應
					showTip?.Invoke();
					return;
				}

				// Clicking the quest already tracked only re-centres the map.
				if (Model.TrackedQuestID == item.Id)
				{ //被點到自己已追蹤的任務
					CenterAlignItem(item);
					showTip?.Invoke();
					return;
				}

				// The previous marker is removed before the id changes, so only one quest is
				// marked at a time.
				if (Model.TrackedQuestID != null && Model.TrackedQuestID != "")
				{
					unMarkTrackedQuest?.Invoke(Model.TrackedQuestID);
				}
				Model.TrackedQuestID = item.Id;

				// Centring is skipped when the clicked quest's own position is zero, even if a
				// side quest has a position.
				if (item.Position != Vector3.zero)
				{
					CenterAlignItem(item);
				}
				MarkTrackedQuest?.Invoke(item.Id);
				resetCenter?.Invoke();
				showTip?.Invoke();
				Logger.Log("開始追蹤任務：" + item.Id + " - " + item.Name);
			}
			else
			{
				hideTip?.Invoke();
			}
		}

		/// <summary>
		/// 把地圖快捷操作icon置中
		/// </summary>
		/// <param name="item"></param>
		private void CenterAlignItem(QuestItem item)
		{
			// Does nothing when the map quest icon setting is off.
			if (!Game.Setting.MapQuestIcon)
			{
				return;
			}
			if (item.SideQuests == null || item.SideQuests.Count <= 0)//無支線
			{
				if (item.Position == Vector3.zero)//座標為0就不置中
				{
					return;
				}
				iconCenterAlign?.Invoke(item.Position);
			}
			else
			{
				//直接讀進行中任務
				foreach (QuestItem s in item.SideQuests)
				{
					if (s.CurrentType == QuestState.InProgress)
					{
						if (s.Position == Vector3.zero)//座標為0就不置中
						{
							return;
						}
						iconCenterAlign?.Invoke(s.Position);
						break;
					}
				}
			}
		}

		/// <summary>
		/// 有無接下支線任務
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public bool IsSubQuestAccept(QuestItem item)
		{
			// Matches by Id among in-progress quests only.
			return InprogressList.Find(x => x.Id == item.Id) != null;
		}

		/// <summary>
		/// 取得主線任務的編號，編號與頁面順序相同
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public string GetParentId(string id)
		{
			// Returns the parent's id for a side quest, the quest's own id for a top-level quest,
			// and null when the id is not in progress.
			string tempId = null;
			foreach (QuestItem questItem in this[QuestState.InProgress])
			{
				if (questItem.Id == id)
				{
					tempId = questItem.Parent != null ? questItem.Parent.Id : questItem.Id;
					break;
				}
			}
			return tempId;
		}

		/// <summary>
		/// 是否為正在追蹤的任務
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public bool IsQuestTracked(string id)
		{
			return Model.TrackedQuestID == id;
		}

		public string TrackedQuestID { get { return Model.TrackedQuestID; } }

		/// <summary>
		/// True when the id is in the model's list of newly accepted quests.
		/// </summary>
		private bool IsNewQuest(string id)
		{
			return this.Model.NewAcceptQuest.Exists(qid => qid == id);
		}

		#endregion function
	}
}
