using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.FSM.Main;
using Fenratro.FSM.NPC;
using Fenratro.FSM.Player;
using Fenratro.UI;
using Fenratro.Utility.Pool;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

namespace Fenratro.Tests
{
	// Flow scripts, time, NPC behaviour, player control
	public class WorldTests : GameTest
	{
		public WorldTests()
		{
			if (Game.Data.Get<AppearanceItem>(GameConfig.PlayerAppearanceId) == null)
				Game.Data.Add(new AppearanceItem { Id = GameConfig.PlayerAppearanceId, ModelName = "ma00000" });
			// a new process: no instance pooled from the scenes of earlier tests
			typeof(ObjectPoolManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		static int Flag(string name) => Game.Blackboard.GetEntry<int>(name);

		static int Money => Game.PlayData.Player.Data[CharacterProperty.Money].Value;

		// a flow-graph field of a data table row, as FileHelpers reads it
		static BaseFlowGraph Flow(string cell) => (BaseFlowGraph)new BaseFlowGraphConverter().StringToField(cell);

		[Fact]
		public void FlowScriptFromTableStringRunsItsActions()
		{
			MainFsm();
			CreatePlayer();
			HintPrefab();

			Flow("{MultiAction: [{SetBlackboardAction: 3, 2, \"Hero\"}, {SetMoneyAction: 30, 1}, {InventoryAction: 0, \"n0001\", 2}]}").GetValue();
			PlayerLoop.Run(3);
			Assert.Equal(3, Flag("Hero"));
			Assert.Equal(70, Money);
			Assert.Equal(4, Game.PlayData.PlayerInventory.Where(i => i.ItemId == "n0001").Sum(i => i.Count));
			// a malformed cell (unclosed) parses to nothing, not to the cell parsed before it
			Assert.Null(Flow("{SetBlackboardAction: 9, 2, \"my_bad\"").Output);
		}

		[Theory]
		[InlineData("{CheckFlagAction: \"Hero\", 1, 3}", true)]
		[InlineData("{CheckFlagAction: \"Hero\", 0, 3}", false)]
		[InlineData("{CheckInventoryCountAction: \"n0001\", 1, 2}", true)]
		[InlineData("{LogicalNode: 0, [{CheckFlagAction: \"Hero\", 1, 3}, {CheckMoneyAction: 2, 50}]}", false)]
		[InlineData("{LogicalNode: 1, [{CheckFlagAction: \"Hero\", 1, 3}, {CheckMoneyAction: 2, 50}]}", true)]
		public void FlowConditionsFromTableStringsAnswer(string cell, bool expected)
		{
			CreatePlayer();
			Game.Blackboard.SetEntry("Hero", 3);
			Assert.Equal(expected, Flow(cell).GetValue<bool>());
		}

		[Theory]
		[InlineData(2, 1)]
		[InlineData(3, 0)]
		public void TimeFiresHourMinuteEventsAndDueTokens(int dueHours, int fired)
		{
			Game.PlayData.GameWorldTime = new DateTime(2018, 7, 10, 8, 0, 0);
			Game.Time.SetTimeProvider(new TODTimeProvider(new GameObject("Sky").AddComponent<TOD_Sky>()));
			int hours = 0, minutes = 0;
			Game.Time.OnHour += () => hours++;
			Game.Time.OnMinute += () => minutes++;
			Game.Time.Register("due", new SetBlackboardAction { flagName = "Due", value = 1, method = SetFlagAction.Method.Add }, 0, dueHours);
			Game.Time.AddHours(2);
			PlayerLoop.Frame();
			Assert.Equal(new DateTime(2018, 7, 10, 10, 0, 0), Game.PlayData.GameWorldTime);
			Assert.Equal((2, 120), (hours, minutes));
			Assert.Equal(fired, Flag("Due"));
		}

		const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

		// Unity's part: the main state machine in the game, the NPC model and the prefab "FSM/NPCStateMachine.prefab" with its states and transitions
		static NpcObjectComponent Npc(NpcItem item)
		{
			var fsm = MainFsm<InGame>("INGAME");
			typeof(MainStateMachine).GetMethod("ReSetEvent", Any).Invoke(fsm, null);
			Game.Setting.UseMinimap = Game.Setting.UseCompass = Game.Setting.TalkVoiceOpen = false;
			fsm.SendEvent("INGAME");

			Prefab(string.Format(GameConfig.HumanModelPathFormat, "ma00000"), new GameObject("ma00000").AddComponent<Animator>().gameObject);
			var go = Prefab("FSM/NPCStateMachine.prefab", new GameObject("NPCStateMachine"));
			var npc = go.AddComponent<NPCStateMachine>();
			var idle = go.AddComponent<FSM.NPC.Idle>();
			var move = go.AddComponent<FSM.NPC.SchedulerMove>();
			var talk = go.AddComponent<FSM.NPC.Talk>();
			var interrupt = go.AddComponent<Interrupt>();
			foreach (var state in go.GetComponents<NPCState>())
				state.enabled = false;
			npc.startState = idle;
			npc.AddTransition(idle, NPCStateMachine.SCHEDULERMOVE, move);
			npc.AddTransition(move, "FINISHED", idle);
			npc.AddTransition(idle, NPCStateMachine.TALK, talk);
			npc.AddTransition(talk, NPCStateMachine.TALKEND, idle);
			npc.AddTransition(idle, NPCStateMachine.INTERRUPT, interrupt);
			npc.AddTransition(interrupt, "FINISHED", idle);
			npc.AddTransition(interrupt, NPCStateMachine.TALK, talk);

			item.Appearance = new AppearanceItem { Id = "app_" + item.Id, ModelName = "ma00000" };
			Game.Data.Add(item);
			return Game.EntityManager.CreateEntity(EntityType.NPC, item, null, Game.Updater.Frame).GetComponent<NpcObjectComponent>();
		}

		// Unity's part: the scene's camera rig and player object, and the prefab "FSM/PlayerStateMachine" with its states and transitions
		static PlayerStateMachine Player(bool volume = true)
		{
			var camera = CameraRig();
			var profile = new PostProcessProfile();
			profile.settings.Add(new MotionBlur());
			if (volume)
				camera.gameObject.AddComponent<PostProcessVolume>().sharedProfile = profile;
			Player<FSM.Player.Move>(Prefab("FSM/PlayerStateMachine", new GameObject("PlayerStateMachine")), PlayerStateMachine.MOVE);
			PlayerLoop.Run(60);
			return Game.PlayerFSM;
		}

		// without a post-process volume on the camera, the thrust goes without motion blur
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void PlayerInteractsWithNearNpcAndThrustFillsItsBar(bool volume)
		{
			var player = Player(volume);
			// Unity's part: the prefab's thrust runs on water, over the water layer
			Field(player.GetComponent<Thrust>(), "changeGroundLayer", true);
			Field(player, "waterLayer", (LayerMask)LayerMask.GetMask("Water"));
			var bar = (UnityEngine.UI.Image)typeof(UIThrustBar).GetField("foreground", Any).GetValue(Game.UI.Get<UIThrustBar>());
			player.OnMove(Vector2.up);
			player.OnKeyDown(new InputEventArgs { Key = Key.AddSpeed });
			PlayerLoop.Run(50);
			Assert.IsType<FSM.Player.Move>(player.enabledState);
			Assert.InRange(bar.fillAmount, 0.01f, 0.95f);
			player.OnKeyUp(new InputEventArgs { Key = Key.AddSpeed });
			PlayerLoop.Run(5);
			// thrusting again while the bar recovers runs on water too, as from idle
			player.OnKeyDown(new InputEventArgs { Key = Key.AddSpeed });
			PlayerLoop.Run(2);
			Assert.Equal(LayerMask.GetMask("Water"), Field<LayerMask>(player, "groundMask") & LayerMask.GetMask("Water"));
			player.OnKeyUp(new InputEventArgs { Key = Key.AddSpeed });
			PlayerLoop.Run(300);
			Assert.Equal(1f, bar.fillAmount);

			var talk = new NpcTalkItem { Id = "t_near", TalkID = "97", Message = "well met", TalkItemType = NpcTalkItem.eTalkItemType.Dialog };
			Game.Data.Add(talk);
			var npc = Npc(new NpcItem { Id = "npc_near", Name = "near", Position = player.Player.transform.position + Vector3.forward, TalkItem = talk });
			PlayerLoop.Run(100);
			player.OnKeyDown(new InputEventArgs { Key = Key.Confrim });
			Assert.Equal("well met", ((CtrlTalk)Game.UI.Get<UITalk>().Controller).Model.Message);
		}

		[Fact]
		public void ScheduledNpcWalksToItsSchedulePoint()
		{
			Player();
			var talk = new NpcTalkItem { Id = "t_walker", TalkID = "96", Message = "wait", TalkItemType = NpcTalkItem.eTalkItemType.Dialog };
			Game.Data.Add(talk);
			var npc = Npc(new NpcItem { Id = "npc_walker", Name = "walker", Position = new Vector3(1, 0, 1), DefScheduleId = "s_walk", TalkItem = talk });
			// Unity's part: the main machine's transitions while a form is open
			var fsm = Game.FSM;
			var inGame = fsm.enabledState;
			var open = fsm.gameObject.AddComponent<UIOpen>();
			open.enabled = false;
			fsm.AddTransition(inGame, MainStateMachine.UIOPEN, open);
			fsm.AddTransition(open, "FINISHED", inGame);
			PlayerLoop.Run(30);
			// talked to mid-walk: after the talk the walk goes on to the point
			Game.EntityManager.GetComponent<TargetComponent>("npc_walker").ActionList[MouseClickType.NpcTalk].Action();
			PlayerLoop.Run(5);
			Assert.Equal(0, Flag("Arrived"));
			Game.UI.Get<UITalk>().NextTalk();
			PlayerLoop.Run(200);
			Assert.InRange(Vector3.Distance(npc.Object.transform.position, new Vector3(3, 0, 4)), 0f, 0.1f);
			Assert.Equal(1, Flag("Arrived"));
		}

		[Fact]
		public void NpcTalkAndInterruptStatesSwitch()
		{
			Player();
			var talk = new NpcTalkItem { Id = "t_hello", TalkID = "98", Message = "hello", TalkItemType = NpcTalkItem.eTalkItemType.Dialog };
			Game.Data.Add(talk);
			var npc = Npc(new NpcItem { Id = "npc_talker", Name = "talker", Position = new Vector3(1, 0, 1), TalkItem = talk });
			PlayerLoop.Run(5);
			Game.EntityManager.GetComponent<TargetComponent>("npc_talker").ActionList[MouseClickType.NpcTalk].Action();
			Assert.IsType<Interrupt>(npc.FSM.enabledState);
			PlayerLoop.Frame();
			Assert.IsType<FSM.NPC.Talk>(npc.FSM.enabledState);
			Game.UI.Get<UITalk>().NextTalk();
			Assert.IsType<FSM.NPC.Idle>(npc.FSM.enabledState);
			npc.PauseMove();
			Assert.IsType<Interrupt>(npc.FSM.enabledState);
			PlayerLoop.Run(400);
			Assert.IsType<FSM.NPC.Idle>(npc.FSM.enabledState);
		}
	}
}
