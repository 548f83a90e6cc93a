using System.Linq;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.FSM.Main;
using Fenratro.FSM.Player;
using Fenratro.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Fenratro.Tests
{
	public class PlayerTests : GameTest
	{
		// Game.NewGame's form, driven by its widgets: the intro, the question's option, a typed name, the analysis, the start confirmed
		[Fact]
		public void CreationAnswersSetFlagsAndStatsAndFinishingWritesThePlayer()
		{
			AudioPrefab(new UnityEngine.Audio.AudioMixer());
			// Unity's part: the prefab's intro curve, labelled buttons and inputs, question cell, model viewer and skill property rows
			var prefab = FormPrefab<UICreatePlayer>();
			Field(Field(prefab, "wgBackground"), "enterEffectCurve", new AnimationCurve());
			foreach (var button in prefab.GetComponentsInChildren<WgButton>(true))
				button.gameObject.AddComponent<Text>();
			foreach (var input in prefab.GetComponentsInChildren<InputField>(true))
				input.placeholder = new GameObject("Placeholder").AddComponent<Text>();
			((Component)Field(Field(prefab, "wgInvestigate"), "questCellPrefab")).gameObject.AddComponent<CanvasGroup>();
			var info = Field(prefab, "wgPlayerInfo");
			((GameObject)Field(info, "show3DModelPrefab")).AddComponent<Show3DModel>();
			TipRows((Component)Field(info, "wgProperty"), 12);

			var form = Game.UI.Open<UICreatePlayer>();
			Until(() => (bool)Field(form, "tabToContinue"));
			form.OnKeyDown(new InputEventArgs { Key = Key.Confrim });
			var questions = (Transform)Field(Field(form, "wgInvestigate"), "questPanel");
			Until(() => questions.gameObject.activeInHierarchy);
			PlayerLoop.Run(30); // the question fades in
			var options = ((Transform)Field(questions.GetComponentInChildren<WgCreateQuestionCell>(), "selectionParent")).GetComponentsInChildren<WgButton>();
			Assert.Equal(2, options.Length);
			options[0].Confrim.DownEvent.Invoke();
			var name = (Component)Field(form, "wgInputName");
			Until(() => name.gameObject.activeSelf);
			PlayerLoop.Frame(); // its Start joins its button
			((InputField)Field(name, "surNameField")).text = "張";
			((InputField)Field(name, "nameField")).text = "三";
			((WgButton)Field(name, "btnConfirm")).Confrim.DownEvent.Invoke();
			info = Field(form, "wgPlayerInfo");
			Until(() => ((Component)info).gameObject.activeSelf);
			PlayerLoop.Frame();
			// a row whose name has no text hides itself with its value: the skill rows show with their names
			Assert.Contains(((Component)Field(info, "wgProperty")).GetComponentsInChildren<WgTipCell>(), row => row.Text_1 == "劍法");
			((WgButton)Field(info, "btnStart")).Confrim.DownEvent.Invoke();
			Assert.Equal("確定以張三開始遊戲？", Field<Text>(Game.UI.Get<UICommonDialog>(), "content").text);
			Game.UI.Get<UICommonDialog>().buttonConfirm.Confrim.DownEvent.Invoke();
			PlayerLoop.Frame();
			Game.Achievement.ApplyGameFlag();

			Assert.Null(Game.UI.Get<UICreatePlayer>());
			Assert.Equal("張三", Game.PlayData.PlayerSurname + Game.PlayData.PlayerName);
			Assert.Equal(1, Game.Blackboard.GetEntry<int>("Brave"));
			Assert.False(Game.Blackboard.EntryList().ContainsKey("Wise"));
			var sword = Game.Data.Get<CharacterPropertyItem>(GameConfig.PlayerTag).Property[CharacterProperty.Sword];
			Assert.InRange(sword, GameConfig.CreatePlayerSkillPropertyMin + 5, GameConfig.CreatePlayerSkillPropertyMax + 5);
		}

		// The main state machine's Loading, entered on LOADING: the player built in the "Main" scene and placed, the mask gone, then FINISHED
		[Fact]
		public void LoadingBuildsThePlayerEntityWithItsCharacter()
		{
			// Unity's part: the "Main" scene with the player's body, the audio rig, the player's animator and the prefab "FSM/PlayerStateMachine"
			MainScene();
			Set("CameraController", Object.FindObjectOfType<com.ootii.Cameras.CameraController>());
			AudioPrefab(new UnityEngine.Audio.AudioMixer());
			var body = GameObject.FindGameObjectWithTag(GameConfig.PlayerTag);
			body.AddComponent<Rigidbody>();
			body.AddComponent<CapsuleCollider>();
			body.transform.Find("ma00000").gameObject.AddComponent<Animator>().gameObject.AddComponent<RootMotion.FinalIK.FullBodyBipedIK>();
			Assets["AnimatorOverrideController:Characters/Animator/J2PlayerOverride2.overrideController"] = new AnimatorOverrideController();
			var player = PlayerPrefab();
			var prefab = player.gameObject;
			prefab.AddComponent<Thrust>();
			player.startState = prefab.AddComponent<EmptyState>();
			player.AddTransition(player.startState, PlayerStateMachine.FINISHED, prefab.AddComponent<Idle>());
			foreach (var state in prefab.GetComponents<PlayerState>())
				state.enabled = false;
			// and the main state machine's Loading with its way on
			var fsm = MainFsm<Loading>(MainStateMachine.LOADING);
			var loading = fsm.GetComponent<Loading>();
			Game.Kernel.Inject(loading);
			var next = fsm.gameObject.AddComponent<MainState>();
			next.enabled = false;
			fsm.AddTransition(loading, "FINISHED", next);

			fsm.SendEvent(MainStateMachine.LOADING);
			Until(() => fsm.enabledState == next);

			var entity = Game.EntityManager.GetPlayerEntity();
			var character = entity.GetComponent<CharacterData>();
			Assert.Same(Game.PlayData.Player, character.Character);
			Assert.Equal(100, character.Data[CharacterProperty.Money].Value);
			Assert.Equal(2, Game.PlayData.PlayerInventory.Find(i => i.ItemId == "n0001").Count);
			Assert.Equal("e0001", character.Equip[EquipType.MajorWeapon].ItemId);
			Assert.Same(body, Game.PlayerFSM.Player);
			Assert.Equal(Game.PlayData.PlayerPostioion, body.transform.position);
			Assert.Equal(RigidbodyConstraints.FreezeRotation, body.GetComponent<Rigidbody>().constraints);
			Assert.Null(Game.UI.Get<UIMask>());
		}
	}
}
