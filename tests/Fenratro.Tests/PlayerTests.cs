using System.Collections.Generic;
using Fenratro.Features;
using Fenratro.Data;
using Fenratro.UI;
using Ninject;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
	public class PlayerTests : GameTest
	{
		[Fact]
		public void CreationAnswersSetFlagsAndStatsAndFinishingWritesThePlayer()
		{
			var controller = Game.Kernel.Get<CreatePlayerController>();
			var questions = new List<string>();
			controller.CreateQuestCell += (no, question, options, selected) => questions.Add(question.Id + ":" + options.Count);
			controller.CreateQuestions();
			Assert.Equal(new[] { "q1:2" }, questions);

			controller.SetQuestionResult(new Dictionary<string, int> { { "q1", 0 } });
			Assert.True(controller.SetPlayerName("張", "三"));
			var character = controller.GetCharacter("張", "三");
			controller.FinishCreatePlayer(character);
			Game.Achievement.ApplyGameFlag();

			Assert.Equal("張三", Game.PlayData.PlayerSurname + Game.PlayData.PlayerName);
			Assert.Equal(1, Game.Blackboard.GetEntry<int>("Brave"));
			Assert.False(Game.Blackboard.EntryList().ContainsKey("Wise"));
			var sword = Game.Data.Get<CharacterPropertyItem>(GameConfig.PlayerTag).Property[CharacterProperty.Sword];
			Assert.InRange(sword, GameConfig.CreatePlayerSkillPropertyMin + 5, GameConfig.CreatePlayerSkillPropertyMax + 5);
		}

		[Fact]
		public void LoadingBuildsThePlayerEntityWithItsCharacter()
		{
			var entity = CreatePlayer();
			var character = entity.GetComponent<CharacterData>();
			Assert.Same(Game.PlayData.Player, character.Character);
			Assert.Equal(100, character.Data[CharacterProperty.Money].Value);
			Assert.Equal(2, Game.PlayData.PlayerInventory.Find(i => i.ItemId == "n0001").Count);
			Assert.Equal("e0001", character.Equip[EquipType.MajorWeapon].ItemId);
			Assert.Equal(GameObject.FindGameObjectWithTag(GameConfig.PlayerTag).transform.position, entity.GetComponent<PositionComponent>().Position);
			Assert.Same(entity, Game.EntityManager.GetPlayerEntity());
		}
	}
}
