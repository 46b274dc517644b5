using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class AdventureTests : GameTest
	{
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

		/// <summary>
		/// The quick start into the hub on the given season day with one story quest (Misery Loves Company unless
		/// given) and the dev build's day-end shortcut (left shift + Y).
		/// </summary>
		void BootQuestDay(int day, string extraConfig = "", QuestType quest = QuestType.Story_MiseryLovesCompany)
		{
			BootQuickStart("adventureMode = true\noverrideSeasonDay = true\nseasonDay = " + day
				+ "\nquestOverrides = " + quest + "\nbuildMode = Dev\n" + extraConfig);
			Program.Run("loadmode overworld");
			Advance(8f);
		}

		/// <summary>The quest day of Scheme Team (Remmy's) with a bot, and a second controller that drops in for it.</summary>
		void BootQuestDayWithASecondPlayer()
		{
			BootQuestDay(1, "botCount = 1\n", QuestType.Story_SchemeTeam);
			Program.AttachDevice("Controller 2");
			Program.Run("press 2 Action1");
			Advance(1f);
		}

		/// <summary>Presses on through the dialogue (and panels that wait for any button) until the condition holds.</summary>
		static void ReadUntil(Func<bool> condition, int maxPresses = 40)
		{
			for (int i = 0; i < maxPresses && !condition(); i++)
			{
				Program.Run("press 1 Action1");
				Advance(2f);
			}
			Assert.True(condition());
		}

		/// <summary>Scores for red with two seconds left, waits for the match select and goes on with Next Match.</summary>
		static void WinTheSoccerMatchAndGoOn()
		{
			Program.Run("settimer 2");
			Program.Run("trigger RedGoal SoccerBall(Clone)");
			Advance(5f);
			ReadUntil(() => GameManager.GSM.IsInState(GameStateType.NextMatchSelect));
			Advance(2f);
			Program.Run("click NextMatchButton(Clone)");
		}

		/// <summary>
		/// A new adventure: Scout's welcome, the dash press at the gym door, and the gym's tutorial, completed by the
		/// gym's own pieces as the player meets Scout, stomps the button, kicks at the targets and punches the bags;
		/// each step's task waits on its progress key, counted from the task's default.
		/// </summary>
		[Fact]
		public void NewAdventureWelcomesThePlayerAndTheGymTutorialCompletesStepByStep()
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

			ReadDialogue(2);
			Program.Run("press 1 Action1");
			Program.Run("reach TargetGameSpot");
			Program.Run("trigger TargetGameSpot Player0");
			ReadDialogue(2);
			// The stomp: a jump, then a pound in the air onto the button.
			Program.Run("reach StompSensor");
			Program.Run("press 1 Action1");
			Advance(0.2f);
			Program.Run("press 1 Action1");
			Advance(0.05f);
			Program.Run("trigger StompSensor Player0");
			Advance(2f);
			// The targets' task shows its key from the default 0, counts each hit, and ends at two.
			Func<string, bool> taskShows = text => UIManager.GetPanel<PanelQuest>().GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(t => t.text == text);
			Assert.True(taskShows("Hit the targets! 0/2"));
			Program.Run("collide GymTarget0 p1 5");
			Advance(1f);
			Assert.True(taskShows("Hit the targets! 1/2"));
			Assert.False(UIManager.GetPanel<PanelDialogue>().gameObject.activeSelf);
			Program.Run("collide GymTarget1 p1 5");
			Advance(2f);
			Assert.True(UIManager.GetPanel<PanelDialogue>().gameObject.activeSelf);
			ReadDialogue(2);
			Program.Run("reach PunchingBagsSpot");
			Program.Run("trigger PunchingBagsSpot Player0");
			Advance(1f);
			ReadDialogue(2);
			for (int i = 0; i < 6; i++)
			{
				Assert.False(GameObject.Find("GymExit"));
				Program.Run("collide PunchingBag" + i % 2 + " p1 5");
			}
			Advance(1f);
			ReadDialogue(2);

			Program.Run("reach GymExit");
			Program.Run("press 1 Action3");
			Advance(6f);
			Assert.True(GameManager.GSM.IsInState(GameStateType.HatShopTutorial));
			AssertRanClean();
		}

		/// <summary>
		/// A quest starts at its giver and sets its task; meeting Peck ends the task, and offending Piotr (the branch a
		/// new season takes) sends the quest to a match against Piotr and Peck in the biome's arena; the match's win
		/// returns to the hub and credits the quest's hat coins; as the day's first quest it leaves the day going on.
		/// </summary>
		[Fact]
		public void AQuestMatchReturnsToTheHubAndCreditsItsCoinsWhileTheDayGoesOn()
		{
			BootQuestDay(1);
			PlayerInfo info = PlayerManager.GetPlayerInfos().Single();
			// The seed makes the match's random mode Soccer.
			Program.Run("seed 5");
			Program.Run("reach Piotr");
			Program.Run("press 1 Action3");
			Advance(6f);
			Quest quest = AdventureManager.QuestInProgress;
			Assert.Equal(QuestType.Story_MiseryLovesCompany, quest.GetQuestType());
			ReadDialogue(2);
			Assert.True(TaskManager.AnyTasksWithContext(quest));
			Program.Run("reach Peck");
			Advance(3f);
			Assert.False(TaskManager.AnyTasksWithContext(quest));
			ReadUntil(() => GameManager.GSM.IsInState(GameStateType.Soccer));
			Advance(5f);
			// Day 1's quest goes to the day's new biome, the jungle, and its match to the jungle's arena.
			Assert.Equal(GameScenes.ArenaLoader_Jungle, GameManager.GSM.GetStackedState<GameStateGameMode>().GetLevelToLoad());

			WinTheSoccerMatchAndGoOn();
			ReadUntil(() => GameManager.GSM.IsInState(GameStateType.Overworld) && info.saveData.hatCoins > 0);
			Advance(5f);

			// The day's first quest: the day goes on.
			Assert.True(GameManager.GSM.IsInState(GameStateType.Overworld));
			Assert.Equal(1, AdventureManager.GetCurrentDay());
			Assert.Equal(new[] { QuestType.Story_MiseryLovesCompany }, AdventureManager.GetQuestTypesCompleteToday());
			Assert.Null(AdventureManager.QuestInProgress);
			Assert.True(quest.GetHatCoins() > 0);
			Assert.Equal(quest.GetHatCoins(), info.saveData.hatCoins);
			AssertRanClean();
		}

		/// <summary>Rap Revisionist puts the players on Red beside BonBon against Flop: their win plays the quest's win line.</summary>
		[Fact]
		public void WinningBesideBonBonPlaysTheRapQuestsWinLine()
		{
			BootQuestDay(1, quest: QuestType.Story_RapRevisionist);
			// The seed makes the match's random mode Soccer.
			Program.Run("seed 13");
			Program.Run("reach Flop");
			Program.Run("press 1 Action3");
			Advance(6f);
			Quest quest = AdventureManager.QuestInProgress;
			ReadUntil(() => TaskManager.AnyTasksWithContext(quest));
			Program.Run("reach Flop");
			ReadUntil(() => GameManager.GSM.IsInState(GameStateType.Soccer));
			Advance(5f);

			WinTheSoccerMatchAndGoOn();
			Func<string, bool> shows = line => UIManager.GetPanel<PanelDialogue>().GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(t => t.text == line);
			ReadUntil(() => shows("SimpleStoryQuest.winDialogue") || shows("SimpleStoryQuest.loseDialogue"));
			Assert.True(shows("SimpleStoryQuest.winDialogue"));
			AssertRanClean();
		}

		/// <summary>
		/// Player 2 has walked off (still within the respawn distance) when the lead starts a quest: each dialogue of
		/// the intro sends the players to their listen spots again, and the lead reads on quickly while player 2 is
		/// still on the way; the intro plays through to the quest's task.
		/// </summary>
		[Fact]
		public void AQuestIntroReadQuicklyGoesOnWhileASecondPlayerWalksToTheirListenSpot()
		{
			BootQuestDayWithASecondPlayer();
			Program.Run("reach Remmy");
			Program.Run("reach Remmy 2");
			Program.Run("stick 2 left 0 -1");
			Advance(4f);
			Program.Run("stick 2 left 0 0");
			Program.Run("press 1 Action3");
			for (int i = 0; i < 40; i++)
			{
				Advance(0.25f);
				Program.Run("press 1 Action1");
			}
			Assert.True(TaskManager.AnyTasksWithContext(AdventureManager.QuestInProgress));
			AssertRanClean();
		}

		[Fact]
		public void EndingTheDayCreditsItsQuestsAndTheNewsShowLeadsToTheNextDay()
		{
			BootQuestDay(1);
			Program.Run("trigger ExploreHubFront Player0");
			Program.Run("key LeftShift Y");
			Advance(8f);

			Assert.True(GameManager.GSM.IsInState(GameStateType.AdventureDayEnd));
			Assert.Equal(new[] { QuestType.Story_MiseryLovesCompany }, AdventureManager.GetQuestTypesCompleteToday());
			ReadUntil(() => UIManager.GetPanel<PanelDayEnd>().gameObject.activeSelf);
			// The results count up to the day's figures: a tenth of the island explored.
			Advance(6f);
			Assert.Equal("10%", ((TMPro.TextMeshProUGUI)SceneFiller.Get(UIManager.GetPanel<PanelDayEnd>(), "_islandExploredProgressText")).text);
			ReadUntil(() => GameManager.GSM.IsInState(GameStateType.Overworld));
			Advance(3f);

			Assert.Equal(2, AdventureManager.GetCurrentDay());
			Assert.Empty(AdventureManager.GetQuestTypesCompleteToday());
			Assert.Equal(new[] { QuestType.Story_MiseryLovesCompany }, AdventureManager.GetActiveQuestMap().Keys.ToArray());
		}

		/// <summary>
		/// Medals by the season's stats, on a season with no match played and no hat unlocked: athleticism (matches won
		/// per played, none played: third), sportsmanship by the share of NPCs helped (half: second), curiosity by the
		/// island explored (none: third), style (no hats: third); first pays 15 coins, second 10, third 5. Winning the
		/// tie-breaker pays 20 more. The credits' words can be hit loose, and a player who dies there respawns.
		/// </summary>
		[Fact]
		public void TheFinaleAwardsMedalsByTheSeasonsStatsThenTheCreditsReturnToTheMenu()
		{
			BootQuestDay(AdventureManager.DaysInSeason);
			GameSave save = PlatformServices.GetGameSave();
			PlayerInfo info = PlayerManager.GetPlayerInfos().Single();
			// Ending the day credits the quest: Piotr helped, Peck hurt (one of two NPCs helped). The seed makes the
			// three tie-breaker modes on offer (three of the four allowed, CTF aside) include Soccer.
			Program.Run("seed 5");
			Program.Run("key LeftShift Y");
			Advance(8f);
			Assert.True(GameManager.GSM.IsInState(GameStateType.AdventureFinale));

			var responses = (System.Collections.Generic.List<TMPro.TextMeshProUGUI>)SceneFiller.Get(UIManager.GetPanel<PanelDialogue>(), "_spawnedResponses");
			ReadUntil(() => responses.Count > 0);
			Assert.Equal(5 + 10 + 5 + 5, info.saveData.hatCoins);

			// The tie-breaker: the player picks Soccer and scores for red.
			int soccer = responses.FindIndex(r => r.text == "Soccer");
			Assert.True(soccer >= 0);
			for (int i = 0; i < soccer; i++)
			{
				Program.Run("stick 1 left 0 -1");
				Advance(0.1f);
				Program.Run("stick 1 left 0 0");
				Advance(0.1f);
			}
			Program.Run("press 1 Action1");
			Advance(8f);
			Assert.True(GameManager.GSM.IsInState(GameStateType.Soccer));
			WinTheSoccerMatchAndGoOn();
			Advance(8f);

			ReadUntil(() => GameManager.GSM.IsInState(GameStateType.Credits));
			Assert.Equal(5 + 10 + 5 + 5 + 20, info.saveData.hatCoins);
			Assert.Equal(0, AdventureManager.GetCurrentDay());
			Assert.Equal(1f, save.GetGlobalStat(GameStats.WinAdventureMode));
			// The credits' words break out as hittable pieces; a hit sets one loose from the scroll.
			for (int i = 0; i < 25 && !GameObject.Find("ThanksText"); i++)
			{
				Advance(1f);
			}
			Program.Run("collide ThanksText p1 5");
			GameObject word = GameObject.Find("ThanksText");
			Assert.False(word.GetComponent<Rigidbody>().isKinematic);
			Assert.False(word.transform.IsChildOf(GameObject.Find("CreditPanes").transform));
			// A player who dies in the credits comes back at the respawn point.
			Program.Run("killplayers");
			Advance(3f);
			Assert.Contains(PlayerManager.GetSpawnedPlayers(), p => p.GetInfo() == info);
			ReadUntil(() => GameManager.GSM.IsInState(GameStateType.MainMenu));
			AssertRanClean();
		}

		/// <summary>
		/// Free play from the menu: player select over the hub, the eight players on separate spots at the hub's
		/// entrance, the gates of the biomes the save holds open, no commentary bubble, and a door that saves and switches
		/// to its room.
		/// </summary>
		[Fact]
		public void TheFreeHubSpawnsAtTheEntranceOpensSavedBiomesAndADoorSavesAndSwitches()
		{
			Directory.CreateDirectory(DataPath);
			File.WriteAllText(Path.Combine(DataPath, SausageSoccerPrefs.ConfigFileName), "buildMode = Dev");
			Boot();
			Program.Run("click CloseTitleButton");
			Advance(1f);
			// The unlock sequence's first biome arena, earned with the dev build's unlock key.
			EarnUnlocksWithTheDevKey(() => PlatformServices.GetGameSave().GetUnlockedBiomes().Count > 1, 40);
			Assert.Equal(new[] { Biome.Hub, Biome.Jungle }, PlatformServices.GetGameSave().GetUnlockedBiomes());
			Program.Run("click FreeHubButton");
			Advance(2f);
			Assert.True(GameManager.GSM.IsInState(GameStateType.PlayerSelect));
			Program.Run("stick 1 left 0 1");
			Advance(0.65f);
			Program.Run("stick 1 left 0 0");
			Program.Run("press 1 Action1");
			for (int i = 0; i < 7; i++)
			{
				Program.Run("press 1 RightBumper");
			}
			Program.Run("press 1 Command");
			// Looked at as they land, before the bots wander off.
			for (int i = 0; i < 80 && PlayerManager.GetSpawnedPlayers().Count < 8; i++)
			{
				Advance(0.1f);
			}

			Assert.True(GameManager.GSM.IsInState(GameStateType.Overworld));
			Transform entrance = UnityEngine.Object.FindObjectsOfType<EntranceSpawnsTag>().Single(e => e.name == "EntranceEntranceHub").transform;
			Vector3[] spots = PlayerManager.GetSpawnedPlayers().Select(p => p.GetPhysics().transform.position).ToArray();
			Assert.Equal(8, spots.Length);
			Assert.All(spots, spot => Assert.True(Vector3.Distance(spot, entrance.position) < 4f));
			Assert.All(spots, spot => Assert.Single(spots, other => Vector3.Distance(spot, other) < 0.5f));
			Advance(5f);
			Assert.Equal(new[] { "JungleGate" }, GameObject.Find("Overworld").GetComponentsInChildren<BiomeGate>(true)
				.Where(g => !g.gameObject.activeSelf).Select(g => g.name).ToArray());
			// A fresh save has commentary locked and off: the commentary root hides the bubbles.
			Assert.Null(UnityEngine.Object.FindObjectOfType<CommentaryTrigger>());

			string saveFile = Directory.GetFiles(DataPath, "*.sausage").Single();
			File.Delete(saveFile);
			Program.Run("reach ToHatShop_SideRoom");
			Program.Run("press 1 Action3");
			Advance(6f);
			Assert.True(GameManager.GSM.IsInState(GameStateType.SideRoom));
			Assert.True(File.Exists(saveFile));
			AssertRanClean();
		}

		/// <summary>
		/// A second controller drops in for the bot and stays put while the lead walks off: once it is out of the
		/// camera's view and farther than the respawn distance it is respawned, once, and comes down where the camera
		/// looks, in view beside the lead.
		/// </summary>
		[Fact]
		public void AStragglerOutOfViewIsRespawnedOnceAndLandsInView()
		{
			BootQuestDayWithASecondPlayer();
			Player lead = PlayerManager.GetLeadPlayer();
			Player straggler = PlayerManager.GetSpawnedPlayers().Single(p => p != lead);
			Assert.True(straggler.GetInfo().IsHuman());
			Assert.True(straggler.GetSkinnedMeshRenderer().isVisible);

			Program.Run("reach Remmy");
			Assert.True(Vector3.Distance(straggler.transform.position, lead.transform.position) > Tweakables.Player.overworldDistFromLeadToRespawn);
			int respawns = 0;
			bool respawning = false;
			for (int i = 0; i < 60; i++)
			{
				Advance(0.25f);
				bool now = straggler.GetPhysics().IsInState(PhysicsStateType.Respawn);
				respawns += now && !respawning ? 1 : 0;
				respawning = now;
			}

			Assert.Equal(1, respawns);
			Assert.True(straggler.GetPhysics().IsInState(PhysicsStateType.Grounded));
			Assert.True(straggler.GetSkinnedMeshRenderer().isVisible);
			Assert.True(Vector3.Distance(straggler.GetPhysics().transform.position, lead.GetPhysics().transform.position) < 2f);
			AssertRanClean();
		}

		/// <summary>
		/// The unlock hall's books: the one in reach stays usable while it blocks the others, and it lists every hat
		/// with the locked ones as "???" until it is closed.
		/// </summary>
		[Fact]
		public void AnUnlockBookBlocksTheOthersWhileHoveredAndListsLockedHatsAsUnknown()
		{
			BootQuestDay(1);
			Program.Run("reach ToUnlockHall_SideRoom");
			Program.Run("press 1 Action3");
			Advance(6f);
			Assert.True(GameManager.GSM.IsInState(GameStateType.SideRoom));
			Program.Run("reach HatBook");
			Advance(0.5f);

			PlayerManualInput input = PlayerManager.GetSpawnedPlayers().Single().GetManualInput();
			UnlockBookTrigger[] books = UnityEngine.Object.FindObjectsOfType<UnlockBookTrigger>();
			Assert.Same(books.Single(b => b.GetUnlockType() == UnlockType.Hat), input.GetTargetInteract());
			Assert.All(books, b => Assert.Equal(b.GetUnlockType() == UnlockType.Hat, b.CanBeUsed(input)));

			Program.Run("press 1 Action3");
			Advance(1f);
			WidgetUnlockBook widget = UnityEngine.Object.FindObjectsOfType<WidgetUnlockBook>().Single(w => w.enabled);
			PlayerSave save = PlayerManager.GetPlayerInfos().Single().saveData;
			var slots = (System.Collections.Generic.List<WidgetUnlockBookSlot>)SceneFiller.Get(widget, "_activeSlots");
			Assert.Equal(Enum.GetValues(typeof(HatType)).Length - 2, slots.Count);
			Assert.All(slots, slot => Assert.Equal(!save.IsHatUnlocked(slot.GetUnlock().hatType),
				((TMPro.TextMeshProUGUI)SceneFiller.Get(slot, "_name")).text == "???"));
			Assert.Contains(slots, slot => save.IsHatUnlocked(slot.GetUnlock().hatType));

			Program.Run("press 1 Action2");
			Advance(2f);
			Assert.False(widget.enabled);
			AssertRanClean();
		}

		/// <summary>The hat cart opens again after a pick: the stick steps right (a page on) and down to another hat each time.</summary>
		[Fact]
		public void TheHatCartChangesHatsAgainInOneVisit()
		{
			BootQuestDay(1);
			PlayerInfo info = PlayerManager.GetPlayerInfos().Single();
			foreach (string stick in new[] { "1 0", "0 -1" })
			{
				Program.Run("reach HatSelectTrigger");
				Program.Run("press 1 Action3");
				Advance(1f);
				HatType before = info.hat;
				Program.Run("stick 1 left " + stick);
				Program.Run("stick 1 left 0 0");
				Advance(1f);
				Assert.NotEqual(before, info.hat);
				Program.Run("press 1 Action1");
				Advance(1f);
			}
			AssertRanClean();
		}

		/// <summary>
		/// The hat shop's roll machine refuses a roll without coins; with the coin post's six it takes the five a roll
		/// costs and puts a new hat on, and refuses the next (six) with one left. At the cart the new hat is the one
		/// selected: the player steps off it and back (each worn as selected) and puts it on.
		/// </summary>
		[Fact]
		public void TheRollMachineSellsANewHatForCoinsAndTheCartPutsItOn()
		{
			BootQuestDay(2);
			PlayerSave save = PlayerManager.GetPlayerInfos().Single().saveData;
			Func<HatType> hat = () => PlayerManager.GetPlayerInfos().Single().hat;
			var hats = save.GetUnlockedHats().ToList();
			void Use(string target, float seconds)
			{
				Program.Run("reach " + target);
				Program.Run("press 1 Action3");
				Advance(seconds);
			}
			void Step(string stick)
			{
				Program.Run("stick 1 left " + stick);
				Program.Run("stick 1 left 0 0");
				Advance(1f);
			}

			Use("ToHatShop_SideRoom", 8f);
			Use("HatRollTrigger", 6f);
			Assert.Equal(hats, save.GetUnlockedHats());
			Assert.Equal(0, save.hatCoins);
			Use("HatShopToHub", 8f);
			Program.Run("reach CoinPost");
			for (int i = 0; i < 3; i++)
			{
				Program.Run("collide CoinPost p1 3");
				Advance(1f);
			}
			Use("ToHatShop_SideRoom", 8f);
			Use("HatRollTrigger", 6f);
			HatType rolled = hat();
			hats.Add((int)rolled);
			Assert.Equal(hats, save.GetUnlockedHats());
			Assert.Equal(6 - 5, save.hatCoins);
			Use("HatRollTrigger", 6f);
			Assert.Equal(hats, save.GetUnlockedHats());
			Assert.Equal(1, save.hatCoins);

			Use("HatSelectTrigger", 1f);
			Step("0 -1");
			Assert.NotEqual(rolled, hat());
			Step("0 1");
			Program.Run("press 1 Action1");
			Advance(1f);
			Assert.Empty(UnityEngine.Object.FindObjectsOfType<WidgetHatSelect>());
			Assert.Equal(rolled, hat());
			Assert.Equal(rolled, save.lastWornHat);
			AssertRanClean();
		}

		/// <summary>With commentary on (the dev build's unlock), the dash press at a bubble plays it, marks it heard, and plays it again.</summary>
		[Fact]
		public void TheDashPressAtACommentaryBubblePlaysItAndMarksItHeard()
		{
			BootQuestDay(1, "unlockCommentary = true\n");
			CommentaryTrigger bubble = UnityEngine.Object.FindObjectOfType<CommentaryTrigger>();
			var sound = (GameSound)SceneFiller.Get(bubble, "_commentarySound");
			Assert.False(PlatformServices.GetGameSave().HasHeardCommentary(sound));
			int plays = 0;
			bubble.InteractCallback += () => plays++;

			for (int i = 1; i <= 2; i++)
			{
				Program.Run("reach CommentaryTrigger");
				Program.Run("press 1 Action3");
				Advance(1f);
				Assert.Equal(i, plays);
			}

			Assert.True(PlatformServices.GetGameSave().HasHeardCommentary(sound));
			Assert.Equal(sound, CommentaryTrigger._lastPlayedSound);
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
		public void HubToysPayTheirCoinsOnceTheirConditionIsMetAndAChatPlaysAndEnds()
		{
			BootQuestDay(2);
			// Through the hat shop and back: the coin post reads the finished tutorial when the hub loads.
			Program.Run("reach ToHatShop_SideRoom");
			Program.Run("press 1 Action3");
			Advance(6f);
			Program.Run("reach HatShopToHub");
			Program.Run("press 1 Action3");
			Advance(8f);
			Player player = PlayerManager.GetSpawnedPlayers().First(p => p.GetInfo().IsHuman());
			Func<int> coins = () => player.GetInfo().saveData.hatCoins;

			// A chat with an NPC outside its quest plays its line and ends on the reader's press; the NPC talks again.
			Program.Run("reach Peck");
			Program.Run("press 1 Action3");
			Advance(3f);
			Assert.True(UIManager.GetPanel<PanelDialogue>().gameObject.activeSelf);
			ReadUntil(() => !UIManager.GetPanel<PanelDialogue>().gameObject.activeSelf);
			Program.Run("reach Peck");
			Program.Run("press 1 Action3");
			Advance(3f);
			Assert.True(UIManager.GetPanel<PanelDialogue>().gameObject.activeSelf);
			ReadUntil(() => !UIManager.GetPanel<PanelDialogue>().gameObject.activeSelf);

			// The hoop pays only a ball dropping in from above.
			Program.Run("reach Basketball");
			Program.Run("fling Basketball 0 4 0");
			Program.Run("trigger BasketballHoop Basketball");
			Advance(1f);
			Assert.Equal(0, coins());
			Program.Run("fling Basketball 0 -4 0");
			Program.Run("trigger BasketballHoop Basketball");
			Advance(2f);
			Assert.Equal(3, coins());

			// The coin post pays 3, 2, 1, then nothing; a soft touch pays nothing.
			Program.Run("reach CoinPost");
			Program.Run("collide CoinPost p1 0.2");
			foreach (int paid in new[] { 3, 2, 1, 0 })
			{
				int before = coins();
				Program.Run("collide CoinPost p1 3");
				Advance(1f);
				Assert.Equal(paid, coins() - before);
			}

			// The target game pays the last hitter once every target is broken.
			Program.Run("stick 1 right 1 0");
			int start = coins();
			for (int i = 0; i < 3; i++)
			{
				Program.Run("collide p1 TargetBall" + i);
				Program.Run("collide BallTarget" + i + " TargetBall" + i);
				Advance(1f);
				Assert.Equal(start, coins());
			}
			Advance(2f);
			Assert.Equal(start + 5, coins());

			// The swing pays its head hitter each time it goes over the bar; the hit counts the toy's play.
			Program.Run("collide p1 Swing");
			Program.Run("spin Swing 1");
			Advance(2f);
			Assert.Equal(start + 10, coins());
			Assert.Equal(1, AdventureManager.Progress.GetInt("PlayCountSwingset"));
			AssertRanClean();
		}
			/// <summary>
		/// The race's pound button presses only for a pounding player (jump, then jump in the air): a grounded touch
		/// starts nothing. The race lays its ten pickups one after another and pays each taker 5 coins at the tenth.
		/// Explore zones count by their volume; the last one posts OverworldFullyExplored.
		/// </summary>
		[Fact]
		public void OnlyAPoundStartsTheRaceItsPickupsPayAndExploringEveryZonePostsTheStat()
		{
			BootQuestDay(2);
			Player player = PlayerManager.GetSpawnedPlayers().First(p => p.GetInfo().IsHuman());
			Collider body = player.GetPhysics().GetComponent<Collider>();
			Program.Run("reach PoundSensor");
			Program.Run("trigger PoundSensor Player0");
			Advance(0.5f);
			Assert.Null(UnityEngine.Object.FindObjectOfType<CollectiblePickup>());
			GameObject.Find("PoundSensor").SendMessage("OnTriggerExit", body);

			Program.Run("press 1 Action1");
			Advance(0.2f);
			Program.Run("press 1 Action1");
			Advance(0.05f);
			Assert.True(player.GetPhysics().IsInState(PhysicsStateType.Pound));
			Program.Run("trigger PoundSensor Player0");
			for (int i = 0; i < 10; i++)
			{
				Assert.Equal(0, player.GetInfo().saveData.hatCoins);
				Program.Run("trigger CollectiblePickup(Clone) Player0");
			}
			Advance(1f);
			Assert.Equal(5, player.GetInfo().saveData.hatCoins);
			Assert.Null(UnityEngine.Object.FindObjectOfType<CollectibleRace>());

			Program.Run("trigger ExploreHubFront NPCPiotr");
			Assert.Equal(0f, AdventureManager.GetExploreProgress());
			foreach (string zone in new[] { "ExploreHubFront", "ExploreHubCenter", "ExploreJungleEntrance" })
			{
				Program.Run("trigger " + zone + " Player0");
			}
			Assert.Equal(0.6f, AdventureManager.GetExploreProgress(), 3);
			Assert.Equal(0f, PlatformServices.GetGameSave().GetGlobalStat(GameStats.OverworldFullyExplored));
			Program.Run("trigger ExploreSeaEntrance Player0");
			Assert.Equal(1f, PlatformServices.GetGameSave().GetGlobalStat(GameStats.OverworldFullyExplored));
			AssertRanClean();
		}

		/// <summary>
		/// The hub's rides and stat pieces: the cannon takes a rider into the vehicle state and launches him on the jump,
		/// boarding nobody while it swings back; the low-gravity zone lightens a player only while switched on and he is
		/// inside; the posts post their stat for landings on every post in one run (a landing elsewhere starts over);
		/// breaking both buildings posts theirs; the band posts nothing without achievements; entering a biome's
		/// culling group shows its props and hides the others'.
		/// </summary>
		[Fact]
		public void TheHubsRidesAndStatPiecesKeepTheirRules()
		{
			BootQuestDay(2);
			Player player = PlayerManager.GetSpawnedPlayers().First(p => p.GetInfo().IsHuman());
			PlayerPhysics physics = player.GetPhysics();
			GameSave save = PlatformServices.GetGameSave();
			Program.Run("reach PlayerCannon");
			Program.Run("trigger PlayerCannon Player0");
			Assert.True(physics.IsInState(PhysicsStateType.Vehicle));
			Program.Run("press 1 Action1");
			Advance(0.3f);
			Assert.False(physics.IsInState(PhysicsStateType.Vehicle));
			Assert.True(physics.transform.position.y > 0.5f);
			Assert.False(GameObject.Find("PlayerCannon").GetComponent<Collider>().enabled);
			Advance(3f);
			Assert.True(physics.IsInState(PhysicsStateType.Grounded));

			Program.Run("trigger LowGravityZone Player0");
			Assert.Equal(1f, (float)physics.gravityModLens);
			GameObject.Find("LowGravityZone").GetComponent<LowGravityTrigger>().ToggleButton();
			Advance(1.5f);
			Program.Run("trigger LowGravityZone Player0");
			Assert.Equal(0.4f, (float)physics.gravityModLens, 3);
			Program.Run("leave LowGravityZone p1");
			Assert.Equal(1f, (float)physics.gravityModLens);

			void HopTo(string target)
			{
				Program.Run("press 1 Action1");
				Advance(0.1f);
				Program.Run("reach " + target);
				Advance(1.5f);
			}
			Program.Run("reach JumpPost0");
			HopTo("JumpPost1");
			HopTo("Drum");
			HopTo("JumpPost2");
			HopTo("JumpPost0");
			Assert.Equal(0f, save.GetGlobalStat(GameStats.JumpBetweenAllPosts));
			HopTo("JumpPost1");
			Assert.Equal(1f, save.GetGlobalStat(GameStats.JumpBetweenAllPosts));

			foreach (string building in new[] { "HubBuilding0", "HubBuilding1" })
			{
				Assert.Equal(0f, save.GetGlobalStat(GameStats.DestroyAllTinyTokyoBuildings));
				for (int i = 0; i < 3; i++)
				{
					Program.Run("collide " + building + " Player0");
					Advance(1f);
				}
			}
			Assert.Equal(1f, save.GetGlobalStat(GameStats.DestroyAllTinyTokyoBuildings));

			Assert.False(PlatformServices.CurrentPlatform.SupportsAchievements());
			foreach (string instrument in new[] { "Drum", "PianoKey", "Cymbal" })
			{
				Program.Run("collide " + instrument + " p1 5");
			}
			Assert.Equal(0f, save.GetGlobalStat(GameStats.StartedBand));

			Program.Run("trigger JungleAmbience Player0");
			Program.Run("trigger JungleMusic Player0");
			Program.Run("trigger JungleCulling Player0");
			Assert.False(GameObject.Find("JungleTree").GetComponent<Rigidbody>().isKinematic);
			Assert.True(GameObject.Find("HubTree").GetComponent<Rigidbody>().isKinematic);
			Program.Run("trigger HubCulling Player0");
			Assert.True(GameObject.Find("JungleTree").GetComponent<Rigidbody>().isKinematic);
			Assert.Equal("HubCulling", BiomeCullingGroup.GetCurrentGroup().name);
			Advance(1f);
			AssertRanClean();
		}
	}
}
