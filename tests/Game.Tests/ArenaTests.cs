using System;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The arena lobby, the five match modes, game over with unlock XP and rewards, next match, pause and bots, driven
	/// through the game's states with the host's arena scenes. Triggers and collisions are sent as the physics engine would.
	/// </summary>
	public class ArenaTests : GameTest
	{
		const GameScenes Arena = GameScenes.AQUARIUM;

		/// <summary>The AI a bot gets in each mode (PlayerManager.AssignAIForMode).</summary>
		static readonly System.Collections.Generic.Dictionary<GameStateType, Type> BotAI = new System.Collections.Generic.Dictionary<GameStateType, Type>
		{
			{ GameStateType.Soccer, typeof(PlayerAISoccer) }, { GameStateType.Sumo, typeof(PlayerAISumo) },
			{ GameStateType.CaptureTheFlag, typeof(PlayerAICaptureTheFlag) }, { GameStateType.Coinz, typeof(PlayerAICoinz) },
			{ GameStateType.PaintBall, typeof(PlayerAIPaint) }, { GameStateType.ArenaModeSelect, typeof(PlayerAIInput) },
		};

		/// <summary>The bots (no device) run the mode's AI.</summary>
		static void AssertBotsRun(GameStateType mode)
		{
			Player[] bots = PlayerManager.GetSpawnedPlayers().Where(p => !p.GetInfo().IsHuman()).ToArray();
			Assert.NotEmpty(bots);
			Assert.All(bots, bot => Assert.Equal(BotAI[mode], bot.GetInput().GetType()));
		}

		/// <summary>
		/// Boots and leaves the players as player select does: controller 1 (with the first profile) on the first
		/// team, then one bot per further team.
		/// </summary>
		void Join(params TeamID[] teams)
		{
			Boot();
			for (int i = 0; i < teams.Length; i++)
			{
				PlayerInfo info = i == 0 ? PlayerManager.RegisterDevice(InControl.InputManager.Devices[0]) : PlayerManager.RegisterAI();
				info.playerNumber = i;
				info.teamID = teams[i];
				info.skinData = PlayerManager.GetSkinData(new[] { SkinType.Scout, SkinType.Peck, SkinType.Piotr, SkinType.Jaws }[i % 4]);
				if (i == 0)
				{
					info.saveData = PlatformServices.GetPlayerSaves()[0];
				}
			}
		}

		/// <summary>Starts a match in the arena as a ModeSelectTrigger does and runs past the countdown.</summary>
		GameStateGameMode Play(GameStateType mode, GameScenes arena = Arena)
		{
			GameManager.GSM.ClearGameStates();
			GameManager.GSM.PushGameState(mode, new GameStateGameModeParams { level = arena, skipTeamSelect = true });
			Advance(8f);
			var state = GameManager.GSM.GetActiveState<GameStateGameMode>();
			Assert.True(state.GetStartedMatch());
			AssertBotsRun(mode);
			AssertRanClean();
			return state;
		}

		static void Trigger(Component receiver, Component other)
		{
			receiver.gameObject.SendMessage("OnTriggerEnter", other.GetComponentInChildren<Collider>(), SendMessageOptions.DontRequireReceiver);
		}

		static int Score(TeamID team)
		{
			return GameManager.GetTeam(team).currentScore;
		}

		static Player Human()
		{
			return PlayerManager.GetSpawnedPlayers().First(p => p.GetInfo().IsHuman());
		}

		/// <summary>Runs the clock out and returns the winner the game over screen gets.</summary>
		Team EndMatch()
		{
			Program.Run("settimer 0");
			Advance(0.1f);
			Assert.True(GameManager.GSM.IsInState(GameStateType.GameOver));
			var results = (MatchResults)SceneFiller.Get(UIManager.GetPanel<PanelGameOver>(), "_matchResults");
			AssertRanClean();
			return results.GetWinner();
		}

		[Fact]
		public void LobbySpawnsThePlayersAndAModeTriggerStartsItsMode()
		{
			Join(TeamID.Red, TeamID.Blue);
			PlayerManager.CachePlayerInfos();
			GameManager.GSM.ClearGameStates();
			GameManager.GSM.PushGameState(GameStateType.ArenaModeSelect, new GameStatePlayModeParams { level = Arena, skipPlayerSelect = true });
			Advance(3f);
			Assert.Equal(2, PlayerManager.GetSpawnedPlayers().Count);
			AssertBotsRun(GameStateType.ArenaModeSelect);

			var trigger = UnityEngine.Object.FindObjectsOfType<ModeSelectTrigger>().First(t => t.name == "SumoModeSelect");
			Trigger(Human().GetPayload().GetComponentInChildren<InteractTriggerSensor>(), trigger);
			Advance(0.1f);
			Program.Run("press 1 Action3");
			Advance(3f);

			// The mode asks for team select first, as it does after the lobby.
			Assert.True(GameManager.GSM.IsInState(GameStateType.TeamSelect));
			var sumo = GameManager.GSM.GetStackedState<GameStateSumo>();
			Assert.NotNull(sumo);
			Assert.Equal(Arena, sumo.GetLevelToLoad());
			AssertRanClean();
		}

		/// <summary>
		/// The arena change: hidden while only the stadium is unlocked; once the unlock sequence gives BUG_MUSEUM (the
		/// XP from the dev build's unlock key, the rewards smashed open), the picker refuses a locked arena and reloads
		/// the lobby in the unlocked one.
		/// </summary>
		[Fact]
		public void ArenaSelectRefusesALockedArenaAndReloadsTheLobbyInAnUnlockedOne()
		{
			System.IO.Directory.CreateDirectory(DataPath);
			System.IO.File.WriteAllText(System.IO.Path.Combine(DataPath, SausageSoccerPrefs.ConfigFileName), "buildMode = Dev");
			Join(TeamID.Red, TeamID.Blue);
			PlayerManager.CachePlayerInfos();
			void Lobby()
			{
				GameManager.GSM.ClearGameStates();
				GameManager.GSM.PushGameState(GameStateType.ArenaModeSelect, new GameStatePlayModeParams { level = Arena, skipPlayerSelect = true });
				Advance(3f);
			}
			Lobby();
			Assert.False(UnityEngine.Object.FindObjectOfType<ArenaModeSelectPayload>().GetComponentInChildren<ArenaSelectTrigger>(true).gameObject.activeInHierarchy);

			GameSave save = PlatformServices.GetGameSave();
			EarnUnlocksWithTheDevKey(() => save.GetUnlockedArenas().Count >= 2);
			Assert.Equal(new[] { GameScenes.AQUARIUM, GameScenes.BUG_MUSEUM }, save.GetUnlockedArenas());
			Lobby();
			Trigger(Human().GetPayload().GetComponentInChildren<InteractTriggerSensor>(), UnityEngine.Object.FindObjectOfType<ArenaSelectTrigger>());
			Advance(0.1f);
			Press("press 1 Action3");
			var picker = UnityEngine.Object.FindObjectOfType<WidgetArenaSelect>();
			GameScenes Selected() => ((WidgetArenaOption)SceneFiller.Get(picker, "_selectedOption")).GetLevelToLoad();
			Assert.Equal(Arena, Selected());

			// Down to JUNKYARD (locked): refused.
			Press("stick 1 left 0 -1");
			Press("stick 1 left 0 0");
			Assert.Equal(GameScenes.JUNKYARD, Selected());
			Press("press 1 Action1");
			Assert.True(picker.gameObject.activeSelf);
			Assert.True(GameManager.GSM.IsInState(GameStateType.ArenaModeSelect));
			Assert.Equal(Arena, GameManager.GSM.GetActiveState<GameStateArenaModeSelect>().GetLevelToLoad());

			// Up and right to BUG_MUSEUM: saved, and the lobby loads there with the same players.
			Press("stick 1 left 0 1");
			Press("stick 1 left 1 0");
			Press("stick 1 left 0 0");
			Assert.Equal(GameScenes.BUG_MUSEUM, Selected());
			Press("press 1 Action1");
			Advance(4f);
			Assert.True(GameManager.GSM.IsInState(GameStateType.ArenaModeSelect));
			Assert.Equal(GameScenes.BUG_MUSEUM, GameManager.GSM.GetActiveState<GameStateArenaModeSelect>().GetLevelToLoad());
			Assert.Equal("BUG_MUSEUM", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			Assert.Equal(2, PlayerManager.GetSpawnedPlayers().Count);
			AssertRanClean();
		}

		/// <summary>
		/// The bot walks to the ball; a goal scores for the goal's team, the ball comes back at its spawner, and the
		/// leader wins when time runs out.
		/// </summary>
		[Fact]
		public void SoccerGoalScoresForTheGoalsTeamTheBallRespawnsAndTheLeaderWinsWhenTimeRunsOut()
		{
			Join(TeamID.Red, TeamID.Blue);
			Play(GameStateType.Soccer);
			Player bot = PlayerManager.GetSpawnedPlayers().First(p => !p.GetInfo().IsHuman());
			Transform ball = UnityEngine.Object.FindObjectOfType<Ball>().transform;
			float distance = Vector3.Distance(bot.GetPhysics().transform.position, ball.position);
			Advance(1f);
			Assert.True(Vector3.Distance(bot.GetPhysics().transform.position, ball.position) < distance - 1f);
			BallGoal redGoal = GameObject.Find("RedGoal").GetComponent<BallGoal>();

			Trigger(redGoal, UnityEngine.Object.FindObjectOfType<Ball>());
			Assert.Equal(1, Score(TeamID.Red));
			Assert.Equal(0, Score(TeamID.Blue));
			Assert.Empty(UnityEngine.Object.FindObjectsOfType<Ball>());
			Advance(2f);
			Trigger(redGoal, UnityEngine.Object.FindObjectOfType<Ball>());
			Assert.Equal(2, Score(TeamID.Red));
			Assert.Equal(TeamID.Red, EndMatch().teamID);
		}

		[Fact]
		public void MoreThanFourPlayersPlaySoccerOnTheArenas4v4Payload()
		{
			Join(TeamID.Red, TeamID.Blue, TeamID.Red, TeamID.Blue, TeamID.Red);
			Play(GameStateType.Soccer);
			Assert.Equal(5, PlayerManager.GetSpawnedPlayers().Count);
			Assert.True(UnityEngine.Object.FindObjectOfType<SoccerPayload>().IsBigMatch());
		}

		/// <summary>A ring-out (the arena's kill zone) costs a life and the player comes back; the last team standing wins.</summary>
		[Fact]
		public void SumoRingOutsCostLivesAndTheLastTeamStandingWins()
		{
			Join(TeamID.Red, TeamID.Blue);
			Play(GameStateType.Sumo);
			Assert.Equal(4, Score(TeamID.Blue));
			Player bot = PlayerManager.GetSpawnedPlayers().First(p => !p.GetInfo().IsHuman());
			KillActorZone killZone = UnityEngine.Object.FindObjectOfType<KillActorZone>();

			Trigger(killZone, bot.GetPhysics());
			Advance(0.1f);
			Assert.Equal(3, Score(TeamID.Blue));
			Assert.Contains(bot, PlayerManager.GetSpawnedPlayers());
			Assert.True(GameManager.GSM.IsInState(GameStateType.Sumo));

			for (int i = 0; i < 3; i++)
			{
				Advance(4f);
				Trigger(killZone, bot.GetPhysics());
			}
			Advance(0.1f);
			Assert.True(GameManager.GSM.IsInState(GameStateType.GameOver));
			var results = (MatchResults)SceneFiller.Get(UIManager.GetPanel<PanelGameOver>(), "_matchResults");
			Assert.Equal(TeamID.Red, results.GetWinner().teamID);
		}

		/// <summary>Carrying the enemy flag to your goal scores, and the flag comes back at its spawner to be taken again.</summary>
		[Fact]
		public void CapturingTheEnemyFlagAtYourGoalScoresAndTheFlagReturns()
		{
			Join(TeamID.Red, TeamID.Blue);
			Play(GameStateType.CaptureTheFlag);
			Player human = Human();
			FlagGoal redGoal = UnityEngine.Object.FindObjectsOfType<FlagGoal>().First(g => g.GetTeamID() == TeamID.Red);
			for (int capture = 1; capture <= 2; capture++)
			{
				Flag blueFlag = UnityEngine.Object.FindObjectsOfType<Flag>().Single(f => f.GetTeamID() == TeamID.Blue);
				Trigger(blueFlag.GetComponentInChildren<PlayerSensor>(), human.GetPhysics());
				Assert.Same(blueFlag, human.GetCarriedFlag());
				Trigger(redGoal, human.GetPhysics());
				Assert.Equal(capture, Score(TeamID.Red));
				Assert.False(human.HasCarryingFlag());
				Advance(2f);
			}
			Assert.Equal(TeamID.Red, EndMatch().teamID);
		}

		/// <summary>A dash into the other player knocks coins out of them; the dasher beside them picks them up for their value.</summary>
		[Fact]
		public void ADashHitDropsCoinsThatThePlayerBesideThemPicksUp()
		{
			Join(TeamID.Red, TeamID.Blue);
			Play(GameStateType.Coinz);
			Program.Run("toggleai");
			Transform human = Human().GetPhysics().transform;
			Transform bot = PlayerManager.GetSpawnedPlayers().First(p => !p.GetInfo().IsHuman()).GetPhysics().transform;
			Vector3 toBot = (bot.position - human.position).normalized;
			Program.Run(FormattableString.Invariant($"stick 1 left {toBot.x} {toBot.z}"));
			for (int i = 0; i < 120 && Vector3.Distance(human.position, bot.position) > 1.5f; i++)
			{
				Advance(Program.FrameTime);
			}
			Program.Run("stick 1 left 0 0");

			Program.Run("press 1 Action3");
			Program.Run("collide Player0 Player1");
			Coin[] coins = UnityEngine.Object.FindObjectsOfType<Coin>();
			Assert.NotEmpty(coins);
			int value = coins.Sum(c => c.coinDefinition.scoreValue);
			Advance(2f);
			Assert.Equal(value, Score(TeamID.Red));
			Assert.Equal(0, Score(TeamID.Blue));
			Assert.Empty(UnityEngine.Object.FindObjectsOfType<Coin>());
			Assert.Equal(TeamID.Red, EndMatch().teamID);
		}

		/// <summary>
		/// The sausages' foot rays paint their track and a ball paints where it lies in the team of the player who hit
		/// it; the painted area is the score.
		/// </summary>
		[Fact]
		public void PaintBallsAndSausagesPaintTheFloorAndTheBiggerAreaWins()
		{
			Join(TeamID.Red, TeamID.Blue);
			Play(GameStateType.PaintBall);
			Program.Run("toggleai");
			Program.Run("stick 1 left 1 0");
			Advance(2f);
			Program.Run("stick 1 left 0 0");
			Assert.True(Score(TeamID.Red) > Score(TeamID.Blue));
			Assert.True(Score(TeamID.Blue) > 0);
			// The ball lies in the middle of the floor, on the paint map's middle pixel.
			Texture2D paintMap = Resources.Load<Texture2D>("Paintmaps/Paintmap-0");
			Assert.Equal(Color.clear, paintMap.GetPixel(128, 128));

			Ball ball = UnityEngine.Object.FindObjectOfType<PaintBall>();
			Collider body = Human().GetPhysics().GetComponent<Collider>();
			ball.gameObject.SendMessage("OnCollisionEnter", new Collision(body, Vector3.right, new ContactPoint(ball.transform.position, Vector3.up, ball.GetComponent<Collider>(), body)));
			Advance(0.5f);
			Assert.Equal(Color.red, paintMap.GetPixel(128, 128));
			Assert.Equal(TeamID.Red, EndMatch().teamID);
		}

		/// <summary>A won soccer match, its game over screen passed.</summary>
		void WinSoccerMatch()
		{
			Join(TeamID.Red, TeamID.Blue);
			Play(GameStateType.Soccer);
			Trigger(GameObject.Find("RedGoal").GetComponent<BallGoal>(), UnityEngine.Object.FindObjectOfType<Ball>());
			EndMatch();
			Advance(2f);
		}

		[Fact]
		public void GameOverShowsTheRankingCountsTheWinFillsTheXPBarAndMovesToNextMatch()
		{
			WinSoccerMatch();
			var winner = (WidgetTextDisplay)SceneFiller.Get(UIManager.GetPanel<PanelGameOver>(), "_winnerText");
			Assert.Equal("RED TEAM WINS!", winner.GetDisplayText().text);
			GameSave save = PlatformServices.GetGameSave();
			Assert.Equal(1f, save.GetGlobalStat(GameStats.MatchesPlayed));
			Assert.Equal(1f, save.GetGlobalStat(GameStats.MatchesWon));

			// A match that ends at its game time gives the least XP, 1200 of the first bar's 2500.
			Program.Run("press 1 Action1");
			Advance(4f);
			var progress = UIManager.GetPanel<PanelUnlockProgress>();
			Assert.Equal(1200f / 2500f, save.GetCurrentXPRatio(), 3);
			Assert.Equal(save.GetCurrentXPRatio(), ((UnityEngine.UI.Image)SceneFiller.Get(progress, "_progressFill")).fillAmount, 3);
			Assert.Equal("1200/2500", ((TMPro.TextMeshProUGUI[])SceneFiller.Get(progress, "_progressTexts"))[0].text);
			Assert.False(CameraManager.instance.enableLens);
			Program.Run("press 1 Action1");
			Advance(1f);
			Assert.True(GameManager.GSM.IsInState(GameStateType.NextMatchSelect));
			// The results are gone: the camera follows its targets again.
			Assert.True(CameraManager.instance.enableLens);
		}

		/// <summary>
		/// A tie when time runs out goes to overtime, where each ball spawner adds a ball every 4 to 6 seconds, until
		/// first place is alone. A match that lasts twice its game time gives the most XP, which fills the first bar:
		/// the smash reveals the next unlock and commits it.
		/// </summary>
		[Fact]
		public void ATiedMatchGoesToOvertimeAndALongOneFillsTheBarForTheNextUnlock()
		{
			Join(TeamID.Red, TeamID.Blue);
			Play(GameStateType.Soccer);
			Advance(90f);
			Assert.True(GameManager.GSM.IsInState(GameStateType.Soccer));
			Assert.True(((TMPro.TextMeshProUGUI)SceneFiller.Get(UIManager.GetPanel<PanelGameMode>(), "_suddenDeathText")).gameObject.activeSelf);
			Assert.Single(UnityEngine.Object.FindObjectsOfType<Ball>());
			Advance(6f);
			Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<Ball>().Length);

			Advance(88f);
			Trigger(GameObject.Find("BlueGoal").GetComponent<BallGoal>(), UnityEngine.Object.FindObjectOfType<Ball>());
			Advance(2.1f);
			Assert.True(GameManager.GSM.IsInState(GameStateType.GameOver));
			GameSave save = PlatformServices.GetGameSave();
			Program.Run("press 1 Action1");
			Advance(4f);
			Assert.True(GameManager.GSM.IsInState(GameStateType.UnlockReward));
			Assert.Equal(1, save.GetProgressLevel());
			Assert.Equal(1f, ((UnityEngine.UI.Image)SceneFiller.Get(UIManager.GetPanel<PanelUnlockProgress>(), "_progressFill")).fillAmount);

			var panel = UIManager.GetPanel<PanelUnlockReward>();
			var rewardPane = (RectTransform)SceneFiller.Get(panel, "_rewardPane");
			Advance(1f);
			for (int i = 0; i < 12; i++)
			{
				Assert.False(rewardPane.gameObject.activeSelf);
				Program.Run("press 1 Action2");
				Advance(0.2f);
			}
			Advance(3f);
			Assert.True(rewardPane.gameObject.activeSelf);
			Assert.Equal("BROWN SCOUT", ((TMPro.TextMeshProUGUI)SceneFiller.Get(panel, "_rewardPaneText")).text);
			Assert.True(save.IsSkinTypeUnlocked(SkinType.ScoutBrown));
			Program.Run("press 1 Action1");
			Advance(2f);
			Assert.False(GameManager.GSM.IsStateActive(GameStateType.UnlockReward));
		}

		[Fact]
		public void ShuffleModePlaysAnotherAllowedModeWithTheSamePlayers()
		{
			WinSoccerMatch();
			Program.Run("press 1 Action1");
			Advance(4f);
			Program.Run("press 1 Action1");
			Advance(2f);

			Program.Run("click ShuffleModeButton");
			Advance(4f);

			GameStateType mode = GameManager.GSM.GetActiveState().GetAssociatedGameStateType();
			Assert.NotEqual(GameStateType.Soccer, mode);
			Assert.Contains(mode, GameManager.allowedGameModes);
			Assert.Equal(2, PlayerManager.GetPlayerInfos().Count);
		}

		/// <summary>Junkyard's trash bots walk to the garbage on the ground, eat it and grow, then wander off, staying on the ground.</summary>
		[Fact]
		public void TrashBotsWalkToTheGarbageEatItGrowAndWander()
		{
			Join(TeamID.Red, TeamID.Blue);
			Play(GameStateType.Soccer, GameScenes.JUNKYARD);
			TrashBot[] bots = UnityEngine.Object.FindObjectsOfType<TrashBot>();
			Assert.Equal(3, bots.Length);
			float scale = bots[0].transform.localScale.x;
			Advance(15f);
			Assert.All(bots, bot => Assert.True(bot.transform.localScale.x > scale));
			Vector3[] eaten = bots.Select(bot => bot.transform.position).ToArray();
			Advance(3f);
			Assert.All(bots.Zip(eaten), pair => Assert.True(Vector3.Distance(pair.First.transform.position, pair.Second) > 1f));
			// They wander on the arena's 40 m ground, never off it.
			for (int i = 0; i < 12; i++)
			{
				Advance(5f);
				Assert.All(bots, bot => Assert.True(Mathf.Abs(bot.transform.position.x) <= 20f && Mathf.Abs(bot.transform.position.z) <= 20f));
			}
			AssertRanClean();
		}

		[Fact]
		public void ABuildingBreaksOnItsThirdHitAndIsRebuiltOnceThePiecesSettle()
		{
			Join(TeamID.Red, TeamID.Blue);
			Play(GameStateType.Soccer, GameScenes.TINY_TOKYO);
			GameObject building = GameObject.Find("BreakableBuilding0");
			GameObject standing = building.transform.Find("Building").gameObject;
			Rigidbody[] pieces = building.GetComponentsInChildren<Rigidbody>(true);
			var ballHit = new Collision(UnityEngine.Object.FindObjectOfType<Ball>().GetComponent<Collider>(), Vector3.forward);
			void HitThreeTimes()
			{
				for (int i = 0; i < 3; i++)
				{
					Assert.True(standing.activeSelf);
					building.SendMessage("OnCollisionEnter", ballHit);
					Advance(1f);
				}
				Assert.False(standing.activeSelf);
			}

			HitThreeTimes();
			Assert.All(pieces, piece => Assert.True(piece.gameObject.activeSelf && !piece.isKinematic));

			// The pieces come to rest; they sink (2 s), and after soccer's wait (15 s) the building grows back (2 s)
			// and counts its hits afresh.
			Array.ForEach(pieces, piece => piece.Sleep());
			Advance(16f);
			Assert.False(standing.activeSelf);
			Advance(5f);
			Assert.All(pieces, piece => Assert.False(piece.gameObject.activeSelf));
			HitThreeTimes();
			AssertRanClean();
		}

		/// <summary>Pauses with controller 1 and returns the pause menu's button labels.</summary>
		static string[] Pause()
		{
			Program.Run("press 1 Command");
			Advance(1f);
			Assert.True(GameManager.GSM.IsInState(GameStateType.PauseMenu));
			return UIManager.GetPanel<PanelPauseMenu>().GetComponentsInChildren<UnityEngine.UI.Button>()
				.Select(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>().text).ToArray();
		}

		static void ClickPauseButton(string label)
		{
			UIManager.GetPanel<PanelPauseMenu>().GetComponentsInChildren<UnityEngine.UI.Button>()
				.First(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>().text == label).onClick.Invoke();
			Advance(4f);
		}

		[Fact]
		public void PauseMenuButtonsOpenSettingsAndReturnToModeSelectPlayerSelectAndTheMainMenu()
		{
			Join(TeamID.Red, TeamID.Blue);
			Play(GameStateType.Soccer);

			Assert.Equal(new[] { "RESUME", "MODE SELECT", "MAIN MENU", "SETTINGS" }, Pause());
			Assert.Equal(0f, Time.timeScale);
			ClickPauseButton("SETTINGS");
			Assert.True(UIManager.GetPanel<PanelSettings>().gameObject.activeSelf);
			ClickPauseButton("RESUME");
			Assert.True(GameManager.GSM.IsInState(GameStateType.PauseMenu));
			Program.Run("press 1 Action2");
			Advance(1f);
			Assert.False(UIManager.GetPanel<PanelSettings>().gameObject.activeSelf);
			ClickPauseButton("RESUME");
			Assert.True(GameManager.GSM.IsInState(GameStateType.Soccer));
			Assert.Equal(1f, Time.timeScale);
			Pause();

			// Mode select: the lobby of the same arena with the same players.
			ClickPauseButton("MODE SELECT");
			Assert.True(GameManager.GSM.IsInState(GameStateType.ArenaModeSelect));
			Assert.Equal(Arena, GameManager.GSM.GetActiveState<GameStateArenaMode>().GetLevelToLoad());
			Assert.Equal(2, PlayerManager.GetSpawnedPlayers().Count);

			Assert.Equal(new[] { "RESUME", "PLAYER SELECT", "MAIN MENU", "SETTINGS" }, Pause());
			ClickPauseButton("PLAYER SELECT");
			Assert.True(GameManager.GSM.IsInState(GameStateType.PlayerSelect));
			Assert.True(GameManager.GSM.IsStateActive(GameStateType.ArenaModeSelect));

			// Player select starts the lobby again; from there the main menu.
			Program.Run("press 1 Command");
			Advance(4f);
			Assert.True(GameManager.GSM.IsInState(GameStateType.ArenaModeSelect));
			Pause();
			ClickPauseButton("MAIN MENU");
			Assert.True(GameManager.GSM.IsInState(GameStateType.MainMenu));
			AssertRanClean();
		}

	}
}
