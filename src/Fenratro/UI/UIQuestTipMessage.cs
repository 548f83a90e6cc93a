/*
 * Shows quest events one at a time as panels that slide in, each with a sound. SendMessage reports
 * side-quest events as events of their parent quest and adds them to a queue. OnStart takes a
 * message only while animateFinished is set, makes a copy of the Panel template and pushes the
 * older panels up. Each panel's callNext event lets the next message start, and its onAnimationEnd
 * event removes that panel, closing the form once none remain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Fenratro.Data;
using Fenratro.Events;
using Fenratro.UI;
using Fenratro.Audio;

namespace Fenratro.UI
{
	public class UIQuestTipMessage : UIForm
	{
		[SerializeField]
		private WgQuestTipMessagePanel Panel;
		[SerializeField]
		private float SlideInTime = 0.5f;
		[SerializeField]
		private float EffectTime = 0.25f;
		[SerializeField]
		private float delayTime = 2f;

		private Queue<UIQuestMessageArgs> questQueue;
		private float startPositionX;
		private float endPositionX;
		private List<WgQuestTipMessagePanel> panels = new List<WgQuestTipMessagePanel>();

		private bool animateFinished;
		private StringTableController stringTableController;

		protected override void Awake()
		{
			base.Awake();

			stringTableController = new StringTableController();

			questQueue = new Queue<UIQuestMessageArgs>();
			endPositionX = 0;
			// Panels start one panel width left of the end position 0, so they slide in from fully
			// off the left edge; a width of 300 gives a start of -300.
			startPositionX = endPositionX - Panel.GetComponent<RectTransform>().rect.width;
			animateFinished = true;
		}

		public void SendMessage(UIQuestMessageArgs args)
		{
			// 主線任務
			if (args.Quest.Type == QuestType.Main && args.Quest.SideQuests == null)
			{
				questQueue.Enqueue(args);
				OnStart();
				return;
			}

			// 支線任務
			if (args.Quest.Type == QuestType.Side)
			{
				var p = args.Quest.Parent;
				// Accepting the first side quest shows as Accept and accepting any later one as
				// Update. A finish shows only for the last side quest, so with three side quests,
				// finishing index 1 returns without queuing anything.
				var index = p.SideQuests.FindIndex(x => x.Id == args.Quest.Id);
				var lastIndex = p.SideQuests.Count - 1;
				var msg = new UIQuestMessageArgs()
				{
					Quest = p
				};
				switch (args.Type)
				{
					case QuestEventType.Accept:
						if (index == 0)
						{
							msg.Type = QuestEventType.Accept;
						}
						else
						{
							msg.Type = QuestEventType.Update;
						}

						break;
					case QuestEventType.Finish:
						if (index == lastIndex)
						{
							msg.Type = QuestEventType.Finish;
						}
						else
						{
							return;
						}
						break;
					default:
						msg.Type = args.Type;
						break;
				}
				questQueue.Enqueue(msg);
				OnStart();
			}
		}

		private void OnStart()
		{
			// This flag lets only one panel start at a time; later messages wait in the queue
			// until callNextQueue clears it.
			if (!animateFinished) { return; }
			if (questQueue.Count <= 0) { return; }

			animateFinished = false;

			var obj = questQueue.Dequeue();
			if (obj == null) { return; }

			var panel = Instantiate(Panel, transform);

			panel.SetData(obj.Quest.Name, GetEventTypeName(obj.Type));
			panel.SetAnimationParameters(startPositionX, endPositionX, SlideInTime, EffectTime, delayTime);


			panel.callNext += callNextQueue;
			panel.onAnimationEnd += OnEnd;

			DoAnimation(panel);

			string eventName = string.Empty;
			switch (obj.Type)
			{
				case QuestEventType.Accept:
					eventName = "QuestStart";
					break;
				case QuestEventType.Update:
					eventName = "QuestUpdate";
					break;
				case QuestEventType.Finish:
					eventName = "QuestComplete";
					break;
				default:
					eventName = "QuestStart";
					break;
			}

			new SoundEffect(eventName).PlayOnce();
		}

		public void DoAnimation(WgQuestTipMessagePanel panel)
		{
			// The existing panels move up before the new panel is added, so the new panel is not
			// shifted with them.
			if (panels.Count > 0)
			{
				foreach (var p in panels)
				{
					p.MoveUp();
				}
			}

			panels.Add(panel);

			panel.SetPosition(startPositionX);

			panel.SetActive(true);
			panel.DoAnimation();
		}

		private void OnEnd(WgQuestTipMessagePanel panel)
		{
			panels.Remove(panel);
			Destroy(panel);

			if (panels.Count <= 0)
			{
				Close();
			}
		}

		private void callNextQueue()
		{
			// The flag is cleared even when the queue is empty, so the next SendMessage starts at
			// once.
			animateFinished = true;
			if (questQueue.Count <= 0)
			{
				return;
			}
			
			OnStart();
		}

		/// <summary>
		/// Each event type maps to a string table key, and any type not listed gets an empty label.
		/// </summary>
		private string GetEventTypeName(QuestEventType type)
		{
			switch (type)
			{
				// 接受/開始
				case QuestEventType.Accept:
					return stringTableController.GetValue("QuestEventType000");
				// 放棄
				case QuestEventType.GiveUp:
					return stringTableController.GetValue("QuestEventType001");
				// 完成
				case QuestEventType.Finish:
					return stringTableController.GetValue("QuestEventType002");
				// 失敗
				case QuestEventType.Failed:
					return stringTableController.GetValue("QuestEventType003");
				// 更新
				case QuestEventType.Update:
					return stringTableController.GetValue("QuestEventType004");
				default:
					return string.Empty;
			}
		}
	}
}
