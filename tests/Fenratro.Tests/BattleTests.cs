using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.FSM.Battle;
using Fenratro.UI;
using Fenratro.UI.Battle;
using ThreeEyedGames;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
	public class BattleTests : GameTest
	{
		BattleStateMachine fsm;
		BattleResult? ended;
		string luaId;

		public BattleTests()
		{
			// Unity's part: the "Audio/Audio" prefab with its mixer and sources
			AudioPrefab(new UnityEngine.Audio.AudioMixer());
			Game.Data.Add(new AppearanceItem { Id = "app_battle", ModelName = "ma_battle" });
			Game.Data.Add(new AppearanceItem { Id = GameConfig.PlayerAppearanceId, ModelName = "ma_battle" });
			Game.Data.Add(new SkillNodeItem { Id = "sk_strike", Name = "直拳", Type = SkillNodeType.Active, AffectedType = Affected.Enemy, HurtType = HurtType.Fight, BasicAttack = 20, ActionPointCost = 3, Selector = new UnitSelector { Range = 2 } });
			// Unity's part: the model prefab of that appearance
			Assets["GameObject:" + string.Format(GameConfig.HumanModelPathFormat, "ma_battle")] = new GameObject("ma_battle").AddComponent<Animator>().gameObject;
			// and the HUD prefab, with what it holds (the queue's unit widget, shortcut slots, inventory tabs and equip cells, layout groups)
			var hud = new GameObject("UIBattle");
			hud.SetActive(false);
			var ui = Fill(hud.AddComponent<UIBattle>(), 2);
			var unit = new GameObject("WgUnit");
			unit.SetActive(false);
			Field(ui.GetComponentInChildren<WgUnitQueue>(true), "prefabUnit", Fill(unit.AddComponent<WgUnit>()).gameObject);
			Field(ui.GetComponentInChildren<WgSkillShortcutBar>(true), "wgSkillShortcut", Enumerable.Range(0, GameConfig.MaxSkillShortcutCount).Select(i => Fill(new GameObject("Shortcut").AddComponent<WgSkillShortcut>())).ToList());
			var inventory = ui.GetComponentInChildren<WgBattleInventory>(true);
			Field(inventory, "tabs", Enumerable.Range(0, 2).Select(i => Fill(new GameObject("Tab").AddComponent<WgButton>())).ToList());
			Field(inventory, "Equip", Enumerable.Range(0, 3).Select(i => Fill(new GameObject("Equip").AddComponent<WgBufferCell>())).ToList());
			var profile = ui.GetComponentInChildren<WgUnitProfile>(true);
			var linear = new AnimationCurve { keys = new[] { new Keyframe { time = 0, value = 0 }, new Keyframe { time = 1, value = 1 } } };
			Field(profile, "curve", linear);
			foreach (var billboard in ui.GetComponentsInChildren<WgBillboard>(true))
				foreach (var curve in new[] { "scaleCurve", "verticalCurve", "alphaCurve" })
					Field(billboard, curve, linear);
			foreach (var type in new[] { "Major", "Minor", "Cloth" })
				Fill(new GameObject(type).AddComponent<WgImageButton>()).transform.SetParent(((Component)profile.GetType().GetField("panelEquip", Any).GetValue(profile)).transform);
			foreach (var button in ui.GetComponentsInChildren<WgImageButton>(true))
				button.gameObject.AddComponent<UnityEngine.UI.Text>();
			foreach (var talents in ui.GetComponentsInChildren<WgTalentValues>(true))
			{
				Field(talents, "wgTalentValues", Enumerable.Range(0, 5).Select(i => Fill(new GameObject("Talent").AddComponent<WgImageButton>())).ToList());
				Field(talents, "wgTalentTexts", Enumerable.Range(0, 5).Select(i => new GameObject("Text").AddComponent<UnityEngine.UI.Text>()).ToList());
			}
			foreach (var buffers in ui.GetComponentsInChildren<WgBuffers>(true))
				buffers.gameObject.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
			Assets["GameObject:" + string.Format(UIManager.FormPathFormat, "UIBattle")] = hud;
			var summary = new GameObject("UIBattleSummary");
			summary.SetActive(false);
			var form = Fill(summary.AddComponent<UIBattleSummary>(), 2);
			Field<Component>(form, "textGainItem").gameObject.AddComponent<UnityEngine.UI.Text>();
			// its unit row, whose tweened parts fade by a canvas group
			var row = Fill(new GameObject("WgUnitSummary").AddComponent<WgUnitSummary>());
			row.transform.SetParent(summary.transform);
			foreach (var part in new[] { "tweenName", "tweenProperty", "tweenExp", "tweenBook", "tweenBookNew" })
				Field<Component>(row, part).gameObject.AddComponent<CanvasGroup>();
			Field(form, "wgUnitSummary", new[] { row });
			Field(summary.GetComponentInChildren<WgDropItem>(true), "typeIcon", Enumerable.Range(0, 10).Select(i => Resources.Load<Sprite>("Type" + i)).ToArray());
			Assets["GameObject:" + string.Format(UIManager.FormPathFormat, "UIBattleSummary")] = summary;
		}

		static Character Learn(Character character)
		{
			character.SkillTree.LearnedSkill.Add("book_fist", new LearnSkill { BookId = "book_fist", ClickedNodes = { "sk_strike" } });
			return character;
		}

		static Character AddUnit(string id, Vector3 position, int hp = 100)
		{
			var character = Learn(Game.Character.Factory.Create("Player"));
			character.Id = id;
			character.AppearanceID = "app_battle";
			character.Data[CharacterProperty.HP].Base = hp;
			var entity = Game.EntityManager.CreateEntity(EntityType.NPC, id);
			entity.AddComponent(new CharacterData(character));
			entity.AddComponent(new PositionComponent { Position = position, Forward = Vector3.forward });
			return character;
		}

		BattleController Controller => (BattleController)typeof(BattleStateMachine).GetProperty("Controller", Any).GetValue(fsm);

		// Unity's part: the BattleStateMachine prefab (states, transitions, camera rig) instantiated and injected as FSM.Main.Battle does
		BattleStateMachine StartBattle(params (string id, Party party)[] units)
		{
			var config = new BattleConfig { Id = "b_test", IncludeAroundUnit = false, CanEscape = true, LuaId = luaId };
			foreach (var (id, party) in units)
				config.CreateUnitInfo.Add(new BattleUnitInfo { NpcId = id, UnitParty = party });
			var go = new GameObject("BattleStateMachine");
			go.SetActive(false);
			fsm = go.AddComponent<BattleStateMachine>();
			var initial = go.AddComponent<Initial>();
			var beginBattle = go.AddComponent<BeginBattle>();
			var beginTurn = go.AddComponent<BeginTurn>();
			var beginUnit = go.AddComponent<BeginUnit>();
			var idle = go.AddComponent<Idle>();
			var attack = go.AddComponent<Attack>();
			var perform = go.AddComponent<PerformAttack>();
			var move = go.AddComponent<Move>();
			var useItem = go.AddComponent<UseItem>();
			go.AddComponent<Talk>();
			go.AddComponent<CreateUnit>();
			var endUnit = go.AddComponent<EndUnit>();
			var endTurn = go.AddComponent<EndTurn>();
			var endBattle = go.AddComponent<EndBattle>();
			go.AddComponent<BattleNavMeshUpdater>();
			foreach (var state in go.GetComponents<BattleStateMachine.BattleState>())
				state.enabled = false;
			fsm.startState = initial;
			void T(BattleStateMachine.BattleState from, string e, BattleStateMachine.BattleState to) => fsm.AddTransition(from, e, to);
			T(initial, BattleStateMachine.FINISHED, beginBattle);
			T(beginBattle, BattleStateMachine.FINISHED, beginTurn);
			T(beginTurn, BattleStateMachine.FINISHED, beginUnit);
			T(beginUnit, BattleStateMachine.FINISHED, idle);
			T(beginUnit, BattleStateMachine.SKIP_UNIT, endUnit);
			T(idle, BattleStateMachine.FINISHED, endUnit);
			T(idle, BattleStateMachine.CHANGE_SKILL, attack);
			T(idle, BattleStateMachine.USE_ITEM, useItem);
			T(idle, BattleStateMachine.MOVE, move);
			T(move, BattleStateMachine.FINISHED, idle);
			T(move, BattleStateMachine.ATTACK, perform);
			T(attack, BattleStateMachine.ATTACK, perform);
			T(attack, BattleStateMachine.FINISHED, idle);
			T(perform, BattleStateMachine.FINISHED, idle);
			T(useItem, BattleStateMachine.FINISHED, idle);
			T(endUnit, BattleStateMachine.NEXT, beginUnit);
			T(endUnit, BattleStateMachine.FINISHED, endTurn);
			T(endTurn, BattleStateMachine.NEXT, beginTurn);
			T(endTurn, BattleStateMachine.FINISHED, beginUnit);
			foreach (var state in go.GetComponents<BattleStateMachine.BattleState>())
				if (state != endBattle)
					T(state, BattleStateMachine.FORCE_FINISH, endBattle);
			var cameraController = UnityEngine.Object.FindObjectOfType<com.ootii.Cameras.CameraController>() ?? new GameObject("CameraRig").AddComponent<com.ootii.Cameras.CameraController>();
			if (!cameraController.Camera)
				new GameObject("Camera").AddComponent<Camera>().transform.SetParent(cameraController.transform);
			cameraController.Camera.gameObject.AddComponent<DecaliciousRenderer>();
			cameraController.Camera.tag = "MainCamera";
			cameraController.Anchor = new GameObject("Anchor").transform;
			Set("CameraController", cameraController);
			fsm.cameraController = cameraController;
			var mesh = new GameObject("Mesh").AddComponent<MeshRenderer>();
			mesh.material = new Material((Shader)null);
			Field(fsm, "battlefieldIndicator", mesh.gameObject);
			foreach (var component in go.GetComponents<MonoBehaviour>())
				Fill(component, 0);
			foreach (var material in new[] { "singleMaterial", "circleMaterial", "rectMaterial" })
				Field(attack, material, new Material((Shader)null));
			go.SetActive(true);
			fsm.EndBattle += result => ended = result;
			fsm.Config = config;
			Game.Kernel.Inject(fsm);
			PlayerLoop.Frame();
			return fsm;
		}

		// Steps frames until the battle ends or the predicate holds; a summary is closed with a key, as the player would
		void Run(Func<bool> until = null, int frames = 3000)
		{
			for (int i = 0; i < frames && ended == null && !(until?.Invoke() ?? false); i++)
			{
				Game.UI.Get<UIBattleSummary>()?.OnKeyDown(new Fenratro.Controller.InputEventArgs { Key = Fenratro.Controller.Key.Main });
				PlayerLoop.Frame();
				System.Threading.Thread.Sleep(1);
			}
		}

		// Starts hero (player, faster) against bandit and steps to the hero's own turn
		(BattleUnit hero, BattleUnit bandit) HeroTurn(int banditHp = 100)
		{
			CreatePlayer();
			Learn(Game.PlayData.Player);
			AddUnit("bandit", new Vector3(0, 0, 1.5f), banditHp).CharacteristicId = "ai_coward";
			StartBattle((GameConfig.PlayerTag, Party.Player), ("bandit", Party.Enemy));
			Controller[GameConfig.PlayerTag][BattleProperty.Qinggong] = 50;
			Run(() => fsm.enabledState is Idle);
			return (Controller.Current, Controller["bandit"]);
		}

		[Fact]
		public void BattleRunsFromStartToEndBattle()
		{
			CreatePlayer();
			var player = Learn(Game.PlayData.Player);
			AddUnit("bandit", new Vector3(0, 0, 1.5f), hp: 30).Data[CharacterProperty.Qinggong].Base = 50;
			int potions = Game.PlayData.PlayerInventory.Where(i => i.ItemId == "n0001").Sum(i => i.Count);
			int exp = player.Exp;
			player.SkillTree["book_fist"].CurrentExp = 7;
			player.Equip[EquipType.Book] = new InventoryEx { ItemId = "book_fist" };
			StartBattle((GameConfig.PlayerTag, Party.Player), ("bandit", Party.Enemy));
			Assert.Equal(2, Controller.Unit.Count);
			Field(Controller, "isPlayByAI", true);
			Run(() => Controller.Turn > 0);
			Assert.Equal(new[] { "bandit", GameConfig.PlayerTag }, Controller.SortUnit.Select(u => u.Id));
			var bandit = Controller["bandit"];
			Run(() => Game.UI.Get<UIBattleSummary>() != null);
			// the summary shows the equipped book's exp
			Assert.Equal("7", Field<UnityEngine.UI.Text>(Field<WgUnitSummary[]>(Game.UI.Get<UIBattleSummary>(), "wgUnitSummary")[0], "bookExp").text);
			Run();
			Assert.Equal(BattleResult.Win, ended);
			Assert.Contains(bandit, Controller.DeadUnit);
			Assert.DoesNotContain(bandit, Controller.Unit);
			UnityEngine.Object.Destroy(fsm.gameObject);
			PlayerLoop.Frame();
			Assert.True(player.Exp > exp);
			Assert.True(Game.PlayData.PlayerInventory.Where(i => i.ItemId == "n0001").Sum(i => i.Count) > potions);
		}

		[Theory]
		[InlineData(false, false, 20)]
		[InlineData(true, false, 30)]
		[InlineData(false, true, 0)]
		public void AttackDamagesByFormula(bool critical, bool dodge, int damage)
		{
			var (hero, bandit) = HeroTurn();
			Field(Controller, "isForceCritical", critical);
			Field(Controller, "isForceDodge", dodge);
			Controller.CreateAttackEvent(hero, bandit, hero.Skills.First(s => s.Id == "sk_strike"), true);
			Wait(Controller.Process().ContinueWith(t => true));
			Assert.Equal(100 - damage, bandit.HP);
			Assert.Equal(hero.MaxAP - 3, hero.AP);
		}

		[Fact]
		public void EscapeEndsInDrawAndKeepsTheWounds()
		{
			var (hero, bandit) = HeroTurn();
			hero.HP = 60;
			var ui = Game.UI.Get<UIBattle>();
			((WgButton)ui.GetType().GetField("wgFinishButton", Any).GetValue(ui)).Confrim.DownEvent.Invoke();
			Run();
			Assert.Equal(BattleResult.Draw, ended);
			UnityEngine.Object.Destroy(fsm.gameObject);
			PlayerLoop.Frame();
			Assert.Equal(60, Game.PlayData.Player.Data[CharacterProperty.HP].Base);
		}

		[Fact]
		public void BattleScriptBringsReinforcements()
		{
			AddUnit("bandit2", new Vector3(0, 0, 3));
			luaId = "b_reinforce";
			HeroTurn();
			Assert.Equal(Party.Enemy, Controller["bandit2"].UnitParty);
			Assert.Empty(fsm.GetComponent<CreateUnit>().transitions);
		}

		[Fact]
		public void AiChoosesItsAction()
		{
			var (hero, bandit) = HeroTurn();
			Assert.IsType<LuaAI>(bandit.AI);
			Assert.Equal(Decision.Rest, bandit.AI.Evaluate());
			Assert.IsType<MotivationalAI>(hero.AI);
			Assert.Equal(Decision.Attack, hero.AI.Evaluate());
			Assert.Equal("sk_strike", hero.AI.DecisionSkill.Id);
		}

		[Fact]
		public void LuaBufferReactsToItsEvent()
		{
			var (hero, bandit) = HeroTurn();
			Game.Data.Add(new BufferItem { Id = "buf_iron_shirt", Times = 1, LuaCode = "function AfterDamage(source, damage, info)\n unit.HP = unit.HP + 5\n count = count - 1\nend" });
			bandit.AddBuff("buf_iron_shirt");
			Controller.CreateAttackEvent(hero, bandit, hero.Skills.First(s => s.Id == "sk_strike"), true);
			Wait(Controller.Process().ContinueWith(t => true));
			Assert.Equal(100 - 20 + 5, bandit.HP);
			Assert.False(bandit.Buffer.ContainsKey("buf_iron_shirt"));
		}
	}
}
