/*
 * Exercises stats and achievements, platform start-up, stat comparisons, Twitch chat commands, the
 * bug report form, the console with its hotkeys, quick start and set-pref commands. Each test
 * boots through the base class, then feeds host lines to Program.Run and frames to Advance.
 * BootWithConfig writes config lines into the test's data folder before booting, to switch on dev
 * build mode or quick start. The explicit Dispose restores the language and clears the Trello
 * address variable before the base cleanup, so a later test does not start in Japanese or with a
 * leftover server address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BelroRen;
using Host;
using TrelloReplacement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>Stats and achievements, Twitch chat, the bug report, the console, hotkeys and quick start.</summary>
	public class DebugTests : GameTest, IDisposable
	{
		/// <summary>
		/// Runs when xunit disposes the test through IDisposable. It restores the state below, then
		/// calls the base cleanup, which unhooks the log listener, resets the engine and deletes
		/// the data folder.
		/// </summary>
		void IDisposable.Dispose()
		{
			// The quick start test switches the language to Japanese with Shift+J; English is set
			// back so the next test starts in English.
			I2.Loc.LocalizationManager.CurrentLanguage = "English";
			// The bug report test points the game at its local server through this variable; null
			// removes the variable from the process environment.
			Environment.SetEnvironmentVariable(DebugSetup.TrelloAddressVariable, null);
			Dispose();
		}

		/// <summary>
		/// Writes one config line per argument and then boots, so the game reads them at start-up.
		/// The folder is created first because the base class only builds the path.
		/// </summary>
		void BootWithConfig(params string[] lines)
		{
			Directory.CreateDirectory(DataPath);
			File.WriteAllLines(Path.Combine(DataPath, SausageSoccerPrefs.ConfigFileName), lines);
			Boot();
		}

		static AchievementData Achievement(string name)
		{
			// Array.Find returns the first entry with a matching name, or the type's default when
			// none matches.
			return Array.Find(PlatformServices.LocalAchievementData, a => a.name == name);
		}

		[Fact]
		public void AStatUnlocksAnAchievementThatTheSaveKeepsAcrossARestart()
		{
			Boot();
			// Turned on before the match ends so the season stat, later read through
			// GetAdventureStat, is counted too.
			SausageSoccerPrefs.adventureMode = true;
			var unlocked = new List<string>();
			// Names are recorded in the order the unlock events arrive, so the assertion below
			// checks order as well as membership.
			GameEvents.AddListener<GameEventAchievementUnlocked>(e => unlocked.Add(e.GetAchievementDatum.name));

			Program.Run("addmode gameover"); // counts MatchesPlayed in the global and the season stats
			// A tenth of a second of frames lets the stat change turn into unlock events before
			// the check.
			Advance(0.1f);
			Assert.Equal(new[] { "First Match", "Season Opener" }, unlocked);
			// One match is not enough for this achievement, so it stays locked.
			Assert.False(Achievement("Seasoned Pro").unlocked);

			AdventureManager.ClearSave(); // a new season drops the season stats; the achievement stays
			// reset returns to the menu, which writes the save; the two seconds of frames let that
			// finish.
			Program.Run("reset");
			Advance(2f);
			// Wiping the engine and booting again from the same data folder makes everything below
			// come from the saved file.
			EngineLoop.Reset();
			Boot();

			// With no fake platform in the config, the game runs on the DRM-free platform.
			Assert.True(PlatformServices.CurrentPlatform is DRMFreePlatform);
			// The cleared season starts its stats at zero, while both unlocked achievements
			// survive.
			Assert.Equal(0f, PlatformServices.GetGameSave().GetAdventureStat(GameStats.MatchesPlayed));
			Assert.True(Achievement("Season Opener").unlocked);
			Assert.True(Achievement("First Match").unlocked);
		}

		[Fact]
		public void TheSteamPlatformWaitsForASteamClientThatNeverComes()
		{
			// fakePlatformID makes the game pick the Steam platform. It cannot initialize without
			// a running client, so start-up stalls: five seconds later it is still unfinished and
			// no save has been written.
			BootWithConfig("fakePlatformID = Steam");
			Advance(5f);

			Assert.IsType<SteamPlatform>(PlatformServices.CurrentPlatform);
			Assert.False(PlatformServices.CurrentPlatform.IsInitialized());
			Assert.False(GameManager.finishedStartUp);
			Assert.False(File.Exists(HostScenes.SaveFilePath));
		}

		[Fact]
		public void StatComparisonsFollowTheirType()
		{
			// GEqual and LEqual include equality; Greater excludes it.
			Assert.True(3f.CompareTo(CompareType.GEqual, 3f));
			Assert.False(3f.CompareTo(CompareType.Greater, 3f));
			Assert.True(2f.CompareTo(CompareType.Less, 3f) && 3f.CompareTo(CompareType.LEqual, 3f));
			Assert.False(0.1f.CompareTo(CompareType.Equal, 0.1f + 1e-7f)); // equality is near-exact
			Assert.True(0.1f.CompareTo(CompareType.NotEqual, 0.1f + 1e-7f));
			// NaN fails both Equal and NotEqual, so NotEqual is not simply the negation of Equal.
			Assert.False(float.NaN.CompareTo(CompareType.Equal, 1f) || float.NaN.CompareTo(CompareType.NotEqual, 1f));
			// Ints use the same comparison types.
			Assert.True(4.CompareTo(CompareType.NotEqual, 3) && !4.CompareTo(CompareType.LEqual, 3));
			Assert.False(true.CompareTo(CompareType.Greater, false)); // bools have no order
			Assert.True(true.CompareTo(CompareType.NotEqual, false));
		}

		[Fact]
		public void ATwitchChannelIsJoinedAndChatCommandsTakeEffect()
		{
			Boot();
			SausageSoccerPrefs.adventureMode = true;
			PlatformServices.GetGameSave().GetSettings().twitchUsername = "streamer"; // as the settings field sets it
			// The frames let the Twitch manager pick up the new username, join the channel and
			// show its panel.
			Advance(0.1f);
			Assert.Equal(new[] { "streamer" }, TwitchManager.GetChatClient().JoinedChannels);
			Assert.True(UIManager.GetPanel<PanelTwitch>().gameObject.activeSelf);

			// The chat line posts a message as the named user. Command words match regardless of
			// case (NextArena, nextmode), and an argument may follow the word.
			Program.Run("chat alice LowGravity");
			Assert.Equal(Vector3.zero, Physics.gravity);
			Program.Run("chat bob NextArena junkyard");
			Program.Run("chat carol nextmode Sumo");
			// The arena name junkyard resolves to the JUNKYARD scene; each request is held until
			// it is read.
			Assert.Equal(GameScenes.JUNKYARD, TwitchManager.GetRequestedArena());
			Assert.Equal(GameStateType.Sumo, TwitchManager.GetRequestedMode());
			Assert.Equal(GameStateType.NONE, TwitchManager.GetRequestedMode()); // a request is used once

			// The panel lists the joined channel as a line of text.
			Assert.Contains(UIManager.GetPanel<PanelTwitch>().GetComponentsInChildren<TMPro.TextMeshProUGUI>(), t => t.text == "Joined: streamer");
		}

		[Fact]
		public void AChatterRunsOneCommandPerCooldownAndUnknownWordsAreIgnored()
		{
			Boot();
			PlatformServices.GetGameSave().GetSettings().twitchUsername = "streamer";
			Advance(0.1f);

			Program.Run("chat alice hello everyone");   // no command: alice stays free
			Program.Run("chat alice NextArena nowhere"); // no such arena: dropped, alice stays free
			Program.Run("chat alice NoGravity");
			Assert.Equal(Vector3.zero, Physics.gravity);
			Program.Run("chat alice NormalGravity");     // alice has had her command
			Assert.Equal(Vector3.zero, Physics.gravity);
			// A different chatter has no cooldown yet, and the lower-case word still matches,
			// which restores standard gravity.
			Program.Run("chat bob normalgravity");
			Assert.Equal(new Vector3(0f, -9.81f, 0f), Physics.gravity);
			// Five seconds is enough for alice's per-chatter cooldown to run out.
			Advance(5f);
			Program.Run("chat alice NoGravity");        // her cooldown is over
			Assert.Equal(Vector3.zero, Physics.gravity);
		}

		[Fact]
		public void ABugReportReachesTheTrelloReplacementOnlyWhenComplete()
		{
			// The server is disposed when the block ends.
			using (TrelloServer trello = TrelloServer.Start(0))
			{
				// Set before booting so the game has the address from start-up.
				Environment.SetEnvironmentVariable(DebugSetup.TrelloAddressVariable, trello.ApiAddress);
				// Dev build mode enables the F2 bug report hotkey.
				BootWithConfig("buildMode = Dev");
				PanelBelroRen panel = UIManager.GetPanel<PanelBelroRen>();

				// F2 opens the form and pauses the game by setting the time scale to zero.
				Program.Run("key F2");
				Assert.True(panel.gameObject.activeSelf);
				Assert.Equal(0f, Time.timeScale);
				Program.Run("type InputFieldTitle Goal net");
				Program.Run("key LeftControl Return"); // no description: not sent, the form stays
				Assert.True(panel.gameObject.activeSelf);

				Program.Run("type InputFieldTitle Ball passes through the goal net");
				Program.Run("type InputFieldDescription Kicked hard, it goes through the left net");
				Program.Run("type InputFieldEmail tester@example.com");
				Program.Run("click ButtonSubmit");
				// The card reaches the server asynchronously, so WaitForCards blocks for up to ten
				// seconds for one card. The frames after that let the panel close.
				Assert.True(trello.WaitForCards(1, TimeSpan.FromSeconds(10)));
				Advance(0.1f);

				ReceivedCard card = Assert.Single(trello.Cards);
				// The title gets a [Bug] prefix, and the email goes into the description.
				Assert.Equal("[Bug] Ball passes through the goal net", card.Name);
				Assert.Contains("Reporter: tester@example.com", card.Desc);
				Assert.False(panel.gameObject.activeSelf);
				Assert.Equal(1f, Time.timeScale);
				// The email is kept and fills the field again the next time the form opens.
				Assert.Equal("tester@example.com", PanelBelroRen.SavedReporterEmail);
				Program.Run("key F2");
				Assert.Equal("tester@example.com", GameObject.Find("InputFieldEmail").GetComponent<InputField>().text);
			}
		}

		[Fact]
		public void QuickStartBootsIntoAModeAndTheConsoleAndHotkeysDriveTheGame()
		{
			// Quick start skips the menu and boots straight into a Soccer match in AQUARIUM, with
			// skin and hat overrides, one bot and no countdowns. The second botCount does not
			// parse and the unknown pref is ignored, so botCount stays 1, as the two spawned
			// players show.
			BootWithConfig("buildMode = Dev", "skipMenu = true", "initGameState = Soccer", "levelOverride = AQUARIUM", "skinOverride = Scout",
				"hatOverride = Afro", "botCount = 1", "skipCountdowns = true", "gameTimeOverride = 30", "botCount = many", "no_such_pref = 1");
			Assert.True(GameManager.GSM.GetActiveState<GameStateGameMode>().GetStartedMatch());
			Assert.True(GameManager.GSM.IsInState(GameStateType.Soccer));
			Assert.Equal(2, PlayerManager.GetSpawnedPlayers().Count); // the player on the Scout skin and one bot
			Assert.Equal(HatType.Afro, PlayerManager.GetPlayerInfos()[0].hat); // over the save's last-worn hat
			Assert.Equal(30f, SausageSoccerPrefs.gameTimeOverride);
			var killed = new List<Player>();
			GameEvents.AddListener<GameEventPlayerKilled>(e => killed.Add(e.GetPlayer()));
			// killplayers kills every spawned player and raises one event for each.
			Program.Run("killplayers");
			Assert.Equal(2, killed.Count);

			Program.Run("loadmode menu");
			Assert.True(GameManager.GSM.IsInState(GameStateType.MainMenu));
			Program.Run("addmode pausemenu");
			Assert.True(GameManager.GSM.IsStateActive(GameStateType.PauseMenu));
			// reset returns to the main menu within two seconds of frames.
			Program.Run("reset");
			Advance(2f);
			Assert.True(GameManager.GSM.IsInState(GameStateType.MainMenu));

			Program.Run("key BackQuote"); // while the console is open the hotkeys wait
			Program.Run("key LeftShift Minus");
			Assert.Equal(1f, Time.timeScale);
			Program.Run("key BackQuote");
			// Shift+Minus lowers the time scale from 1 to 0.7; the check allows three decimal
			// places of float error.
			Program.Run("key LeftShift Minus");
			Assert.Equal(0.7f, Time.timeScale, 3);
			// Shift+Backspace sets the time scale back to 1.
			Program.Run("key LeftShift Backspace");
			Assert.Equal(1f, Time.timeScale);
			// Shift+J switches the language, which Dispose later sets back to English.
			Program.Run("key LeftShift J");
			Assert.Equal("Japanese", I2.Loc.LocalizationManager.CurrentLanguage);
		}

		[Fact]
		public void SetPrefCommandsKeepThePrefWhenTheValueDoesNotParse()
		{
			BootWithConfig("buildMode = Dev");

			// Values that do not parse leave the pref unchanged, so botCount stays 0 and
			// skipCountdowns stays false.
			Program.Run("setbotcount many");
			Program.Run("setskipcountdowns maybe");
			Assert.Equal(0, SausageSoccerPrefs.botCount);
			Assert.False(SausageSoccerPrefs.skipCountdowns);
			// Values that parse are applied, including a fractional game time.
			Program.Run("setbotcount 3");
			Program.Run("setgametimeoverride 12.5");
			Assert.Equal(3, SausageSoccerPrefs.botCount);
			Assert.Equal(12.5f, SausageSoccerPrefs.gameTimeOverride);

			Program.Run("setinitgamestate sumo"); // names match case
			// MainMenu is the initGameState left from booting this config.
			Assert.Equal(GameStateType.MainMenu, SausageSoccerPrefs.initGameState);
			Program.Run("setinitgamestate Sumo");
			Assert.Equal(GameStateType.Sumo, SausageSoccerPrefs.initGameState);
		}
	}
}
