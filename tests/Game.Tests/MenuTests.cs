/*
 * Drives the main menu, the settings panel and its rebind page, return to menu and the save file
 * through host lines. Click sends a click by object name, then waits a second of frames for the
 * menu's input cooldown; where the wait must differ, steps call Program.Run and Advance directly.
 * Active reports whether a named object can be found, and GameObject.Find finds only active
 * objects. Saves are checked both through the game's objects and by reading the binary JSON file
 * at HostScenes.SaveFilePath. Several tests delete that file first, so its return proves a new
 * write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The main menu, the settings panel with its controls rebind, return to menu and the save file, driven by clicks
	/// and controller presses on the host's BaseScene, as the host program does.
	/// </summary>
	public class MenuTests : GameTest
	{
		/// <summary>Boots to the main menu's title, as a fresh start of the game shows it.</summary>
		void BootToTitle()
		{
			// _firstOpen is static, so it outlives EngineLoop.Reset. Setting it back to true makes
			// the menu open on the title, as on a fresh process.
			typeof(PanelMainMenu).GetField("_firstOpen", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
			Boot();
		}

		/// <summary>Boots and leaves the title for the mode page.</summary>
		void BootToModePage()
		{
			BootToTitle();
			Click("CloseTitleButton");
		}

		/// <summary>Clicks the named button, then waits out the menu's input cooldown.</summary>
		static void Click(string name)
		{
			Program.Run("click " + name);
			Advance(1f);
		}

		static bool Active(string name)
		{
			// A GameObject converts to true only when it exists, and Find returns null for
			// inactive objects, so false covers both missing and hidden objects.
			return GameObject.Find(name);
		}

		static PlayerSave Save(string name)
		{
			// First throws when no profile has that name.
			return PlatformServices.GetPlayerSaves().First(s => s.GetName() == name);
		}

		static float MixerVolume(string parameter)
		{
			float volume;
			// GetFloat returns false when the parameter is not set or not exposed; the assert
			// catches that before the value is used.
			Assert.True(Tweakables.Common.audioMixer.GetFloat(parameter, out volume));
			return volume;
		}

		[Fact]
		public void TitleLeadsToTheModePageAndQuickPlayOpensAnArena()
		{
			BootToTitle();
			Assert.True(Active("TitlePanel"));
			Assert.False(Active("ModePage"));

			Click("CloseTitleButton");
			Assert.True(Active("ModePage"));
			// The mode page previews the adventure entry first.
			Assert.Equal("ADVENTURE", GameObject.Find("PreviewName").GetComponent<TextMeshProUGUI>().text);

			Click("QuickPlayButton");
			Assert.True(Active("ArenaPage"));
			Click("AquariumButton");

			Assert.True(GameManager.GSM.IsStateActive(GameStateType.ArenaModeSelect));
			// Quick Play registers only the clicking device, the host's active device, as the
			// single player.
			Assert.Equal(new[] { InControl.InputManager.ActiveDevice }, PlayerManager.GetPlayerInfos().Select(i => i.inputDevice));
			AssertRanClean();
		}

		[Theory]
		[InlineData(0, new[] { "FreeHubButton" }, GameStateType.Overworld)]
		[InlineData(0, new[] { "AdventureButton" }, GameStateType.AdventureTutorial)]
		[InlineData(2, new[] { "AdventureButton", "ContinueButton" }, GameStateType.Overworld)]
		[InlineData(2, new[] { "AdventureButton", "NewGameButton" }, GameStateType.AdventureTutorial)]
		public void ModePageButtonsPushTheirStates(int savedDay, string[] clicks, GameStateType pushed)
		{
			BootToModePage();
			// Gives the adventure a saved day; with a day above zero, the adventure button leads
			// to Continue or New Game.
			for (int day = 0; day < savedDay; day++)
			{
				AdventureManager.IncrementDay();
			}

			// Every click except the last waits out the cooldown. The last one is sent alone, so
			// the state is checked straight after it, with no frames for it to change.
			foreach (string name in clicks.Take(clicks.Length - 1))
			{
				Click(name);
			}
			Program.Run("click " + clicks.Last());

			Assert.True(GameManager.GSM.IsStateActive(pushed));
			Assert.False(GameManager.GSM.IsStateActive(GameStateType.MainMenu));
			// A tutorial start sets the day to 0. For example, saved day 2 with NewGameButton
			// gives 0, while ContinueButton keeps 2.
			Assert.Equal(pushed == GameStateType.AdventureTutorial ? 0 : savedDay, AdventureManager.GetCurrentDay());
		}

		[Fact]
		public void LockedArenaRefusesUntilUnlocked()
		{
			// Dev build mode enables the unlock key that EarnUnlocksWithTheDevKey presses.
			Directory.CreateDirectory(DataPath);
			File.WriteAllText(Path.Combine(DataPath, SausageSoccerPrefs.ConfigFileName), "buildMode = Dev");
			BootToModePage();
			Click("QuickPlayButton");

			// The reference is kept across the reset below and is read again after the menu
			// reopens.
			Button bugMuseum = GameObject.Find("BugMuseumButton").GetComponent<Button>();
			Assert.False(bugMuseum.interactable);
			Assert.Equal("LOCKED", bugMuseum.GetComponentInChildren<TextMeshProUGUI>().text);
			// Clicking the locked, non-interactable button leaves the menu in place.
			Click("BugMuseumButton");
			Assert.True(GameManager.GSM.IsInState(GameStateType.MainMenu));

			// Unlock XP earns the rewards in sequence; the page reads the unlocks when the menu opens again.
			GameSave save = PlatformServices.GetGameSave();
			// Rounds of unlock XP, capped at ten, go on until the save reports the Bug Museum
			// arena unlocked.
			EarnUnlocksWithTheDevKey(() => save.IsArenaUnlocked(GameScenes.BUG_MUSEUM));
			Assert.True(save.IsArenaUnlocked(GameScenes.BUG_MUSEUM));
			// reset brings back the mode page, not the title, so Quick Play can be clicked after
			// three seconds of frames.
			Program.Run("reset");
			Advance(3f);
			Click("QuickPlayButton");
			Assert.Equal("BUG MUSEUM", bugMuseum.GetComponentInChildren<TextMeshProUGUI>().text);
			Click("BugMuseumButton");
			Assert.True(GameManager.GSM.IsStateActive(GameStateType.ArenaModeSelect));
		}

		[Fact]
		public void BackQuitsFromTheModePageButNotFromTheController()
		{
			BootToModePage();
			Click("QuickPlayButton");
			// Back on the arena page returns to the mode page. It is sent with no wait, so the
			// check runs at once, and the following second lets the cooldown pass.
			Program.Run("press 1 Action2");
			Assert.True(Active("ModePage"));
			Advance(1f);

			// The controller's Back on the mode page does not quit.
			Program.Run("press 1 Action2");
			Assert.False(Application.isQuitRequested);

			// The on-screen back button does quit, and the host records the request.
			Click("MenuBackButton");
			Assert.True(Application.isQuitRequested);
		}

		[Fact]
		public void SettingsChangeTheVolumeAndRebindJumpThenSaveOnLeaving()
		{
			BootToModePage();
			Click("SettingsButton");
			Assert.True(Active("MusicVolumeSlider"));
			// While settings are open, the mode page's buttons cannot be used.
			Assert.False(GameObject.Find("QuickPlayButton").GetComponent<Button>().interactable);

			// Left on the focused slider lowers the music volume to 0.9. The mixer parameter
			// follows at -3, checked to three decimal places.
			Program.Run("move left");
			Assert.Equal(0.9f, PlatformServices.GetGameSave().GetSettings().musicVolume, 3);
			Assert.Equal(-3f, MixerVolume("MusicVolume"), 3);
			Click("TextSizeLARGE");
			Assert.Equal(MenuSettings.TextSize.Large, PlatformServices.GetGameSave().GetSettings().textSize);

			Click("ControlsButton");
			// The rebind page edits a chosen profile: Player 1 is picked, then Jump takes the next
			// button pressed, here RightBumper.
			Click("ChangeRebindSaveButton");
			Click("Player 1SaveButton");
			Program.Run("click RebindJump");
			Program.Run("press 1 RightBumper");
			Advance(0.5f);
			// The map is keyed by the input type as an int and holds the InControl control type as
			// an int.
			Assert.Equal((int)InControl.InputControlType.RightBumper, Save("Player 1").GetControlsRebindMap()[(int)PlayerInput.InputType.Jump]);
			Assert.Equal("RightBumper", GameObject.Find("RebindJumpLabel").GetComponent<TextMeshProUGUI>().text);

			// Deleting the save means File.Exists below proves that leaving the rebind page wrote
			// it.
			File.Delete(HostScenes.SaveFilePath);
			Program.Run("press 1 Action2");
			Advance(3f);
			Assert.True(File.Exists(HostScenes.SaveFilePath));
			Assert.True(Active("MainPage"));

			// A second Back leaves settings and makes the mode page's buttons usable again.
			Program.Run("press 1 Action2");
			Advance(1f);
			Assert.False(UIManager.GetPanel<PanelSettings>().gameObject.activeSelf);
			Assert.True(GameObject.Find("QuickPlayButton").GetComponent<Button>().interactable);
			AssertRanClean();
		}

		[Fact]
		public void ImageEffectsAntiAliasingAndTheTwitchNameWithoutItsPrefixApplyAndTheNextBootLoadsThemAll()
		{
			BootToModePage();
			Click("SettingsButton");
			Click("ImageEffectsOFF");
			Click("AntiAliasingDOWN");
			// The host's type line fills the field; the twitch.tv/ prefix is stripped, so only the
			// name is joined later.
			Program.Run("type TwitchInputField twitch.tv/streamer");
			// reset writes the save on the way back to the menu.
			Program.Run("reset");
			Advance(3f);

			// Wiping the engine and booting again from the same folder makes every value below
			// come from the saved file.
			EngineLoop.Reset();
			Boot();
			Assert.Equal(UnityEngine.PostProcessing.AntialiasingModel.FxaaPreset.Quality, CameraManager.GetPostProcessing().profile.antialiasing.settings.fxaaSettings.preset);
			Assert.Equal(new[] { "streamer" }, TwitchManager.GetChatClient().JoinedChannels);
			AssertRanClean();
		}

		[Fact]
		public void TheTutorialDialogueWaitsUnderThePauseMenu()
		{
			Directory.CreateDirectory(DataPath);
			File.WriteAllText(Path.Combine(DataPath, SausageSoccerPrefs.ConfigFileName), "skipMenu = true\nskinOverride = Scout\n");
			BootToModePage();
			Click("AdventureButton");
			// Seven seconds let the adventure tutorial load and start its dialogue.
			Advance(7f);
			// Command opens the pause menu over the dialogue.
			Program.Run("press 1 Command");
			// These Action1 presses go to the pause menu, so the dialogue stays open underneath.
			for (int i = 0; i < 3; i++)
			{
				Advance(1f);
				Program.Run("press 1 Action1");
			}
			Assert.True(GameManager.GSM.IsInState(GameStateType.PauseMenu));
			Assert.True(UIManager.GetPanel<PanelDialogue>().gameObject.activeSelf);

			// Resuming through the panel's own handler closes the pause menu.
			UIManager.GetPanel<PanelPauseMenu>().OnClickResume();
			// The same presses now advance the dialogue until it closes.
			for (int i = 0; i < 3; i++)
			{
				Advance(1f);
				Program.Run("press 1 Action1");
			}
			Advance(3f);
			Assert.False(UIManager.GetPanel<PanelDialogue>().gameObject.activeSelf);
		}

		[Fact]
		public void RebindPageRefusesToCloseWhileARequiredInputIsUnbound()
		{
			BootToModePage();
			Click("SettingsButton");
			Click("ControlsButton");

			// Left on the stick is MoveX's control: taking it for Jump leaves MoveX unbound.
			Program.Run("click RebindJump");
			// The stick is pushed and then released; the release lets the rebind take left as
			// Jump's control.
			Program.Run("stick 1 left -1 0");
			Program.Run("stick 1 left 0 0");
			Advance(0.5f);
			Assert.False(Save("Player 1").GetControlsRebindMap().ContainsKey((int)PlayerInput.InputType.MoveX));

			// Deleting the save means its absence below shows that the refused close did not write
			// it.
			File.Delete(HostScenes.SaveFilePath);
			Program.Run("press 1 Action2");
			Advance(3f);
			// Back is refused: the rebind page stays and nothing is saved while MoveX is unbound.
			Assert.True(Active("RebindPage"));
			Assert.False(File.Exists(HostScenes.SaveFilePath));

			// Binding MoveX to DPad left fills the required input, after which Back closes the
			// page and saves.
			Program.Run("click RebindMoveX");
			Program.Run("press 1 DPadLeft");
			Advance(0.5f);
			Program.Run("press 1 Action2");
			Advance(3f);
			Assert.True(Active("MainPage"));
			Assert.True(File.Exists(HostScenes.SaveFilePath));
		}

		[Fact]
		public void ReturnToMenuSavesAndShowsTheModePage()
		{
			BootToModePage();
			// The free hub takes the game out of the main menu state.
			Click("FreeHubButton");
			Assert.False(GameManager.GSM.IsStateActive(GameStateType.MainMenu));
			File.Delete(HostScenes.SaveFilePath);

			// reset returns to the menu and writes the save deleted above.
			Program.Run("reset");
			Advance(3f);

			Assert.True(File.Exists(HostScenes.SaveFilePath));
			// DescribeStates reports only MainMenu, so nothing from the hub is left on the stack.
			Assert.Equal("MainMenu", HostScenes.DescribeStates());
			Assert.True(Active("ModePage"));
			// Return to menu skips the title and shows no load panel.
			Assert.False(Active("TitlePanel"));
			Assert.False(UIManager.GetPanel<PanelLoadSave>().gameObject.activeSelf);
		}

		[Fact]
		public void FirstBootWritesEightProfilesAndTheNextBootReadsBackSettingsAndBindings()
		{
			Boot();
			JSONNode file;
			// The save is JSON in SimpleJSON's binary form, read back with JSONNode.Deserialize.
			using (var reader = new BinaryReader(File.OpenRead(HostScenes.SaveFilePath)))
			{
				file = JSONNode.Deserialize(reader);
			}
			// The first boot writes eight profiles, named Player 1 to Player 8, in order.
			Assert.Equal(Enumerable.Range(1, 8).Select(i => "Player " + i), file["Players"].Children.Select(p => (string)p["Name"]));
			Assert.NotNull(file["Settings"]["MusicVolume"]);
			Assert.NotNull(file["Adventure"]["CurrentDay"]);

			// Both changes are made in memory only; reset writes them to the file.
			PlatformServices.GetGameSave().GetSettings().sfxVolume = 0.5f;
			Save("Player 3").GetControlsRebindMap()[(int)PlayerInput.InputType.Dash] = (int)InControl.InputControlType.LeftBumper;
			Program.Run("reset");
			Advance(3f);
			// Clearing the mixer float means the next boot's -15 must come from the loaded
			// setting, not from what the mixer kept.
			Tweakables.Common.audioMixer.ClearFloat("SFXVolume");

			EngineLoop.Reset();
			Boot();
			Assert.Equal(0.5f, PlatformServices.GetGameSave().GetSettings().sfxVolume);
			Assert.Equal(-15f, MixerVolume("SFXVolume"), 3);
			Assert.Equal((int)InControl.InputControlType.LeftBumper, Save("Player 3").GetControlsRebindMap()[(int)PlayerInput.InputType.Dash]);
		}
	}
}
