using System.Linq;
using Fenratro.Data;
using Fenratro.UI;
using Fenratro.UI.Skill;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
	public class CharacterTests : GameTest
	{
		// The player as Loading sets it when the player object is already in the scene
		internal static Character NewPlayer()
		{
			var entity = Game.EntityManager.CreatePlayerEntity();
			entity.AddComponent(new Fenratro.Features.Wearing.AvatarComponent(new GameObject("ma00000")));
			Game.Character.Reset(Game.PlayData.Character);
			Game.PlayData.SetPlayer(entity, new CharacterData(Game.Character[GameConfig.PlayerTag]));
			var achievement = new Fenratro.Battle.BattleBuffer(nameof(AchievementManager), Game.Resource.LoadString("Config/Achievement.txt"));
			achievement.SetAchievementManager(Game.Achievement);
			Game.PlayData.AddLuaEvnet(achievement);
			MainFsm();
			Game.Teammates.AddByEntityID(GameConfig.PlayerTag);
			PlayerLoop.Run(30);
			HintPrefab();
			return Game.PlayData.Player;
		}

		static void Confirm(bool yes = true)
		{
			var dialog = Game.UI.Get<UICommonDialog>();
			(yes ? dialog.buttonConfirm : dialog.buttonCancel).Confrim.DownEvent.Invoke();
		}

		// UITeam's joining: the teammate tabs choose the character of the inventory controller; the inventory's view gives its page size
		static PlayerInventoryController TeamInventory()
		{
			var inventory = new PlayerInventoryController(Game.PlayData.PlayerInventory) { OnePageCount = () => 20, OneLineCount = () => 5 };
			var teammates = new TeammatesController(Game.Teammates);
			teammates.OnCharacterChange += inventory.OnCharacterChange;
			teammates.TeammateTagIndex = 0;
			return inventory;
		}

		[Fact]
		public void TeamEquipsClothAndUsesDrug()
		{
			var player = NewPlayer();
			player.Inventory.Add(new InventoryEx { ItemId = "e0002" }, 1);
			int physique = player.Data[CharacterProperty.Physique].Value;
			var inventory = TeamInventory();

			inventory.OnTabChanged(1);
			inventory.ClickCell(0);
			PlayerLoop.Frame();
			Assert.Equal("e0002", player.Equip[EquipType.Cloth]?.ItemId);
			Assert.DoesNotContain(player.Inventory, i => i?.ItemId == "e0002");
			Assert.Equal(physique + 3, player.Data[CharacterProperty.Physique].Value);

			// the filled slot gives its piece back to the inventory
			var worn = player.Equip[EquipType.Cloth];
			player.Inventory.Add(new InventoryEx { ItemId = "e0002" }, 1);
			inventory.OnTabChanged(0);
			inventory.OnTabChanged(1);
			inventory.ClickCell(0);
			PlayerLoop.Frame();
			Assert.NotSame(worn, player.Equip[EquipType.Cloth]);
			Assert.Same(worn, player.Inventory.Single(i => i.ItemId == "e0002"));
			Assert.Equal(physique + 3, player.Data[CharacterProperty.Physique].Value);

			player.Data[CharacterProperty.HP].Base = 20;
			inventory.OnTabChanged(2);
			inventory.ClickCell(0);
			Confirm();
			PlayerLoop.Frame();
			Assert.Equal(70, player.Data[CharacterProperty.HP].Value);
			Assert.Equal(1, player.Inventory.First(i => i.ItemId == "n0001").Count);
		}

		[Fact]
		public void NicknameListedAndEquipped()
		{
			var player = NewPlayer();
			// unlocked in a loaded save, as Loading marks them
			Game.PlayData.AvailableNicknames.AddRange(new[] { "nk_brave", "nk_other" });
			Game.PlayData.AvailableNicknames.ForEach(id => Game.Data.Get<NicknameItem>(id).isAvailable = true);
			int physique = player.Data[CharacterProperty.Physique].Value;
			var form = Game.UI.Open<UINickname>();
			PlayerLoop.Frame();
			var list = (UILoopVerticalScrollRect)typeof(UINickname).GetField("scrollRect", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);

			Assert.Equal(2, list.totalCount);
			list.OnSelectCell(null, 1);
			list.OnClickCell(1);
			form.Close();
			Assert.Equal("nk_brave", player.Nickname?.Id);
			Assert.Equal(physique + 5, player.Data[CharacterProperty.Physique].Value);
		}

		[Fact]
		public void AchievementCompletesAndRewardsOnce()
		{
			var player = NewPlayer();
			Game.Achievement.InitTrigger(AchievementMode.OneGame);
			int money = player.Data[CharacterProperty.Money].Value;
			for (int i = 0; i < 3; i++)
			{
				Assert.DoesNotContain("ach_steal", Game.PlayData.AvailableAchievement);
				Game.Achievement.SetFlag(AchievementMode.OneGame, GameConfig.AchievementTitle + "StealSuccess");
			}
			Assert.Contains("ach_steal", Game.PlayData.AvailableAchievement);

			var controller = new AchievementController(Game.Data, Game.Blackboard, Game.Achievement, new StringTableController());
			controller.LoadAchievement(AchievementMode.OneGame);
			for (int i = 0; i < 2; i++)
			{
				controller.OnCellClicked(0);
				if (i == 0)
					Confirm();
			}
			Assert.Equal(1, Game.Blackboard.GetEntry<int>(GameConfig.AchievementRewardTitle + "ach_steal"));
			Assert.Equal(money + 100, player.Data[CharacterProperty.Money].Value);
		}

		// UITalent.OpenTree: the tree of a type for the chosen character; a node click asks, the answer learns it
		[Theory]
		[InlineData("t1001", 2, true, 1)]
		[InlineData("t1001", 0, false, 0)]
		[InlineData("t1002", 3, false, 2)]
		public void TalentLearnedOnlyWhenConditionHolds(string node, int points, bool learned, int left)
		{
			var player = NewPlayer();
			player.TalentData.NewPoint = points;
			int physique = player.Data[CharacterProperty.Physique].Value;
			var tree = new WgTalentTreeController(player);
			tree.LoadTalentTree(TalentType.Fast);
			foreach (var id in node == "t1002" ? new[] { "t1001", node } : new[] { node })
			{
				tree.NodeClick(tree.Graph.Vertices.First(n => n.Id == id));
				if (Game.UI.Get<UICommonDialog>() != null)
					Confirm();
			}

			Assert.Equal(learned, player.TalentData.ClickedNodes.Contains(node));
			Assert.Equal(left, player.TalentData.NewPoint);
			Assert.Equal(physique + 2 * player.TalentData.ClickedNodes.Count, player.Data[CharacterProperty.Physique].Value);
			PlayerLoop.Run(30);
		}

		// UISkill: the skill tree of the character's book (UISkillTree.SetData); a node click asks, the answer learns it
		[Fact]
		public void SkillNodeLearnedExpTransferredAndNeigongSet()
		{
			var player = NewPlayer();
			player.SkillTree.LearnedSkill.Add("sb001", new LearnSkill { BookId = "sb001", CurrentExp = 10 });
			player.Inventory.Add(new InventoryEx { ItemId = "n3001" }, 1);
			var tree = new WgSkillTreeController(null);
			tree.SetData(player, Game.Data.Get<SkillTreeItem>("sb001"));
			var book = player.SkillTree["sb001"];

			tree.NodeClick(tree.Graph.Vertices.First(n => n.Id == "sn002"));
			Assert.Null(Game.UI.Get<UICommonDialog>());
			tree.NodeClick(tree.Graph.Vertices.First(n => n.Id == "sn001"));
			Confirm();
			Assert.Equal(new[] { "sn001" }, book.ClickedNodes);
			Assert.Equal(5, book.CurrentExp);
			Assert.DoesNotContain(player.Inventory, i => i.ItemId == "n3001");

			tree.UseNeigongClick();
			Assert.Equal("sb001", player.CurrentNeiGongID);

			int exp = player.Exp, level = player.Level;
			tree.TransferExp();
			Confirm();
			Assert.Equal(0, book.CurrentExp);
			Assert.True(player.Level > level || player.Exp > exp);

			// UISkill's counter skill button lists the learned counter moves in a layer; a pick sets the character's counter skill
			Game.Data.Get<SkillNodeItem>("sn001").IsCounter = true;
			Game.Data.Add(new FormulaItem { Id = "fm_ap_recover", Formula = new Formula("Level + 2") }); // the teammate tag's row, which data/ lacks yet
			// Unity's part: the prefab's teammate tab, the skill tree's node and edge, the learned list tip's layout
			var prefab = FormPrefab<UISkill>();
			var tab = new GameObject("Tab").AddComponent<WgButton>();
			Fill((Component)tab.gameObject.AddComponent(typeof(UIForm).Assembly.GetType("Fenratro.UI.WgCharacterTag")));
			tab.transform.SetParent(((Component)Field(prefab, "teammareTabs")).transform);
			Fill(((GameObject)Field(Field(prefab, "wgSkillTree"), "passiveNodePrefab")).AddComponent<WgSkillNode>());
			Fill(((GameObject)Field(Field(prefab, "wgSkillTree"), "wgEdgePrefab")).AddComponent<WgSkillEdge>());
			((Component)Field(Field(prefab, "wgLearnedType"), "wgTip")).gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
			var form = Game.UI.Open<UISkill>();
			PlayerLoop.Frame();
			((WgButton)Field(Field(form, "wgChangeBook"), "btnCounterSkill")).Confrim.DownEvent.Invoke();
			var list = (Component)Field(Game.UI.Get<UIOverlay>().GetComponentInChildren<WgLearnedType>(), "scroll");
			list.GetComponentsInChildren<UIScrollCellBase>().Single(cell => cell.name == "0").Confrim.DownEvent.Invoke();
			Assert.Equal("sn001", Game.PlayData.SkillCounter[player.Id]);
			Assert.Null(Game.UI.Get<UIOverlay>());
			PlayerLoop.Run(30);
		}
	}
}
