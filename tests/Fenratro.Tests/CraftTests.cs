using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using Fenratro.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Fenratro.Tests
{
	public class CraftTests : GameTest
	{
		static Character player;

		static int Count(string id) => player.Inventory.Where(i => i.ItemId == id).Sum(i => i.Count);

		static void Give(string id, int count) => player.Inventory.Add(new InventoryEx { ItemId = id }, count);

		static int Money => player.Data[CharacterProperty.Money].Value;

		public CraftTests()
		{
			player = CharacterTests.NewPlayer();
		}

		[Fact]
		public void AlchemyConsumesMaterialsAndAddsProduct()
		{
			Game.Blackboard.SetEntry("Drug_af001", 1);
			var alchemy = new AlchemyController(null);
			alchemy.LoadData(true, true, true, false);
			var formula = alchemy.GetFormulas(AlchemyType.Drug).Single();
			Give("n3001", 1);
			Assert.False(alchemy.IsMaterialEnough(formula));

			Give("n3001", 2);
			Assert.True(alchemy.IsMaterialEnough(formula));
			// UIAlchemy.StartMaking
			foreach (var material in alchemy.GetMaterials(formula.ItemId, AlchemyType.Drug))
				alchemy.RemoveItem(material.Key, material.Value);
			alchemy.AddItem(formula.ItemId, 1);
			Assert.Equal(1, Count("n3001"));
			Assert.Equal(3, Count("n0001"));
		}

		// UIForge's joining: the blueprint tree chooses the blueprint; each grid gets the material picked in the forge inventory
		static BlueprintController Blueprint(List<bool> confirm)
		{
			Game.Blackboard.SetEntry("Forge_fg001", 1);
			var tree = new BlueprintTreeController();
			var blueprint = new BlueprintController();
			blueprint.SetConfirmState = confirm.Add;
			tree.OnBlueprintChange += blueprint.OnBlueprintChange;
			tree.GenerateTreeView = nodes => nodes.SelectMany(n => n.Childrens).Single(n => n.ID == "fg001").ConfrimDown();
			tree.UpdateBlueprintTree();
			var parts = new[] { EquipPartType.Blade, EquipPartType.Blade, EquipPartType.Hilt };
			var items = new[] { "n3002", "n3002", "n3003" };
			for (int i = 0; i < 3; i++)
			{
				var material = player.Inventory.FirstOrDefault(m => m.ItemId == items[i]);
				if (material != null)
					blueprint.SetMaterial(i, parts[i], material);
			}
			return blueprint;
		}

		// Unity's part: the forge inventory widget "UI/Widget/Forge/<name>.prefab" and the inventory tip with its rows and effect lines
		static void InventoryPrefabs(string name)
		{
			Assets["WgInventory:UI/Widget/Forge/" + name + ".prefab"] = Fill(new GameObject(name).AddComponent<WgInventory>(), 2);
			var tip = Fill(new GameObject("WgInvnetoryTip").AddComponent<WgInventoryTip>());
			TipRows(tip, 8);
			for (int i = 0; i < 3; i++)
				new GameObject("Effect").transform.SetParent(((GameObject)Field(tip, "effectBlock")).transform);
			Assets["WgInventoryTip:UI/Widget/Team/WgInvnetoryTip.prefab"] = tip;
		}

		// UIBlacksmith's first tab: the blueprint chosen on its tree, each slot filled from the forge inventory, the confirm button gated until all are
		[Fact]
		public void ForgeMakesTheEquipment()
		{
			Give("n3002", 3);
			Give("n3003", 1);
			Game.Blackboard.SetEntry("Forge_fg001", 1);
			// Unity's part: UIForge's prefab (tree cell, material slots, property rows, labelled buttons, effect curve), the inventory and final widgets
			var prefab = FormPrefab<UIForge>();
			var node = new GameObject("WgTreeCell").AddComponent<RectTransform>().gameObject.AddComponent<WgTreeCell>();
			Fill(node).gameObject.SetActive(false);
			Field(Field(Field(prefab, "blueprintTree"), "blueprintTree"), "prefab", node.gameObject);
			for (int i = 0; i < 3; i++)
				Fill(new GameObject("WgMaterial").AddComponent<WgMaterial>()).transform.SetParent(((GameObject)Field(Field(prefab, "blueprint"), "materialsParent")).transform);
			TipRows((Component)Field(Field(prefab, "blueprint"), "forgeProperty"), 8);
			foreach (var button in prefab.GetComponentsInChildren<WgButton>(true))
				button.gameObject.AddComponent<Text>();
			((Component)Field(prefab, "confirm")).gameObject.AddComponent<Fenratro.GameInput.InputNavigation>();
			Field(prefab, "curve", new AnimationCurve());
			InventoryPrefabs("WgForgeInventory");
			var final = Fill(new GameObject("WgFinalProperty").AddComponent<WgForgeFinal>());
			TipRows(final, 8);
			final.gameObject.AddComponent<UIBlock>();
			new GameObject("Close").AddComponent<WgButton>().transform.SetParent(final.transform);
			Assets["WgForgeFinal:UI/Widget/Forge/WgFinalProperty.prefab"] = final;

			Game.UI.Open<UIBlacksmith>().OpenUIForm(0);
			var forge = Game.UI.Get<UIForge>();
			PlayerLoop.Frame();
			var tree = (Transform)Field(Field(Field(forge, "blueprintTree"), "blueprintTree"), "content");
			tree.GetComponentsInChildren<WgTreeCell>().Single(type => type.Childrens.Any(blueprint => blueprint.ID == "fg001")).Confrim.DownEvent.Invoke();
			tree.GetComponentsInChildren<WgTreeCell>().Single(blueprint => blueprint.ID == "fg001").Confrim.DownEvent.Invoke();
			// the property tip's damage row shows with its name (a row without a name hides itself with its value)
			Assert.Contains(((Component)Field(Field(forge, "blueprint"), "forgeProperty")).GetComponentsInChildren<WgTipCell>(), row => row.Text_1 == "劍法傷害");
			var confirm = (WgButton)Field(forge, "confirm");
			foreach (var slot in ((GameObject)Field(Field(forge, "blueprint"), "materialsParent")).GetComponentsInChildren<WgMaterial>())
			{
				confirm.Confrim.DownEvent.Invoke();
				Assert.DoesNotContain(player.Inventory, i => i.ItemId == "e0001");
				// the forge inventory lists what fits the slot; its first cell is picked
				slot.Confrim.DownEvent.Invoke();
				var list = (Component)Field(Game.UI.Get<UIOverlay>().GetComponentInChildren<WgInventory>(), "inventory");
				list.GetComponentsInChildren<UIScrollCellBase>().Single(cell => cell.name == "0").Confrim.DownEvent.Invoke();
			}
			Assert.True(confirm.Interactable);
			confirm.Confrim.DownEvent.Invoke();
			Until(() => Game.UI.Get<UIOverlay>() != null);
			Game.UI.Get<UIOverlay>().GetComponentInChildren<WgButton>().Confrim.DownEvent.Invoke();

			Assert.Equal(1, Count("n3002"));
			Assert.Equal(0, Count("n3003"));
			Assert.Equal(100 - 70, Money);
			var sword = player.Inventory.Single(i => i.ItemId == "e0001");
			Assert.Equal(new Dictionary<string, int> { { "n3002", 2 }, { "n3003", 1 } }, sword.ForgeMaterials);
			Assert.InRange(sword.Hurt[HurtType.Sword], 9, 15);
			PlayerLoop.Run(30);
		}

		[Theory]
		[InlineData(100, 1)]
		[InlineData(50, 2)]
		public void ForgeRefusedWithoutMaterialsOrMoney(int money, int stones)
		{
			player.Data[CharacterProperty.Money].Base = money;
			Give("n3002", stones);
			Give("n3003", 1);
			var confirm = new List<bool>();
			var blueprint = Blueprint(confirm);
			Assert.False(confirm.Last());

			blueprint.MaterialDontUse();
			Assert.Equal(stones, Count("n3002"));
			Assert.Equal(1, Count("n3003"));
		}

		[Theory]
		[InlineData(1, 100, true)]
		[InlineData(0, 100, false)]
		[InlineData(1, 20, false)]
		public void QuenchWritesEffectAndTakesMoney(int holes, int money, bool done)
		{
			player.Data[CharacterProperty.Money].Base = money;
			var sword = new InventoryEx { ItemId = "e0001", QuenchHoleCount = holes, QuenchEffect = { "b_ice", "" } }; // quenched before
			player.Inventory.Add(sword, 1);
			Give("n3004", 1);
			var quench = new QuenchController();
			var confirm = new List<bool>();
			quench.SetConfirmState = confirm.Add;
			quench.SetMaterial(0, sword);
			if (holes > 0)
				quench.SetMaterial(1, player.Inventory.First(i => i.ItemId == "n3004"));
			if (confirm.LastOrDefault())
				quench.StartQuench();
			if (!done)
				quench.ReturnInventory();

			Assert.Equal(done, player.Inventory.Any(i => i.ItemId == "e0001" && i.QuenchEffect.FirstOrDefault() == "b_fire"));
			Assert.Equal(done ? money - 50 : money, Money);
			Assert.Equal(done ? 0 : 1, Count("n3004"));
			Assert.Equal(2, Count("n0001"));
			PlayerLoop.Run(30);
		}

		// UIBlacksmith's second tab: a weapon without holes put in the quench slot shows the "cannot quench" tip with its label
		[Fact]
		public void QuenchTipShownForWeaponWithoutHoles()
		{
			player.Inventory.Add(new InventoryEx { ItemId = "e0001" }, 1);
			// Unity's part: UIQuench's prefab (the tip's label a child of the tip's image, the property tips' rows), the inventory widget
			var prefab = FormPrefab<UIQuench>();
			var tip = (Image)Field(prefab, "wgErrorTip");
			new GameObject("Text").AddComponent<Text>().transform.SetParent(tip.transform);
			TipRows((Component)Field(Field(prefab, "wgQuench"), "beforeProperty"), 8);
			InventoryPrefabs("WgQuenchItemInventory");

			Game.UI.Open<UIBlacksmith>().OpenUIForm(1);
			var quench = Game.UI.Get<UIQuench>();
			PlayerLoop.Frame();
			((WgButton)Field(Field(quench, "wgQuench"), "item")).Confrim.DownEvent.Invoke();
			var list = (Component)Field(Game.UI.Get<UIOverlay>().GetComponentInChildren<WgInventory>(), "inventory");
			list.GetComponentsInChildren<UIScrollCellBase>().Single(cell => cell.name == "0").Confrim.DownEvent.Invoke();

			tip = (Image)Field(quench, "wgErrorTip");
			Assert.True(tip.gameObject.activeSelf);
			Assert.Equal("此裝備沒有淬鍊孔，無法淬鍊", tip.GetComponentInChildren<Text>().text);
			PlayerLoop.Run(30);
		}
	}
}
