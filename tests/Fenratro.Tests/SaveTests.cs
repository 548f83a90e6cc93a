using System.Globalization;
using Fenratro.Data;
using Ninject;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
	public class SaveTests : GameTest
	{
		[Theory]
		[InlineData(null)]
		[InlineData("de-DE")]
		public void ASavedSlotReadsBackEqualAndItsHeaderIsListed(string culture)
		{
			var system = CultureInfo.CurrentCulture;
			if (culture != null)
				CultureInfo.CurrentCulture = new CultureInfo(culture);
			try
			{
				MainFsm();
				Game.Data.Get<CharacterPropertyItem>(GameConfig.PlayerTag).Property[CharacterProperty.Money] = 250;
				CreatePlayer();
				new GameObject("MainCamera") { tag = "MainCamera" }.AddComponent<Camera>();
				Game.PlayData.PlayerInventory.Add(new InventoryEx { ItemId = "n0001" }, 3);
				Game.Blackboard.SetEntry("Brave", 2);
				Game.PlayData.Quest.InProgressQuest.Add("q0001");
				Game.PlayData.Quest.TrackedQuestID = "q0001";
				Game.PlayData.PlayerPostioion = new Vector3(1.5f, 2f, -3.25f);

				var header = Wait(() => Game.Save(1, SaveType.Manual, false));
				var path = GameConfig.GetSaveFilePath(SaveType.Manual, 1);
				Assert.Equal("q0001", Game.Platform.GetFileInfo(path).TrackedQuestID);
				Assert.Equal(header.TotalTime, Game.Platform.GetFileInfo(path).TotalTime);

				var saved = Game.PlayData;
				Game.Load(1, SaveType.Manual);
				Until(() => Game.PlayData != saved);
				var loaded = Game.PlayData;
				var player = loaded.Character[GameConfig.PlayerTag];
				Assert.Equal(250, player.Data[CharacterProperty.Money].Value);
				Assert.Equal(5, player.Inventory.Find(i => i.ItemId == "n0001").Count);
				Assert.Equal(2, loaded.Flag["Brave"]);
				Assert.Equal(new[] { "q0001" }, loaded.Quest.InProgressQuest);
				Assert.Equal(new Vector3(1.5f, 2f, -3.25f), loaded.PlayerPostioion);
				Assert.Same(loaded, Game.Kernel.Get<GameData>());
			}
			finally
			{
				CultureInfo.CurrentCulture = system;
			}
		}
	}
}
