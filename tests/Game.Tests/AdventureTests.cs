using System;
using System.IO;
using System.Linq;
using Host;
using Xunit;

namespace Game.Tests
{
	public class AdventureTests : GameTest, IDisposable
	{
		/// <summary>The prefs asset lives for the whole process: the quick-start values go back for the next test.</summary>
		void IDisposable.Dispose()
		{
			SausageSoccerPrefs.skipMenu = false;
			SausageSoccerPrefs.skinOverride = null;
			SausageSoccerPrefs.adventureMode = false;
			Dispose();
		}

		/// <summary>Boots with the quick-start config a player without player select needs (one human from device 1).</summary>
		void BootQuickStart(string extraConfig = "")
		{
			Directory.CreateDirectory(DataPath);
			File.WriteAllText(Path.Combine(DataPath, "ssc_config.txt"), "skipMenu = true\nskinOverride = Scout\n" + extraConfig);
			Boot();
		}

		static void ReadDialogue(int presses)
		{
			for (int i = 0; i < presses; i++)
			{
				Program.Run("press 1 Action1");
				Advance(1.5f);
			}
		}

		[Fact]
		public void NewAdventureWelcomesThePlayerAndTheDashPressEntersTheGym()
		{
			BootQuickStart();
			Program.Run("click CloseTitleButton");
			Advance(1f);
			Program.Run("click AdventureButton");
			Advance(8f);

			Assert.True(GameManager.GSM.IsInState(GameStateType.AdventureTutorial));
			Assert.True(UIManager.GetPanel<PanelDialogue>().gameObject.activeSelf);
			ReadDialogue(2);
			Advance(3f);
			Assert.False(UIManager.GetPanel<PanelDialogue>().gameObject.activeSelf);
			Assert.False(AdventureManager.Progress.GetBool("HasFinishedTutorial"));

			Program.Run("reach ToGym_GymTutorial");
			Program.Run("press 1 Action3");
			Advance(6f);

			Assert.True(GameManager.GSM.IsInState(GameStateType.GymTutorial));
			Assert.True(AdventureManager.Progress.GetBool("AdventureVisitGym"));
		}

		[Fact]
		public void QuestDayPicksOnlyQuestsOfUnlockedBiomes()
		{
			Boot();
			foreach (QuestType type in Enum.GetValues(typeof(QuestType)).Cast<QuestType>().Where(t => t != QuestType.None))
			{
				AdventureManager.GetStoryQuest(type).requiredBiome = Biome.Desert;
			}
			AdventureManager.GetStoryQuest(QuestType.Story_ArtIsSuffering).requiredBiome = Biome.Jungle;
			AdventureManager.GetStoryQuest(QuestType.Story_CastAway).requiredBiome = Biome.None;
			AdventureManager.GetStoryQuest(QuestType.Story_SpitsPoem).requiredBiome = Biome.Sea;
			AdventureManager.IncrementDay();

			AdventureManager.StartQuestDay();

			Assert.Equal(new[] { QuestType.Story_CastAway, QuestType.Story_ArtIsSuffering },
				AdventureManager.GetActiveQuestMap().Keys.OrderBy(t => t).ToArray());
		}

		[Fact]
		public void TaskConditionsCompareTheProgressKeyWithItsDefaultUntilSet()
		{
			var progress = new ProgressKVP();
			var hits = new ProgressCondition("GymHitTargets", CompareType.GEqual, 2, 0);
			var visited = new ProgressCondition("AdventureVisitGym", CompareType.Equal, true, false);

			progress.SetConditionDefault(hits);
			progress.SetConditionDefault(visited);
			Assert.False(progress.IsMet(hits));
			Assert.False(progress.IsMet(visited));

			progress.SetRelative("GymHitTargets", 1);
			Assert.False(progress.IsMet(hits));
			progress.SetRelative("GymHitTargets", 1);
			progress.Set("AdventureVisitGym", true);
			Assert.True(progress.IsMet(hits));
			Assert.True(progress.IsMet(visited));
		}

		[Fact]
		public void HatCostIsFiveWithTheDefaultHatsAndOneMorePerUnlock()
		{
			var save = new PlayerSave("Player 1");
			Assert.Equal(5, PlayerSave.GetHatUnlockCost(save));

			HatType locked = Enum.GetValues(typeof(HatType)).Cast<HatType>()
				.First(h => h != HatType.None && h != HatType.Random && !save.IsHatUnlocked(h));
			Assert.True(save.UnlockHat(locked));
			Assert.Equal(6, PlayerSave.GetHatUnlockCost(save));
		}
	}
}
