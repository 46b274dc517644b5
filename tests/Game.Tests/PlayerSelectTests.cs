using System.Globalization;
using System.Linq;
using Host;
using InControl;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Player join with character and name select, drop-in join and controller hot-plug, team select,
	/// and the rules that hold back a start.
	/// </summary>
	public class PlayerSelectTests : GameTest
	{
		static PanelPlayerSelect PlayerSelect
		{
			get { return UIManager.GetPanel<PanelPlayerSelect>(); }
		}

		static bool IsOnTop(GameStateType type)
		{
			return GameManager.GSM.IsInState(type);
		}

		/// <summary>
		/// Boots and takes the main menu's Quick Play into the first arena: device 1 is registered and player select
		/// opens over the arena's mode select.
		/// </summary>
		void QuickPlay()
		{
			Boot();
			UnityEngine.Random.InitState(3);
			Program.Run("click CloseTitleButton");
			Advance(1f);
			Program.Run("click QuickPlayButton");
			Advance(1f);
			Program.Run("click AquariumButton");
			Advance(1f);
			Assert.True(IsOnTop(GameStateType.PlayerSelect));
		}

		static PlayerInfo Player(InputDevice device)
		{
			return PlayerManager.GetPlayerInfo(device);
		}

		static WidgetPlayerSlot Slot(PlayerInfo info)
		{
			return PlayerSelect.GetPlayerSlots().First(s => s.GetPlayerInfo() == info);
		}

		/// <summary>Tilts the device's left stick for the time given, then lets go.</summary>
		static void Stick(int device, float x, float y, float seconds)
		{
			int frames = Mathf.RoundToInt(seconds / Program.FrameTime);
			if (frames == 0)
			{
				return;
			}
			Program.Run(string.Format(CultureInfo.InvariantCulture, "stick {0} left {1} {2}", device, x, y));
			if (frames > 1)
			{
				Advance((frames - 1) * Program.FrameTime);
			}
			Program.Run(string.Format(CultureInfo.InvariantCulture, "stick {0} left 0 0", device));
		}

		/// <summary>Steers the device's cursor until the token it holds (else the cursor) is over the point, then presses A.</summary>
		static void DropAt(PanelCursorTokenBase panel, int device, Vector2 point)
		{
			WidgetCursor cursor = panel.GetLinkedCursor(Player(InputManager.Devices[device - 1]));
			Transform carried = cursor.GetGrabbedToken() ? cursor.GetGrabbedToken().transform : cursor.transform;
			// A full stick moves a cursor 1000 units a second.
			Vector2 offset = point - (Vector2)carried.position;
			Stick(device, Mathf.Sign(offset.x), 0f, Mathf.Abs(offset.x) / 1000f);
			Stick(device, 0f, Mathf.Sign(offset.y), Mathf.Abs(offset.y) / 1000f);
			Program.Run("press " + device + " Action1");
		}

		/// <summary>The middle of the given row of character cards.</summary>
		static Vector2 Row(int row)
		{
			return new Vector2(0f, PlayerSelectSetup.RowHeights[row]);
		}

		/// <summary>Player 1 picks the top row's first card and adds a bot; a second device joins and picks the middle row's.</summary>
		void TwoPlayersAndABotPicked()
		{
			QuickPlay();
			Program.Run("press 1 RightBumper");
			DropAt(PlayerSelect, 1, Row(0));
			Program.AttachDevice("Controller 2");
			Program.Run("press 2 Action1");
			DropAt(PlayerSelect, 2, Row(1));
		}

		/// <summary>The arena lobby after player select: two players and a bot spawned by mode select.</summary>
		void ArenaLobby()
		{
			TwoPlayersAndABotPicked();
			Program.Run("press 1 Command");
			Advance(3f);
			Assert.True(IsOnTop(GameStateType.ArenaModeSelect));
		}

		[Fact]
		public void PlayersJoinPickCharactersAddABotAndStart()
		{
			// The menu registered device 1; its cursor carries the token to the top row, whose first card is Peck.
			QuickPlay();
			PlayerInfo first = Player(InputManager.Devices[0]);
			DropAt(PlayerSelect, 1, Row(0));
			Assert.Equal(CharacterType.Peck, first.skinData.GetCharacter());

			Program.AttachDevice("Controller 2");
			Program.Run("press 2 Action1");
			PlayerInfo second = Player(InputManager.Devices[1]);
			Assert.Equal("Player 2", second.saveData.GetName());
			Assert.Equal(WidgetPlayerSlot.SlotState.PickCharacter, Slot(second).GetSlotState());
			DropAt(PlayerSelect, 2, Row(1));
			Assert.Equal(CharacterType.Scout, second.skinData.GetCharacter());

			// RB adds a bot, LB takes the first one away.
			Program.Run("press 1 RightBumper");
			Program.Run("press 1 RightBumper");
			Program.Run("press 2 LeftBumper");
			PlayerInfo bot = PlayerManager.GetPlayerInfos().Single(p => !p.IsHuman());
			Assert.Equal(WidgetPlayerSlot.SlotState.PickCharacter, Slot(bot).GetSlotState());

			Program.Run("press 2 Command");
			Advance(2f);

			Assert.True(IsOnTop(GameStateType.ArenaModeSelect));
			Assert.Equal(3, PlayerManager.GetPlayerInfos().Count);
			Assert.All(PlayerManager.GetPlayerInfos(), p => Assert.NotEqual(TeamID.None, p.teamID));
			Assert.Equal(3, PlayerManager.GetPlayerInfos().Select(p => p.skinData).Distinct().Count(s => s));
		}

		[Fact]
		public void ANewNameMakesAProfileUnlessTheNameIsSaved()
		{
			QuickPlay();
			PlatformServices.RegisterSave(new PlayerSave("AAA"));
			PlayerInfo first = Player(InputManager.Devices[0]);

			// Holding A with the cursor on your own name opens the name page; its first entry is NEW NAME.
			Program.Run("hold 1 Action1");
			Advance(2.2f);
			Program.Run("release 1 Action1");
			Assert.Equal(WidgetPlayerSlot.SlotState.PickName, Slot(first).GetSlotState());
			Program.Run("press 1 Action1");
			Assert.Equal(WidgetPlayerSlot.SlotState.NewName, Slot(first).GetSlotState());

			// The letters start as AAA, a saved name: A is refused. Stick down turns the first letter into B.
			Advance(1f);
			Program.Run("press 1 Action1");
			Assert.Equal(WidgetPlayerSlot.SlotState.NewName, Slot(first).GetSlotState());

			Advance(1f);
			Stick(1, 0f, -1f, Program.FrameTime);
			Advance(1f);
			Program.Run("press 1 Action1");
			Assert.Equal(WidgetPlayerSlot.SlotState.PickCharacter, Slot(first).GetSlotState());
			Assert.Equal("BAA", first.saveData.GetName());
			Assert.Contains(first.saveData, PlatformServices.GetPlayerSaves());
		}

		[Fact]
		public void CommandDoesNothingWhileASlotIsNotReadyOrOnlyOneIsFilled()
		{
			QuickPlay();
			DropAt(PlayerSelect, 1, Row(0));
			Program.Run("press 1 Command");
			Advance(1f);
			Assert.True(IsOnTop(GameStateType.PlayerSelect));

			// The second player still carries a token that sits on no card.
			Program.AttachDevice("Controller 2");
			Program.Run("press 2 Action1");
			Program.Run("press 1 Command");
			Advance(1f);
			Assert.True(IsOnTop(GameStateType.PlayerSelect));
			Assert.Null(Player(InputManager.Devices[1]).skinData);
		}

		[Fact]
		public void UnpluggingAJoinedControllerTakesAwayOnlyItsSlotAndPlayer()
		{
			QuickPlay();
			Program.Run("press 1 RightBumper");
			Program.AttachDevice("Controller 2");
			Program.Run("press 2 Action1");
			PlayerInfo[] stay = { Player(InputManager.Devices[0]), PlayerManager.GetPlayerInfos().Single(p => !p.IsHuman()) };

			Program.Run("detach 2");
			Advance(0.5f);
			Assert.Equal(stay, PlayerManager.GetPlayerInfos());
			Assert.Equal(stay, PlayerSelect.GetPlayerSlots().Select(s => s.GetPlayerInfo()).Where(i => i));
			AssertRanClean();
		}

		[Fact]
		public void ADropInTakesOverTheLowestBotAndItsControllerComesBackToIt()
		{
			ArenaLobby();
			Player bot = PlayerManager.GetSpawnedPlayers().Single(p => !p.GetInfo().IsHuman());

			InputDevice third = Program.AttachDevice("Controller 3");
			Program.Run("press 3 Action1");
			Advance(0.1f);

			Assert.Same(third, bot.GetInfo().inputDevice);
			Assert.IsType<PlayerManualInput>(bot.GetInput());
			Assert.Single(bot.transform.parent.GetComponents<PlayerInput>());
			Assert.Equal("Player 3", bot.GetInfo().saveData.GetName());

			InputManager.DetachDevice(third);
			Advance(0.1f);
			Assert.Null(bot.GetInfo().inputDevice);
			Assert.True(bot.GetInfo().IsHuman());

			InputManager.AttachDevice(third);
			Advance(0.1f);
			Assert.Same(third, bot.GetInfo().inputDevice);
		}

		[Fact]
		public void ADropInKeepsTheLockOnTheBotItTakesOver()
		{
			ArenaLobby();
			Player bot = PlayerManager.GetSpawnedPlayers().Single(p => !p.GetInfo().IsHuman());
			object cutscene = new object();
			PlayerManager.SetPlayersLocked(true, cutscene);

			Program.AttachDevice("Controller 3");
			Program.Run("press 3 Action1");
			Assert.False(bot.GetInput().HasBottomControl());

			PlayerManager.SetPlayersLocked(false, cutscene);
			Assert.True(bot.GetInput().HasBottomControl());
		}

		[Fact]
		public void TeamSelectStartsOnlyWithTokensOnTwoTeams()
		{
			ArenaLobby();
			ModeSelectTrigger soccer = Object.FindObjectsOfType<ModeSelectTrigger>().First(t => t.GetInteractionName() == "SOCCER");
			soccer.Interact(PlayerManager.GetSpawnedPlayers().First(p => p.GetInfo().IsHuman()).GetManualInput());
			Advance(3f);
			Assert.True(IsOnTop(GameStateType.TeamSelect));
			Assert.False(UIManager.GetPanel<PanelLoadSave>().gameObject.activeSelf);
			PanelTeamSelect panel = UIManager.GetPanel<PanelTeamSelect>();
			PlayerInfo first = Player(InputManager.Devices[0]);
			PlayerInfo second = Player(InputManager.Devices[1]);
			Assert.Equal(TeamID.Red, first.teamID);
			Assert.Equal(TeamID.Blue, second.teamID);

			// Two teams: Red holds the right half of the pie, Blue the left. The tokens start farther out than these
			// drop points, so A picks up the player's own token again.
			Program.Run("press 2 Action1");
			DropAt(panel, 2, new Vector2(250f, 0f));
			Assert.Equal(TeamID.Red, second.teamID);
			Program.Run("press 2 Command");
			Advance(1f);
			Assert.True(IsOnTop(GameStateType.TeamSelect));

			Program.Run("press 2 Action1");
			DropAt(panel, 2, new Vector2(-250f, 0f));
			Assert.Equal(TeamID.Blue, second.teamID);
			Program.Run("press 2 Command");
			Advance(2f);
			Assert.True(IsOnTop(GameStateType.Soccer));
		}
	}
}
