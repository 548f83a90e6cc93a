using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using Fenratro.UI;
using Fenratro.UI.Skill;
using UnityEngine;
using UnityEngine.UI;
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

		// Unity's part: the form's prefab, each teammate tab with its character tag, each inventory type tab with its "new" badge
		static T TeamPrefab<T>() where T : UIForm
		{
			var form = FormPrefab<T>();
			foreach (var tabs in form.GetComponentsInChildren<WgTeammateTabs>(true))
				for (int i = 0; i < 6; i++)
				{
					var tab = new GameObject("Tag");
					tab.AddComponent<WgButton>();
					Fill((Component)tab.AddComponent(typeof(UIForm).Assembly.GetType("Fenratro.UI.WgCharacterTag")));
					tab.transform.SetParent(tabs.transform);
				}
			foreach (var tabs in form.GetComponentsInChildren<WgInventoryTabs>(true))
				for (int i = 0; i < 6; i++)
				{
					var tab = new GameObject("Tab").AddComponent<WgButton>();
					tab.transform.SetParent(tabs.transform);
					new GameObject("New").AddComponent<Text>().transform.SetParent(tab.transform);
				}
			return form;
		}

		// Unity's part: a tree's node and edge prefabs
		static void TreePrefabs<TNode, TEdge>(WgTree tree, params string[] nodes) where TNode : Component where TEdge : Component
		{
			foreach (var node in nodes.Append("wgNodePrefab"))
				Fill(Field<GameObject>(tree, node).AddComponent<TNode>());
			Fill(Field<GameObject>(tree, "wgEdgePrefab").AddComponent<TEdge>());
		}

		static void ClickNode(UIForm form, string id) => form.GetComponentsInChildren<WgTreeNode>().First(n => n.name == id).Confrim.DownEvent.Invoke();

		// as the main menu's tab opens its form
		static T Open<T>() where T : UIForm
		{
			var form = Game.UI.Open<T>();
			PlayerLoop.Frame();
			return form;
		}

		[Fact]
		public void TeamEquipsClothAndUsesDrug()
		{
			var player = NewPlayer();
			player.Inventory.Add(new InventoryEx { ItemId = "e0002" }, 1);
			int physique = player.Data[CharacterProperty.Physique].Value;
			TeamPrefab<UITeam>();
			var inventory = Field<PlayerInventoryController>(Open<UITeam>(), "inventoryController");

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

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void NicknameListedAndEquipped(bool unlocked)
		{
			var player = NewPlayer();
			// unlocked in a loaded save, as Loading marks them
			if (unlocked)
			{
				Game.PlayData.AvailableNicknames.AddRange(new[] { "nk_brave", "nk_other" });
				Game.PlayData.AvailableNicknames.ForEach(id => Game.Data.Get<NicknameItem>(id).isAvailable = true);
			}
			int physique = player.Data[CharacterProperty.Physique].Value;
			TeamPrefab<UITeam>();
			// the team's overview opens the nicknames of its character
			var overview = Field<Component>(Open<UITeam>(), "overview");
			UINickname form = null;
			var log = Logged(() =>
			{
				Field<WgButton>(overview, "NicknameButton").Confrim.DownEvent.Invoke();
				form = Game.UI.Get<UINickname>();
				PlayerLoop.Frame();
			});
			Assert.DoesNotContain("Exception:", log);
			var list = (UILoopVerticalScrollRect)typeof(UINickname).GetField("scrollRect", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);

			Assert.Equal(unlocked ? 2 : 0, list.totalCount);
			if (unlocked)
			{
				list.OnSelectCell(null, 1);
				list.OnClickCell(1);
			}
			form.Close();
			Assert.Equal(unlocked ? "nk_brave" : "defaultNickname", player.Nickname?.Id);
			Assert.Equal(physique + (unlocked ? 5 : 0), player.Data[CharacterProperty.Physique].Value);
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

		// a cross-game achievement
		[Fact]
		public void TotalAchievementCompletesWithoutSaveFile()
		{
			NewPlayer();
			Game.Data.Add(new AchievementItem { Id = "ach_total_steal", Name = "慣偷", Mode = AchievementMode.Total, DayLimited = -1, Condition = new Dictionary<string, int> { { GameConfig.TotalAchievementTitle + "StealSuccess", 2 } } });
			// as the game starts, with no achievement save file yet
			Game.Achievement.LoadData();
			for (int i = 0; i < 2; i++)
			{
				Assert.DoesNotContain("ach_total_steal", Game.PlayData.AvailableAchievement);
				Game.Achievement.SetFlag(AchievementMode.Total, GameConfig.TotalAchievementTitle + "StealSuccess");
			}
			Assert.Contains("ach_total_steal", Game.PlayData.AvailableAchievement);
			Assert.Contains("ach_total_steal", Game.PlayData.NewAchievements);
			Assert.Equal(1, Game.Achievement.GetEntry<int>(GameConfig.AchievementRewardTitle + "ach_total_steal"));
		}

		// UITalent: Start loads the tree of each copper person's type; the Hard person's click opens its tree in an overlay; a node click asks, the answer learns it
		[Theory]
		[InlineData("2001", 2, true, 1)]
		[InlineData("2001", 0, false, 0)]
		[InlineData("2001 2002", 3, false, 2)]
		[InlineData("2001 2001", 7, true, 6)]
		public void TalentLearnedOnlyWhenConditionHolds(string clicks, int points, bool learned, int left)
		{
			var node = clicks.Split(' ').Last();
			var player = NewPlayer();
			player.TalentData.NewPoint = points;
			int physique = player.Data[CharacterProperty.Physique].Value;
			var form = TeamPrefab<UITalent>();
			// Unity's part: the select view's node and edge prefabs, its six places and a copper person of each talent type, Hard in front
			var view = Field<WgTalentSelectView>(form, "wgTreeSelectView");
			TreePrefabs<WgTalentNode, WgTalentEdge>(view, "wgSubPointPrefab");
			Field<List<Transform>>(view, "TreeParents").AddRange(Enumerable.Range(0, 6).Select(i => new GameObject("Place" + i).transform));
			Field<List<Transform>>(view, "TreeParents").ForEach(place => place.SetParent(view.transform));
			foreach (var type in new[] { TalentType.Hard, TalentType.Fast, TalentType.Clever, TalentType.Soft, TalentType.Slow, TalentType.Simple })
			{
				var person = Fill(new GameObject(type.ToString()).AddComponent<WgTalentPerson>());
				person.type = type;
				person.gameObject.AddComponent<GameInput.InputNavigation>();
				person.transform.SetParent(Field<Transform>(view, "CopperPersonParent"));
			}
			// Unity's part: the form's hidden tree, the template of the one the overlay shows, with its widgets, images and scroll content
			var prefab = Field<WgTalentTree>(form, "talentTree");
			TreePrefabs<WgTalentNode, WgTalentEdge>(prefab, "subPointPrefab");
			Field<List<Sprite>>(prefab, "personImageList").AddRange(Enumerable.Range(0, 6).Select(i => Sprite.Create(null, default, default)));
			var scroll = Field<TreeScrollRect>(prefab, "scrollRect");
			scroll.content = new GameObject("Content").AddComponent<RectTransform>();
			scroll.content.SetParent(scroll.transform);
			prefab.gameObject.SetActive(false);
			UITalent opened = null;
			var log = Logged(() =>
			{
				(opened = Open<UITalent>()).GetComponentsInChildren<WgTalentPerson>().Single(p => p.type == TalentType.Hard).Confrim.DownEvent.Invoke();
				PlayerLoop.Frame();
			});
			Assert.DoesNotContain("Exception:", log);
			var overlay = Game.UI.Get<UIOverlay>();
			Assert.Equal("確定", Field<Text>(overlay.GetComponentInChildren<WgTalentTree>(), "confirmButtonText").text);
			foreach (var id in clicks.Split(' '))
			{
				ClickNode(overlay, id);
				if (Game.UI.Get<UICommonDialog>() != null)
					Confirm();
			}

			Assert.Equal(learned, player.TalentData.ClickedNodes.Contains(node));
			Assert.Equal(left, player.TalentData.NewPoint);
			Assert.Equal(physique + 2 * player.TalentData.ClickedNodes.Count, player.Data[CharacterProperty.Physique].Value);

			// closed, the character chosen again on the teammate tab: the copper persons turn to the tree most learned, Fast when none is
			overlay.OnKeyDown(new Fenratro.Controller.InputEventArgs { Key = Fenratro.Controller.Key.Cancel });
			Field<WgTeammateTabs>(opened, "teammareTabs").Tabs[0].Confrim.DownEvent.Invoke();
			PlayerLoop.Run(30);
			Assert.Equal(player.TalentData.ClickedNodes.Count > 0 ? TalentType.Hard : TalentType.Fast, Field<TalentType>(Field(opened, "wgTreeSelectView"), "currentTreeType"));
		}

		// UISkill: the tree of the character's book; a node click asks, the answer learns it
		[Fact]
		public void SkillNodeLearnedExpTransferredAndNeigongSet()
		{
			var player = NewPlayer();
			player.SkillTree.LearnedSkill.Add("sb001", new LearnSkill { BookId = "sb001", CurrentExp = 10 });
			player.Inventory.Add(new InventoryEx { ItemId = "n3001" }, 1);
			player.Equip.Add(EquipType.Book, new InventoryEx { ItemId = "sb001" });
			var skill = TeamPrefab<UISkill>();
			var prefab = Field<UISkillTree>(skill, "wgSkillTree");
			TreePrefabs<WgSkillNode, WgSkillEdge>(prefab, "passiveNodePrefab", "propertyAddNodePrefab");
			Field<WgButton>(prefab, "useNeigong").gameObject.AddComponent<GameInput.InputNavigation>();
			((Component)Field(Field(skill, "wgLearnedType"), "wgTip")).gameObject.AddComponent<VerticalLayoutGroup>();
			var form = Open<UISkill>();
			var tree = Field<UISkillTree>(form, "wgSkillTree");
			var book = player.SkillTree["sb001"];

			ClickNode(form, "sn002");
			Assert.Null(Game.UI.Get<UICommonDialog>());
			ClickNode(form, "sn001");
			Confirm();
			Assert.Equal(new[] { "sn001" }, book.ClickedNodes);
			Assert.Equal(5, book.CurrentExp);
			Assert.DoesNotContain(player.Inventory, i => i.ItemId == "n3001");

			Field<WgButton>(tree, "useNeigong").Confrim.UpEvent.Invoke();
			Assert.Equal("sb001", player.CurrentNeiGongID);

			int exp = player.Exp, level = player.Level;
			Field<WgButton>(tree, "transferSkillExp").Confrim.DownEvent.Invoke();
			Confirm();
			Assert.Equal(0, book.CurrentExp);
			Assert.True(player.Level > level || player.Exp > exp);

			// UISkill's counter skill button lists the learned counter moves in a layer; a pick sets the character's counter skill
			Game.Data.Get<SkillNodeItem>("sn001").IsCounter = true;
			((WgButton)Field(Field(form, "wgChangeBook"), "btnCounterSkill")).Confrim.DownEvent.Invoke();
			var list = (Component)Field(Game.UI.Get<UIOverlay>().GetComponentInChildren<WgLearnedType>(), "scroll");
			list.GetComponentsInChildren<UIScrollCellBase>().Single(cell => cell.name == "0").Confrim.DownEvent.Invoke();
			Assert.Equal("sn001", Game.PlayData.SkillCounter[player.Id]);
			Assert.Null(Game.UI.Get<UIOverlay>());
			PlayerLoop.Run(30);
		}
	}
}
