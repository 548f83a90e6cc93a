using System.IO;
using System.Reflection;
using Fenratro.Data;
using Fenratro.FSM.Main;
using Fenratro.Platform;
using Fenratro.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Fenratro.Tests
{
	public class StartTests : GameTest
	{
		[Fact]
		public void BootRefusesAtThePlatformCheckAndQuits()
		{
			PlayerLoop.Reset();
			Set("Kernel", null);
			typeof(Game).GetMethod("OnBeforeSceneLoad", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			Assert.IsType<WeGamePlatform>(Game.Platform);
			Assert.Same(Game.MainObject, GameObject.Find(GameConfig.MainGameObjectName));
			Assert.True(PlayerLoop.QuitRequested);
			Assert.Null(Game.Kernel);
		}

		[Fact]
		public void MainSceneStartsANewGameWithoutSaveEvenWithAchievementsAndTheTitleWithOne()
		{
			MainFsm();
			MainScene();
			Game.Achievement.SaveData();
			SceneManager.LoadSceneAsync("Main", LoadSceneMode.Additive);
			PlayerLoop.Frame();
			Assert.NotNull(Game.UI.Get<UICreatePlayer>());
			Assert.Null(Game.UI.Get<UITitle>());

			Game.Platform.SaveFile(Game.PlayData, GameConfig.GetSaveFilePath(SaveType.Manual, 1));
			SceneManager.LoadSceneAsync("Main", LoadSceneMode.Additive);
			PlayerLoop.Frame();
			Assert.IsType<Title>(Game.FSM.enabledState);
			Assert.NotNull(Game.UI.Get<UITitle>());
		}

		[Fact]
		public void TablesLoadWithLinksStringsAndReloadOnModSwitch()
		{
			var player = Game.Data.Get<CharacterPropertyItem>(GameConfig.PlayerTag);
			Assert.Equal(100, player.Property[CharacterProperty.Money]);
			Assert.Equal(2, player.Inventory["n0001"]);
			Assert.Same(Game.Data.Get<FormulaItem>("fm_level_exp"), player.LevelFormula);
			Assert.Equal("存檔中", Game.Data.GetString("Saving"));

			var mod = Folder("Mod", "m1");
			Folder("Mod", "m1", "Config", "TextFiles");
			File.WriteAllText(Path.Combine(mod, "Mod.config"), "{\"Id\":\"m1\",\"Name\":\"M1\"}");
			File.WriteAllText(Path.Combine(mod, "Config", "TextFiles", "StringTableItem.txt"), "Id\tStringValue\nSaving\t模組存檔中\n");
			Game.Mod.Refresh();
			Wait(() => Game.Mod.SetMod("m1"));
			Assert.Equal("模組存檔中", Game.Data.GetString("Saving"));
			Assert.NotNull(Game.Data.Get<CharacterPropertyItem>(GameConfig.PlayerTag));
		}

		[Fact]
		public void TitleButtonsReachNewGameLoadAndExit()
		{
			MainFsm();
			PlayerLoop.Frame();
			Game.FSM.SendEvent(MainStateMachine.TITLE);
			var title = Game.UI.Get<UITitle>();
			Click(title, "btnLoad");
			Assert.NotNull(Game.UI.Get(typeof(UISaveLoad).Assembly.GetType("Fenratro.UI.UILoad")));
			Click(title, "btnExit");
			Assert.True(PlayerLoop.QuitRequested);
			Click(title, "btnNewGame");
			Assert.Null(Game.UI.Get<UITitle>());
			Assert.NotNull(Game.UI.Get<UICreatePlayer>());
		}

		static void Click(UIForm form, string button)
		{
			var field = form.GetType().GetField(button, BindingFlags.NonPublic | BindingFlags.Instance);
			((WgButton)field.GetValue(form)).Confrim.DownEvent.Invoke();
		}
	}
}
