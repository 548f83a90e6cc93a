using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.UI;
using UnityEngine;
using UnityEngine.UI;
using Fenratro.Controller;
using Fenratro.FSM.Player;
using Xunit;

namespace Fenratro.Tests
{
	// Repair, decompose, reforge, smelt, store, steal, rest
	public class TownTests : GameTest
	{
		public TownTests()
		{
			MainFsm();
			HintPrefab();
		}

		static void SetField(object owner, string name, object value) => owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(owner, value);

		// Unity's part: the prefab's six type tabs of an inventory, each with its "new" badge
		static void PrefabTabs(WgInventoryTabs tabs)
		{
			for (int i = 0; i < 6; i++)
			{
				var tab = new GameObject("Tab").AddComponent<WgButton>();
				tab.transform.SetParent(tabs.transform);
				var badge = new GameObject("New");
				badge.transform.SetParent(tab.transform);
				badge.AddComponent<Text>();
			}
			typeof(WgInventoryTabs).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tabs, null);
		}

		// Unity's part: the item tip prefab's three effect rows
		static void PrefabTip(WgInventoryTip tip)
		{
			var block = Field<GameObject>(tip, "effectBlock");
			for (int i = 0; i < 3; i++)
				new GameObject("Effect").transform.SetParent(block.transform);
		}

		// the player as Loading sets it (CharacterPropertyItem "Player": 100 money), without the scene's body
		static Character NewPlayer()
		{
			Game.Character.Reset(Game.PlayData.Character);
			var entity = Game.EntityManager.CreatePlayerEntity();
			entity.AddComponent(new Fenratro.Features.Wearing.AvatarComponent(new GameObject("ma00000")));
			Game.PlayData.SetPlayer(entity, new CharacterData(Game.Character[GameConfig.PlayerTag]));
			return Game.PlayData.Player;
		}

		static int Money => Game.PlayData.Player.Data[CharacterProperty.Money].Value;

		static int Count(string id) => Game.PlayData.PlayerInventory.FindAll(x => x != null && x.ItemId == id).Sum(x => x.Count);

		static void Confirm() => Game.UI.Get<UICommonDialog>().buttonConfirm.Confrim.DownEvent.Invoke();

		static InventoryEx Give(string id, int count = 1)
		{
			var item = new InventoryEx { ItemId = id };
			Game.PlayData.PlayerInventory.Add(item, count);
			return Game.PlayData.PlayerInventory.Find(x => x != null && x.ItemId == id);
		}

		// the views' part (WgInventory, WgRepair): one page of 20 cells in lines of 5
		static T Joined<T>(T controller) where T : InventoryController
		{
			controller.OnePageCount = () => 20;
			controller.OneLineCount = () => 5;
			controller.UpdateInventoryView();
			return controller;
		}

		static int Index(InventoryController controller, InventoryEx item) => Field<FilterInventory>(controller, "filterInventory").IndexOf(item);

		[Fact]
		public void RepairChargesTheCostBeforeRepair()
		{
			NewPlayer();
			Give("e0001"); // a whole one of the same kind, neither of them forged
			var sword = new InventoryEx { ItemId = "e0001", Durability = 10 };
			Game.PlayData.PlayerInventory.Add(sword, 1);
			int cost = 0;
			var controller = Joined(new RepairInventoryController(Game.PlayData.PlayerInventory) { UpdateTotalCost = c => cost = c, UpdateHaveMoney = _ => { } });
			controller.DoOrder();
			controller.IniMoney();
			controller.ClickCell(Index(controller, sword));
			Assert.Equal(33, cost); // fm_repair: 50 * (30 - 10) / 30
			controller.RepairSeletedItems();
			Assert.Equal(30, sword.Durability);
			Assert.Equal(100 - 33, Money);
		}

		// "repair all" asks with the fee; with too little money its dialog only tells the fee
		[Theory]
		[InlineData(100, true)]
		[InlineData(5, false)]
		public void RepairAllTellsTheFeeAndRepairsWithEnoughMoney(int money, bool done)
		{
			NewPlayer();
			Game.PlayData.Player.Data[CharacterProperty.Money].Base = money;
			var sword = Give("e0001");
			sword.Durability = 10;
			var controller = Joined(new RepairInventoryController(Game.PlayData.PlayerInventory) { UpdateTotalCost = _ => { }, UpdateHaveMoney = _ => { } });
			controller.IniMoney();
			controller.RepairAllItems();
			Confirm();
			Assert.Equal(done ? 30 : 10, sword.Durability);
			Assert.Equal(done ? money - 33 : money, Money);
		}

		// too little money: the confirm dialog only tells the fee, nothing is taken
		[Theory]
		[InlineData(100, true)]
		[InlineData(5, false)]
		public void DecomposeChargesTheFeeAndReturnsMaterials(int money, bool done)
		{
			NewPlayer();
			Game.PlayData.Player.Data[CharacterProperty.Money].Base = money;
			var sword = Give("e0001");
			sword.ForgeMaterials = new Dictionary<string, int> { { "n9102", 3 } };
			var controller = Joined(new DecomposeInventoryController(Game.PlayData.PlayerInventory) { UpdateTotalCost = _ => { }, UpdateHaveMoney = _ => { } });
			controller.DoOrder();
			controller.IniMoney();
			controller.ClickCell(Index(controller, sword));
			controller.DecomposeSeletedItems();
			Confirm();
			Assert.Equal(!done, Game.PlayData.PlayerInventory.Contains(sword));
			Assert.Equal(done ? 2 : 0, Count("n9102")); // half of 3, rounded up
			Assert.Equal(done ? money - 10 : money, Money); // fm_decompose: 50 / 5
		}

		// ReforgeItem rf0001: e0001 reforged for its hurt with 2 n9102; too few materials are refused
		[Theory]
		[InlineData(3, true)]
		[InlineData(1, false)]
		public void ReforgeReplacesTheWeaponAndTakesTheMaterials(int ore, bool done)
		{
			NewPlayer();
			var sword = Give("e0001");
			Give("n9102", ore);
			var form = Game.UI.Open<UIReforge>();
			SetField(form, "curve", new AnimationCurve());
			PlayerLoop.Frame();
			var controller = Field<ReforgeController>(form, "reforgeController");
			controller.SetItem(sword); // picked in the inventory overlay
			controller.UpdateDetails(ReforgeType.Hurt); // the button selected
			controller.StartReforge(ReforgeType.Hurt); // and clicked
			Confirm();
			var weapon = Game.PlayData.PlayerInventory.Single(x => x != null && x.ItemId == "e0001");
			Assert.Equal(done ? ore - 2 : ore, Count("n9102"));
			Assert.Equal(done ? (int)ReforgeType.Hurt : -1, weapon.ReforgeType);
			Assert.Equal(done ? 40 : 30, weapon.MaxDurability);
			Assert.Equal(done ? 15 : 10, weapon.Hurt[HurtType.Sword]);
		}

		// SmeltFormulaItem sm0001: two White herbs make one n0001; a filled slot gives its material back
		[Fact]
		public void SmeltConsumesTheSlotsAndAddsTheProduct()
		{
			NewPlayer();
			var herbs = Give("n9101", 3);
			var form = Game.UI.Open<UISmelt>();
			PlayerLoop.Frame();
			SetField(form, "curve", new AnimationCurve());
			var controller = Field<SmeltController>(form, "smeltController");
			controller.OnCellClicked(0);
			controller.SetMaterial(0, herbs);
			controller.SetMaterial(0, herbs);
			Assert.Equal(2, Count("n9101"));
			form.StartSmelt(); // slot 1 is empty
			PlayerLoop.Run(3);
			Assert.Equal(2, Count("n0001"));
			controller.AutoFill();
			Assert.Equal(1, Count("n9101"));
			form.StartSmelt();
			PlayerLoop.Run(3);
			Assert.Equal(1, Count("n9101"));
			Assert.Equal(3, Count("n0001"));
		}

		// NpcItem npc_town_merchant sells n0001 (BuyPrice 20) at its favourite level 2 (fm_store: 20 * 3 / 2 = 30 each) for money
		[Theory]
		[InlineData(2, true)]
		[InlineData(4, false)]
		public void StoreBuyingMovesItemAndMoneyAtTheNpcPrice(int count, bool done)
		{
			NewPlayer();
			var merchant = Game.EntityManager.CreateEntity(EntityType.NPC, Game.Data.Get<NpcItem>("npc_town_merchant"), null, Game.Updater.Frame);
			var goods = merchant.GetComponent<CharacterData>().Inventory;
			var store = Game.UI.Open<UIStore>(); // as StoreAction opens it, with the prefab's tabs
			PrefabTabs(Field<WgInventoryTabs>(store, "playerInventoryTabs"));
			PrefabTabs(Field<WgInventoryTabs>(store, "npcInventoryTabs"));
			PrefabTip(Field<WgInventoryTip>(store, "tip"));
			store.SetNpcEntity(merchant);
			PlayerLoop.Frame();
			var warning = new GameObject("Text").AddComponent<Text>(); // the prefab's warning text
			warning.transform.SetParent(Field<GameObject>(store, "npcWarning").transform);
			Field<NpcStoreInventoryController>(store, "npcInventoryController").RemoveCell(goods.Find(x => x.ItemId == "n0001"), count); // the count panel's OK
			store.TransactionClick();
			Assert.Equal(done ? 100 - 30 * count : 100, Money);
			Assert.Equal(done ? 2 + count : 2, Count("n0001"));
			Assert.Equal(done ? 500 + 30 * count : 500, merchant.GetComponent<CharacterData>().Data[CharacterProperty.Money].Value);
			Assert.Equal(5 - count, goods.Find(x => x.ItemId == "n0001").Count);
			Assert.Equal(done ? "" : "你的銀兩不足", warning.text);
		}

		// the sundial's cell 3 hours ahead confirmed: each hour heals 15% of MaxHP; OpenUIRestAction's callback may refuse
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void RestAdvancesTimeAndHealsPerHour(bool allowed)
		{
			NewPlayer();
			Game.Teammates.AddByEntityID(GameConfig.PlayerTag);
			Game.Time.SetTimeProvider(new EnviroTimeProvider(new GameObject("Enviro").AddComponent<EnviroSky>())); // the "Main" scene's sky, as Game sets it
			Game.Time.Enabled = false;
			var start = Game.Time.CurrentTime;
			Game.PlayData.Player.Data[CharacterProperty.HP].Base = 20;
			new OpenUIRestAction { Callback = () => allowed }.GetValue();
			PlayerLoop.Run(10);
			HintPrefab();
			var sundial = Field<WgSundial>(Game.UI.Get<UIRest>(), "wgSundial");
			int target = (start.Hour + 3) % 24;
			sundial.updateRest(target); // the cell selected
			sundial.onRestConfirm(new GameObject("Cell").AddComponent<WgTimeCell>(), target); // and clicked
			Confirm();
			PlayerLoop.Run(150);
			Assert.Equal(start.AddHours(allowed ? 3 : 0), Game.Time.CurrentTime);
			Assert.Equal(allowed ? 20 + 3 * 15 : 20, Game.PlayData.Player.Data[CharacterProperty.HP].Value);
		}

		// Unity's part: the scene's camera and player body, the prefab "FSM/PlayerStateMachine" with Idle and Steal, the steal slider prefab; then Loading's CreatePlayer
		static PlayerStateMachine StealingPlayer()
		{
			CameraRig();
			Set("Audio", new Fenratro.Audio.AudioManager(Game.Resource, new GameObject("Audio").AddComponent<Fenratro.Audio.AudioController>())); // the prefab "Audio/Audio" in the scene
			Assets["WgFilled:UI/Widget/WgStealSlider.prefab"] = new GameObject("WgStealSlider").AddComponent<WgFilled>();
			Game.Data.Add(new AppearanceItem { Id = GameConfig.PlayerAppearanceId, ModelName = "ma00000" });
			var go = new GameObject("PlayerStateMachine");
			go.SetActive(false);
			Assets["GameObject:FSM/PlayerStateMachine"] = go;
			return Player<FSM.Player.Steal>(go, PlayerStateMachine.STEAL);
		}

		// fm_steal (120 - stealPrice, clamped to 100) gives the merchant's n0001 100%; the one-hand weapon it wields is 0% and the try is seen
		[Theory]
		[InlineData(0, true)]
		[InlineData(1, false)]
		public void StealSuccessMovesTheItemToThePlayer(int cell, bool done)
		{
			var player = StealingPlayer();
			var item = Game.Data.Get<NpcItem>("npc_town_merchant");
			item.Position = new Vector3(0, 0, 1);
			var entity = Game.EntityManager.CreateEntity(EntityType.NPC, item, null, Game.Updater.Frame);
			var merchant = entity.GetComponent<CharacterData>();
			player.OnPlayerEnter(entity); // its trigger
			PlayerLoop.Run(30);
			player.OnKeyDown(new InputEventArgs { Key = Key.Steal });
			PlayerLoop.Run(100); // three notice checks, a second each
			var controller = Field<StealInventoryController>(Game.UI.Get<UISteal>(), "controller");
			Assert.Equal(new List<int> { 100, 0 }, Field<List<int>>(controller, "probabilitys"));
			controller.ClickCell(cell);
			PlayerLoop.Run(60);
			Assert.Equal(done ? 3 : 2, Count("n0001"));
			Assert.Equal(done ? 4 : 5, merchant.Inventory.Find(x => x.ItemId == "n0001").Count);
			Assert.Equal("e0001", merchant.Equip[EquipType.MajorWeapon].ItemId);
			Assert.Equal(done ? 0 : -1, Game.PlayData.AreaFriendly[Area.拱石村]);
		}
	}
}
