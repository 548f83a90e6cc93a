using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Fenratro.Audio;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.FSM.Main;
using Fenratro.UI;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace Fenratro.Tests
{
	// System menu, settings, hotkeys, mods, help and main menu tabs.
	public class MenuTests : GameTest
	{
		readonly AudioMixer mixer = new AudioMixer();

		// Unity's part: the "Audio/Audio" prefab with its mixer and sources
		public MenuTests()
		{
			AudioPrefab(mixer);
		}

		public override void Dispose()
		{
			foreach (var file in new[] { "hotkey.json", "hotkey_joystick.json" })
				File.Delete(Path.Combine(DataFolder, file));
			base.Dispose();
		}

		static UIForm Open(string form)
		{
			var ui = Game.UI.Open(typeof(UIForm).Assembly.GetType("Fenratro.UI." + form));
			PlayerLoop.Frame();
			return ui;
		}

		static T Child<T>(Component parent, string path) where T : Component
		{
			return parent.transform.Find(path).GetComponent<T>();
		}

		// the dialog a button opened, answered with the Confirm key
		static void Confirm()
		{
			Game.UI.Get<UICommonDialog>().OnKeyDown(new InputEventArgs { Key = Key.Confrim });
		}

		static void Click(Component parent, string path)
		{
			Child<WgButton>(parent, path).Confrim.DownEvent.Invoke();
		}

		[Fact]
		public void SettingsSaveAndDefaultAGroup()
		{
			var form = Open("UISetting");
			foreach (var slider in form.transform.Find("wgAudio").GetComponentsInChildren<Slider>(true))
				slider.maxValue = 100f;
			Child<UITabs>(form, "wgTab").ConfrimDownEvent((int)SettingGroup.Audio);
			PlayerLoop.Frame();
			Child<Slider>(form, "wgAudio/BGM/slider").value = 35f;
			Click(form, "wgButtons/btn_Save");
			Confirm();

			var saved = JsonConvert.DeserializeObject<SystemSetting>(File.ReadAllText(SystemSetting.FileName));
			Assert.Equal(35f, saved.BGMVolume);
			Assert.Equal(35f, Game.Setting.BGMVolume);
			Assert.True(mixer.GetFloat("BGMVolume", out var volume) && volume == -22.5f);

			Game.Setting.UseCompass = true;
			Click(form, "wgButtons/btn_Default");
			Confirm();
			saved = JsonConvert.DeserializeObject<SystemSetting>(File.ReadAllText(SystemSetting.FileName));
			Assert.Equal(80f, saved.BGMVolume);
			Assert.True(saved.UseCompass);
		}

		[Fact]
		public void ScreenSettingsApplyTheGraphics()
		{
			MainScene();
			Set("CameraController", UnityEngine.Object.FindObjectOfType<com.ootii.Cameras.CameraController>());
			Game.Setting.FullScreen = true;
			Game.Setting.Graphics.ShadowDistance = 10f;
			var form = Open("UISetting");
			Click(form, "wgScreen/toggleFullScreen");
			Click(form, "wgButtons/btn_Save");
			Confirm();
			Assert.Equal(10f, QualitySettings.shadowDistance);
			Assert.False(JsonConvert.DeserializeObject<SystemSetting>(File.ReadAllText(SystemSetting.FileName)).FullScreen);

			Click(form, "wgButtons/btn_Default");
			Confirm();
			Assert.Equal(100f, QualitySettings.shadowDistance);
			Assert.True(JsonConvert.DeserializeObject<SystemSetting>(File.ReadAllText(SystemSetting.FileName)).FullScreen);
		}

		[Theory]
		[InlineData(SettingGroup.Screen)]
		[InlineData(SettingGroup.Audio)]
		[InlineData(SettingGroup.Operation)]
		[InlineData(SettingGroup.Game)]
		public void DefaultRestoresOnlyItsGroup(SettingGroup group)
		{
			var setting = new SystemSetting { FullScreen = false, BGMVolume = 1, VoiceVolume = 1, CameraSpeed = 3, UseMinimap = false };
			setting.Default(group);
			Assert.Equal(group == SettingGroup.Screen, setting.FullScreen);
			Assert.Equal(group == SettingGroup.Audio ? 80f : 1f, setting.BGMVolume);
			Assert.Equal(group == SettingGroup.Audio ? 60f : 1f, setting.VoiceVolume);
			Assert.Equal(group == SettingGroup.Operation ? 1f : 3f, setting.CameraSpeed);
			Assert.Equal(group == SettingGroup.Game, setting.UseMinimap);
		}

		[Fact]
		public void ReturnToTitleResetsTheGame()
		{
			var fsm = MainFsm();
			CreatePlayer();
			Game.Teammates.AddByEntityID(GameConfig.PlayerTag);
			var data = Game.PlayData;
			Game.Blackboard.SetEntry("TestFlag", 1);
			Game.Data.Get<StringTableItem>("Saving").StringValue = "changed";
			var menu = Game.UI.Open<UISystem>();
			PlayerLoop.Frame();

			menu.ReturnToTitle();
			PlayerLoop.Run(10);

			Assert.NotSame(data, Game.PlayData);
			Assert.Same(Game.PlayData, Game.Kernel.Get<GameData>());
			Assert.Equal(0, Game.Teammates.GetCount());
			Assert.Null(Game.EntityManager.GetPlayerEntity().GetComponent<CharacterData>());
			Assert.Equal(0, Game.Blackboard.GetEntry<int>("TestFlag"));
			Assert.Equal("存檔中", Game.Data.GetString("Saving"));
			Assert.IsType<Title>(fsm.enabledState);
			Assert.Null(Game.UI.Get<UISystem>());
		}

		[Fact]
		public void ExitQuitsTheApplication()
		{
			MainFsm();
			Game.UI.Open<UISystem>().ExitGame();
			Assert.True(PlayerLoop.QuitRequested);
		}

		// no teleporter open yet: the stuck-escape button takes the player to the first teleporter, t01
		[Fact]
		public void StuckEscapeTakesThePlayerToTheFirstTeleporter()
		{
			PlayerPrefab();
			CreatePlayer();
			// Unity's part: the main machine's transitions on TELEPORTER and back on TELEPORTER_END
			var fsm = MainFsm<Teleporter>(MainStateMachine.TELEPORTER);
			fsm.AddTransition(fsm.GetComponent<Teleporter>(), MainStateMachine.TELEPORTER_END, fsm.startState);
			var menu = Game.UI.Open<UISystem>();
			PlayerLoop.Frame();
			// Unity's part: the prefab wires the button to the menu
			Child<WgButton>(menu, "btn_Escape").Confrim.DownEvent.AddListener(menu.EscapeFromStuck);

			Click(menu, "btn_Escape");
			Assert.IsType<Teleporter>(fsm.enabledState);
			Assert.Null(Game.UI.Get<UISystem>());
			Until(() => fsm.enabledState == fsm.startState);
			Assert.Equal(new Vector3(100, 1, 100), Game.PlayerFSM.Player.transform.position);
		}

		static HotkeysController Hotkeys()
		{
			var hotkeys = new HotkeysController(new StringTableController());
			hotkeys.GetHotkeysData();
			hotkeys.TabClick(0);
			return hotkeys;
		}

		static KeyCode Bound(string id)
		{
			return Game.Input.GetMapping<KeyboardControl>().Find(k => k.ID == id).KeyCode;
		}

		[Fact]
		public void RebindSwapSaveAndDefaultHotkeys()
		{
			var hotkeys = Hotkeys();
			hotkeys.OnKeyClick("Jump");
			Assert.Equal("Delete設定成功", hotkeys.ChangeKey(KeyCode.Delete)); // the key's own name where the table has no KeyName_ row
			hotkeys.OnKeyClick("Steal");
			hotkeys.ChangeKey(KeyCode.Delete);
			Assert.Equal("Delete已用於「Jump」，是否交換？", Field<Text>(Game.UI.Get<UICommonDialog>(), "content").text);
			Confirm();
			hotkeys.SaveHotkeysToData();

			Assert.Equal(KeyCode.Delete, Bound("Steal"));
			Assert.Equal(KeyCode.G, Bound("Jump"));
			var saved = JsonConvert.DeserializeObject<System.Collections.Generic.List<InputEventArgs>>(File.ReadAllText("hotkey.json"));
			Assert.Equal(KeyCode.Delete, saved.Find(k => k.ID == "Steal").KeyCode);
			Assert.Equal(KeyCode.Delete, new InputManager().GetKeyCode<KeyboardControl>(Key.Steal));

			hotkeys.LoadDefaultSettings();
			hotkeys.SaveHotkeysToData();
			Assert.Equal(KeyCode.LeftAlt, Bound("Jump"));
			Assert.Equal(KeyCode.G, Bound("Steal"));
		}

		[Theory]
		[InlineData(KeyCode.Mouse0, "此按鍵為保留鍵，無法設定")]
		[InlineData(KeyCode.UpArrow, "UpArrow已被系統使用，無法設定")]
		public void ReservedKeysAreRefused(KeyCode code, string hint)
		{
			var hotkeys = Hotkeys();
			hotkeys.OnKeyClick("Jump");
			Assert.Equal(hint, hotkeys.ChangeKey(code));
			hotkeys.SaveHotkeysToData();
			Assert.Equal(KeyCode.LeftAlt, Bound("Jump"));
			Assert.Null(Game.UI.Get<UICommonDialog>());
		}

		string AddMod()
		{
			var folder = Path.Combine(Folder("Mod"), "Test");
			Directory.CreateDirectory(Path.Combine(folder, "Config", "TextFiles"));
			File.WriteAllText(Path.Combine(folder, "Mod.config"), "{\"Id\":\"TestMod\",\"Name\":\"測試模組\"}");
			File.WriteAllText(Path.Combine(folder, "Config", "TextFiles", "StringTableItem.txt"), "Id\tStringValue\nSaving\t模組存檔\n");
			return folder;
		}

		[Fact]
		public void ModsAreListedAndSwitched()
		{
			var folder = AddMod();
			var fsm = MainFsm();
			fsm.SendEvent(MainStateMachine.TITLE);
			Click(Game.UI.Get<UITitle>(), "btnMod");
			PlayerLoop.Run(5);

			// the cells (the scroll's content is prefab content, absent here)
			var cells = UnityEngine.Object.FindObjectsOfType<WgMod>().Where(c => c.name.EndsWith("(Clone)")).ToArray();
			Assert.Equal(2, cells.Length);
			cells.Last().Confrim.DownEvent.Invoke();
			for (int i = 0; i < 3000 && Game.UI.Get<UIMod>() != null; i++)
			{
				PlayerLoop.Frame();
				System.Threading.Thread.Sleep(1);
			}

			Assert.Equal("TestMod", Game.Mod.GetCurrentModInfo().Id);
			Assert.Equal(folder, Game.Mod.GetCurrentModPath());
			Assert.Equal("模組存檔", Game.Data.GetString("Saving"));
			Assert.Contains("\"CurrentMod\":\"TestMod\"", File.ReadAllText(SystemSetting.FileName));
			Assert.Null(Game.UI.Get<UIMod>());
		}

		[Fact]
		public void AMissingModFallsBackToTheGame()
		{
			AddMod();
			Game.Mod.Refresh();
			Wait(() => Game.Mod.SetMod("TestMod"));
			var mod = Wait(() => Game.Mod.SetMod("Gone"));
			Assert.Equal("J2", mod.Id);
			Assert.Equal("J2", Game.Setting.CurrentMod);
			Assert.Equal(string.Empty, Game.Mod.GetCurrentModPath());
			Assert.Equal("存檔中", Game.Data.GetString("Saving"));
		}

		[Fact]
		public void HelpTreeAndPage()
		{
			var help = new HelpController(null, null);
			System.Collections.Generic.List<TreeNode> tree = null;
			System.Collections.Generic.List<HelpItem> page = null;
			help.GenerateTreeView = nodes => tree = nodes;
			help.OnHelpCellClick = (title, sprite, items) => page = items;
			help.UpdateTree();
			help.ExtendTreeNode(HelpCatalogType.Game_Time);

			Assert.Contains(tree.Find(n => n.ID == "1").Childrens, n => n.ID == "102");
			Assert.Equal(new[] { "HelpTime1", "HelpTime2" }, page.Select(i => i.Id).OrderBy(i => i));
		}

		[Fact]
		public void MainTabsOpenTheirFormsAndShowNewHints()
		{
			MainFsm();
			CreatePlayer();
			Game.Teammates.AddByEntityID(GameConfig.PlayerTag);
			Game.PlayData.Quest.NewAcceptQuest.Add("Quest1");
			var main = Game.UI.Open<UIMain>();
			var controller = (UIMainController)typeof(UIBaseTabs).GetField("controller", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main);
			main.transform.Find("tipParent").gameObject.AddComponent<HorizontalLayoutGroup>();
			var hints = new bool[6];
			controller.ShowNewHint += (tab, show, text) => hints[tab] = show;
			PlayerLoop.Run(20);
			Assert.Equal(new[] { false, false, false, true, false, false }, hints);

			Game.PlayData.PlayerInventory.Add(new InventoryEx { ItemId = "Herb", IsNew = true }, 1);
			Assert.True(hints[(int)UITab.Team]);

			main.OpenUIForm((int)UITab.Achievement);
			Assert.NotNull(Game.UI.Get<UIAchievement>());
			main.OpenUIForm((int)UITab.Alchemy);
			Assert.Null(Game.UI.Get<UIAchievement>());
			Assert.NotNull(Game.UI.Get<UIAlchemy>());
		}
	}
}
