using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Flow;
using Fenratro.FSM.Main;
using Fenratro.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Fenratro.Tests
{
	// Dialogue, quests, map, hints, hearsay, party
	public class StoryTests : GameTest
	{
		public StoryTests()
		{
			MainFsm();
			PlayerPrefab();
			CreatePlayer();
		}

		static BaseFlowGraph Flag(string name, int value) => new BaseFlowGraph { Output = new SetBlackboardAction { flagName = name, value = value, method = SetFlagAction.Method.Assign } };

		static NpcTalkItem Talk(string id, string message, NpcTalkItem.eTalkItemType type = NpcTalkItem.eTalkItemType.Dialog)
		{
			var item = new NpcTalkItem { Id = id, TalkID = "0", Message = message, TalkItemType = type };
			Game.Data.Add(item);
			return item;
		}

		[Fact]
		public void DialogueWalksToTheChosenOptionAndRunsItsAction()
		{
			var start = Talk("t1", "hello");
			var ask = start.NextDialog = Talk("t2", "which?", NpcTalkItem.eTalkItemType.Option);
			var yes = Talk("t3", "yes");
			var no = Talk("t4", "no");
			yes.Action = Flag("said_yes", 1);
			no.Action = Flag("said_no", 1);
			ask.ButtonList = new List<NpcTalkItem> { yes, no };
			bool ended = false;
			Game.Setting.TalkVoiceOpen = false;

			Game.Event.Send(new TalkEventArgs { TalkItem = start, CallBack = () => ended = true }, false);
			var ui = Game.UI.Get<UITalk>();
			var ctrl = (CtrlTalk)ui.Controller;
			// Unity's part: the prefab's two option buttons
			var buttons = new List<WgTalkButton>();
			for (int i = 0; i < 2; i++)
			{
				var button = new GameObject("Option").AddComponent<WgTalkButton>();
				button.transform.SetParent(Field<GameObject>(ui, "buttonParent").transform);
				Field(button, "text", new GameObject("Text").AddComponent<Text>());
				Field(button, "backGround", button.gameObject.AddComponent<Image>());
				buttons.Add(button);
			}
			Field(ui, "buttonList", buttons);
			typeof(UIForm).GetMethod("SetInput", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, new[] { typeof(int), typeof(GameInput.UIInputSelectable) })
				.Invoke(ui, new object[] { 2, Field<GameObject>(ui, "buttonParent").AddComponent<GameInput.UIInputSelectable>() });
			Assert.Equal("hello", ctrl.Model.Message);
			ui.NextTalk();
			Assert.Equal("which?", ctrl.Model.Message);
			ui.NextTalk();
			Assert.Equal("yes", Field<Text>(buttons[0], "text").text);
			buttons[0].Confrim.DownEvent.Invoke();

			Assert.Equal(1, Game.Blackboard.GetEntry<int>("said_yes"));
			Assert.Null(Game.Blackboard.GetEntry("said_no"));
			Assert.Contains("t3", Game.PlayData.SelectedTalk);
			Assert.True(ended);
			Assert.Null(Game.UI.Get<UITalk>());
		}

		[Fact]
		public void HintsQueueTheirMessages()
		{
			var rows = HintPrefab(2);
			Game.Event.Send(new HintEventArgs { Type = HintType.GetInventory, StringName = "金創藥", Value = "2" }, false);
			Game.Event.Send(new HintEventArgs { Type = HintType.TeammmateJoin, StringName = "阿牛" }, false);
			Assert.Equal("獲得 金創藥 x2", rows[0].GetChild(1).GetComponent<Text>().text);
			Assert.Empty(rows[1].GetChild(1).GetComponent<Text>().text);
			UnityEngine.PlayerLoop.Run(100);
			Assert.Equal("阿牛 加入隊伍", rows[1].GetChild(1).GetComponent<Text>().text);
		}

		[Theory]
		[InlineData(1, "welcome")]
		[InlineData(0, "go away")]
		public void DialogueTakesTheFalseBranchWhenItsConditionFails(int flag, string shown)
		{
			Game.Blackboard.SetEntry("friend", flag);
			var talk = Talk("c1", "welcome");
			talk.Condition = new BaseFlowGraph { Output = new CheckFlagAction { flagName = "friend", op = Operator.Equal, value = 1 } };
			talk.NextFalseDialog = Talk("c2", "go away");
			Game.Setting.TalkVoiceOpen = false;
			Game.Event.Send(new TalkEventArgs { TalkItem = talk }, false);
			Assert.Equal(shown, ((CtrlTalk)Game.UI.Get<UITalk>().Controller).Model.Message);
		}

		QuestHandler quests;

		// as Loading registers it on leaving (the router holds listeners weakly)
		void ListenToQuests() => Game.Event.AddListener<QuestEventArgs>(quests = new QuestHandler());

		static void Quest(string id, QuestEventType type) => new GivenQuestAction { questId = id, type = type }.GetValue();

		// a main quest with one side quest that needs three n0001 (the player starts with two); finishing sets a flag
		QuestItem MainQuest()
		{
			ListenToQuests();
			var main = new QuestItem { Id = "q1", Name = "尋藥", Type = QuestType.Main, SideQuestId = "q1_1", CompleteAction = Flag("q1_done", 1), NeedInventory = new Dictionary<string, int>() };
			var side = new QuestItem { Id = "q1_1", Name = "採藥", Type = QuestType.Side, NeedInventory = new Dictionary<string, int> { ["n0001"] = 3 } };
			main.SideQuests = new List<QuestItem> { side };
			main.AcceptAction = new BaseFlowGraph { Output = new GivenQuestAction { questId = "q1_1", type = QuestEventType.Accept } };
			main.OnAfterItemParse(Game.Resource, Game.Data);
			Game.Data.Add(main);
			Game.Data.Add(side);
			return main;
		}

		[Fact]
		public void QuestAcceptedProgressedAndFinishedOnce()
		{
			var quest = Game.PlayData.Quest;
			MainQuest();
			// Unity's part: the quest tracker's prefab, its side quest cell holding an item need cell
			Fill(Field<WgTrackedQuestNeedCell>(Field<WgTrackedQuestCell>(Field<WgTrackedQuestList>(FormPrefab<UITrackedQuest>(), "wgList"), "cellPrefab"), "cellPrefab"));
			// in the game, InGame has opened the quest tracker before any quest
			var fsm = MainFsm<InGame>("INGAME");
			typeof(MainStateMachine).GetMethod("ReSetEvent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(fsm, null);
			Game.Setting.UseMinimap = Game.Setting.UseCompass = false;
			fsm.SendEvent("INGAME");
			UnityEngine.PlayerLoop.Frame();
			var tracked = Field<Text>(Field<WgTrackedQuestTab>(Game.UI.Get<UITrackedQuest>(), "wgTab"), "titleText");
			Quest("q1", QuestEventType.Accept);
			Assert.Equal(new[] { "q1", "q1_1" }, quest.InProgressQuest.ToArray());
			Assert.Equal("q1", quest.TrackedQuestID);
			Assert.Equal("尋藥", tracked.text);
			var tip = Game.UI.Get<UIQuestTipMessage>().GetComponentsInChildren<Text>(true);
			Assert.Contains(tip, t => t.text == "尋藥");
			Assert.Contains(tip, t => t.text == "任務開始");
			// the tip has slid in (0.5 s) and stays for its delay (2 s): a later message still shows
			UnityEngine.PlayerLoop.Run(20);

			HintPrefab(2);
			new InventoryAction { inventoryId = "n0001", count = 1, state = SetFlagAction.Method.Sub }.GetValue();
			new InventoryAction { inventoryId = "n0001", count = 1 }.GetValue();
			UnityEngine.PlayerLoop.Run(3);
			Assert.Contains("q1_1", quest.InProgressQuest);
			new InventoryAction { inventoryId = "n0001", count = 1 }.GetValue();
			UnityEngine.PlayerLoop.Run(3);
			Assert.Equal(new[] { "q1_1", "q1" }, quest.CompletedQuest.ToArray());
			Assert.Empty(quest.InProgressQuest);
			Assert.Equal(string.Empty, quest.TrackedQuestID);
			Assert.Contains(Game.UI.Get<UIQuestTipMessage>().GetComponentsInChildren<Text>(true), t => t.text == "任務完成");

			Quest("q1", QuestEventType.Finish);
			Assert.Equal(2, quest.CompletedQuest.Count);
			Assert.Equal(1, Game.Blackboard.GetEntry<int>("q1_done"));
			UnityEngine.PlayerLoop.Run(30);
		}

		[Fact]
		public void GivingUpAQuestFailsIt()
		{
			MainQuest();
			Quest("q1", QuestEventType.Accept);
			Quest("q1", QuestEventType.GiveUp);
			Assert.Equal(new[] { "q1" }, Game.PlayData.Quest.FailQuest.ToArray());
			Assert.DoesNotContain("q1", Game.PlayData.Quest.InProgressQuest);
		}

		// quest rows read from their table, as the game loads it
		void QuestTable(string rows)
		{
			ListenToQuests();
			File.WriteAllText(Path.Combine(Folder("Quests"), "QuestItem.txt"), "Id\tName\tType\tSideQuestId\n" + rows);
			Game.Data.Reset<QuestItem>(Game.Resource, "Quests/");
		}

		[Fact]
		public void AMainQuestWithoutSideQuestsIsAcceptedWhole()
		{
			QuestTable("q4\t尋人\tMain\t\n");
			Quest("q4", QuestEventType.Accept);
			Assert.Equal(new[] { "q4" }, Game.PlayData.Quest.InProgressQuest.ToArray());
			Assert.Equal("q4", Game.PlayData.Quest.TrackedQuestID);
		}

		// the first side quest's SideQuestId names the next one
		[Fact]
		public void TheTrackerListsEachSideQuestOfTheTrackedQuest()
		{
			QuestTable("q3\t護送\tMain\tq3_1,q3_2\nq3_1\t上路\tSide\tq3_2\nq3_2\t過關\tSide\t\n");
			Quest("q3", QuestEventType.Accept);
			Quest("q3_1", QuestEventType.Accept);
			var tracker = new TrackedQuestController();
			var cells = new List<string>();
			tracker.createSideQuest += (quest, needs) => cells.Add(quest.Id);
			tracker.Initialize();
			tracker.RegisterEvents();
			Quest("q3_2", QuestEventType.Accept);
			tracker.UnregisterEvents();
			Assert.Equal(new[] { "q3_1", "q3_2" }, cells);
		}

		// a morning hearsay of half a day (until 20:00) told by talk "h_talk", under the flag rumour_ok; the clock then runs from the new game's 7:00 to 8:00
		static HearsayData HearsayAtEight(int flag)
		{
			Game.Blackboard.SetEntry("rumour_ok", flag);
			var condition = new CheckFlagAction { flagName = "rumour_ok", op = Operator.Equal, value = 1 };
			Game.Data.Add(new HearsayEventItem { Id = "h1", TriggerType = HearsayTriggerType.OnMorning, TriggerRate = 100, EventDuring = 0.5f, TalkItem = Talk("h_talk", "聽說了嗎"), FinishedAction = Flag("h1_over", 1), EventCondition = new BaseFlowGraph { Output = condition } });
			var handler = new HearsayEventHandler(Game.Event, Game.Data, Game.Time, Game.PlayData, Game.PlayData.Hearsay);
			handler.RegisterTimeEvent(true);
			Game.Event.AddListener<HearsayEventArgs>(handler);
			Game.Time.SetTimeProvider(new Features.TODTimeProvider(new GameObject("Sky").AddComponent<TOD_Sky>()));
			Game.Time.AddHours(1);
			return Game.PlayData.Hearsay;
		}

		[Theory]
		[InlineData(1, 1)]
		[InlineData(0, 0)]
		public void HearsayHappensAtEightWhenItsConditionHolds(int flag, int happened)
		{
			var hearsay = HearsayAtEight(flag);
			Assert.Equal(happened, hearsay.InprogressHearsay.Count(h => h.EventId == "h1"));
			Assert.Equal(happened, hearsay.InquiryHearsay.Count);
		}

		[Fact]
		public void InquiringHearsayTellsItOnce()
		{
			var hearsay = HearsayAtEight(1);
			Game.Setting.TalkVoiceOpen = false;
			new InquireHearsayAction { entityId = GameConfig.PlayerTag }.GetValue();
			UnityEngine.PlayerLoop.Frame();
			var ui = Game.UI.Get<UITalk>();
			Assert.Equal("聽說了嗎", ((CtrlTalk)ui.Controller).Model.Message);
			ui.NextTalk();
			Assert.Empty(hearsay.InquiryHearsay);
			Assert.Single(hearsay.InprogressHearsay);
		}

		[Fact]
		public void HearsayEndsAtItsFinishingTime()
		{
			var hearsay = HearsayAtEight(1);
			Game.Time.AddHours(11);
			Assert.Single(hearsay.InprogressHearsay);
			Game.Time.AddHours(1);
			Assert.Empty(hearsay.InprogressHearsay);
			Assert.Equal("h1", hearsay.CompletedHearsay.Single().EventId);
			Assert.Equal(1, Game.Blackboard.GetEntry<int>("h1_over"));
		}

		// a repeating rumor whose talk is told by "Rumor": told by an NPC, then by the player, each time by its own teller
		[Fact]
		public void ARepeatingRumorIsToldByEachOfItsTellers()
		{
			Game.Data.Add(new RumorItem { Id = "r1", IsRepeating = true, TalkItem = Talk("r_talk", "聽說山上有虎") });
			Game.Data.Get<NpcTalkItem>("r_talk").TalkID = "Rumor";
			var npc = new NpcItem { Id = "npc_teller", Name = "阿牛", CharacterId = "Story_Friend", CharacterItem = Game.Data.Get<CharacterPropertyItem>("Story_Friend") };
			Game.EntityManager.CreateEntity(Features.EntityType.NPC, npc, null, Game.Updater.Frame);
			Game.Setting.TalkVoiceOpen = false;

			new RumorAction { entityId = "npc_teller" }.GetValue();
			UnityEngine.PlayerLoop.Frame();
			var ui = Game.UI.Get<UITalk>();
			Assert.Equal("npc_teller", ((CtrlTalk)ui.Controller).Model.TalkID);
			ui.NextTalk();
			new RumorAction { entityId = GameConfig.PlayerTag }.GetValue();
			UnityEngine.PlayerLoop.Frame();
			Assert.Equal("0", ((CtrlTalk)Game.UI.Get<UITalk>().Controller).Model.TalkID);
		}

		[Fact]
		public void TeammateJoinsWithItemsAndLeaves()
		{
			HintPrefab(2);
			var npc = new NpcItem { Id = "npc_friend", Name = "阿牛", CharacterId = "Story_Friend", CharacterItem = Game.Data.Get<CharacterPropertyItem>("Story_Friend") };
			Game.EntityManager.CreateEntity(Features.EntityType.NPC, npc, null, Game.Updater.Frame);
			var friend = Game.EntityManager.GetComponent<CharacterData>("npc_friend");
			int before = Game.PlayData.PlayerInventory.CheckCount(Game.PlayData.PlayerInventory.FindAll(i => i.ItemId == "n0001"));

			new TeammateAction { NpcId = "npc_friend", method = SetFlagAction.Method.Add }.GetValue();
			Assert.True(Game.Teammates.ContainsCharacterId("Story_Friend"));
			Assert.Empty(friend.Inventory);
			Assert.Equal(before + 3, Game.PlayData.PlayerInventory.CheckCount(Game.PlayData.PlayerInventory.FindAll(i => i.ItemId == "n0001")));
			Assert.Equal(AddTeammateResult.AlreadyExists, Game.Teammates.AddByEntityID("npc_friend"));

			new TeammateAction { NpcId = "npc_friend", method = SetFlagAction.Method.Sub }.GetValue();
			Assert.Equal(0, Game.Teammates.GetCount());
			UnityEngine.PlayerLoop.Run(30);
		}

		[Fact]
		public void MapListsVisitedAreasAndUnlockedTeleportersAndTeleports()
		{
			Game.Data.Add(new AreaItem { Id = "ar_visited", Name = "村口" });
			Game.Data.Add(new AreaItem { Id = "ar_unknown", Name = "深山" });
			Game.Data.Add(new TeleporterItem { Id = "tp_ferry", Name = "渡口", Position = new Vector3(10, 0, 20) });
			Game.Data.Add(new TeleporterItem { Id = "tp_locked", Name = "山門" });
			new UnlockArea { areaId = "ar_visited" }.GetValue();
			new UnlockTeleporter { id = "tp_ferry" }.GetValue();
			// Unity's part: the main machine's transitions on TELEPORTER and back on TELEPORTER_END
			var fsm = MainFsm<Teleporter>(MainStateMachine.TELEPORTER);
			var start = fsm.enabledState;
			var teleport = fsm.GetComponent<Teleporter>();
			fsm.AddTransition(teleport, MainStateMachine.TELEPORTER_END, start);

			var map = new MapController();
			Assert.Contains(map.GetAreas, a => a.Id == "ar_visited");
			Assert.DoesNotContain(map.GetAreas, a => a.Id == "ar_unknown");
			Assert.Equal(new[] { "tp_ferry" }, map.GetTeleporters.Select(t => t.Id));
			map.Transfer("山門");
			Assert.NotSame(teleport, fsm.enabledState);
			map.Transfer("渡口");
			Assert.Same(teleport, fsm.enabledState);
			Until(() => fsm.enabledState == start);
			Assert.Equal(new Vector3(10, 1, 20), Game.PlayerFSM.Player.transform.position);
		}

		[Fact]
		public void CompassShowsTheTrackedQuest()
		{
			ListenToQuests();
			Game.Data.Add(new QuestItem { Id = "q2", Name = "送信", Type = QuestType.Main, SideQuestId = "", Position = new Vector3(0, 0, 50) });
			Quest("q2", QuestEventType.Accept);
			var icons = new List<string>();
			var bar = new GameObject("Bar").AddComponent<RectTransform>().gameObject;
			var compass = new CompassController(new GameObject("Camera").transform, bar, new StringTableController());
			compass.createIconEvent += (type, id, name, position) => icons.Add(type + " " + id);
			compass.EnterEvent();
			Assert.Contains("Quest q2", icons);
			Assert.Equal("送信", new MapInfo().Quests.Single().Name);
		}
	}
}
