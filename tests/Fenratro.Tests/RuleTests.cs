using System;
using System.IO;
using System.Reflection;
using Fenratro.Data;
using Fenratro.UI;
using Ninject;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
	public class RuleTests : GameTest
	{
		[Fact]
		public void AutoSaveWritesItsSlotAndAMissingSlotIsReported()
		{
			MainFsm();
			CreatePlayer();
			new GameObject("MainCamera") { tag = "MainCamera" }.AddComponent<Camera>();
			PlayerLoop.Frame();
			Game.AutoSave(SaveType.Auto, false);
			Until(() => Game.Platform.GetFileInfo(GameConfig.GetSaveFilePath(SaveType.Auto, 1)) != null);

			var data = Game.PlayData;
			var log = Logged(() =>
			{
				Game.Load(2, SaveType.Manual);
				PlayerLoop.Frame();
			});
			Assert.Contains("File does not exist : " + GameConfig.GetSaveFilePath(SaveType.Manual, 2), log);
			Assert.Same(data, Game.PlayData);
		}

		[Fact]
		public void AnEmptyOrTakenNameIsRefused()
		{
			var controller = Game.Kernel.Get<CreatePlayerController>();
			string message = null;
			controller.ShowMessage += m => message = m;
			Assert.False(controller.SetPlayerName("皇甫", "登雲"));
			Assert.Equal("此名稱已經被使用過了！", message);

			var form = Game.UI.Open<UICreatePlayer>();
			PlayerLoop.Frame();
			var input = (WgCreatePlayerName)typeof(UICreatePlayer).GetField("wgInputName", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
			string confirmed = null;
			input.onConfirm += (surname, name) => confirmed = surname + name;
			input.SetDefaultName(string.Empty, string.Empty);
			typeof(WgCreatePlayerName).GetMethod("OnConfirmClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(input, null);
			Assert.Null(confirmed);
			Assert.NotNull(Game.UI.Get<UICommonDialog>());
		}

		[Fact]
		public void ARowLinkingToAMissingIdGetsNoLink()
		{
			var folder = Folder("TestTables");
			File.WriteAllText(Path.Combine(folder, "CharacterPropertyItem.txt"), "Id\tLevelFormulaId\nghost\tfm_none\n");
			Game.Data.Reset<CharacterPropertyItem>(Game.Resource, folder + "/");
			Assert.Null(Game.Data.Get<CharacterPropertyItem>("ghost").LevelFormula);
		}
	}
}
