// The arenas the menus offer (GameManager.allowedArenas and the main menu's arena page), the biome arenas the
// adventure's quest matches play in, and what the arena states find in them: per arena a spawn payload (spawn points,
// camera data), the lobby payload (a ModeSelectTrigger per mode and the ArenaSelectTrigger) and one payload per match
// mode with its goals, flag goals and spawners, all handed to SSCStateManager._arenaPayloadData as the Managers scene
// would; and the match panels wired as their code reads them. Art is blank; physics is plain, so triggers are sent by
// the host's "trigger" verb or a test.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class ArenaSetup
	{
		public static readonly GameScenes[] Arenas = { GameScenes.AQUARIUM, GameScenes.BUG_MUSEUM, GameScenes.JUNKYARD, GameScenes.TINY_TOKYO };

		/// <summary>The biomes' arenas, where quest matches play (AdventureManager.GetBiomeAssociatedArena).</summary>
		static readonly GameScenes[] BiomeArenas = { GameScenes.ArenaLoader_Desert, GameScenes.ArenaLoader_Hollywood,
			GameScenes.ArenaLoader_Jungle, GameScenes.ArenaLoader_Kabob, GameScenes.ArenaLoader_Sea };

		static readonly GameStateType[] Modes = { GameStateType.Soccer, GameStateType.CaptureTheFlag, GameStateType.Sumo, GameStateType.PaintBall, GameStateType.Coinz };

		[RegistersScenes]
		static void Register()
		{
			foreach (GameScenes arena in Arenas.Concat(BiomeArenas))
			{
				GameScenes scene = arena;
				UnityEngine.SceneManagement.SceneManager.RegisterScene(scene.ToString(), (int)scene, () => BuildArena(scene));
			}
			// The paint mode reads its paint maps from Resources.
			var paintMap = new Texture2D(256, 256);
			paintMap.name = "Paintmap-0";
			Resources.Register("Paintmaps/Paintmap-0", paintMap);
		}

		/// <summary>The arena's own ground: a lightmapped floor the players stand on and the paint lands on, the kill zone under it, the cash cloud's path and the arena's hazards.</summary>
		static void BuildArena(GameScenes arena)
		{
			GameObject ground = SceneFiller.Child(null, "Ground");
			ground.AddComponent<BoxCollider>().size = new Vector3(40f, 0.1f, 40f);
			Physics.floor = ground.GetComponent<Collider>();
			MeshRenderer floor = PlayerSetup.Model(ground);
			floor.lightmapIndex = 0;
			// The floor's paint shader: the paint mode writes its mask into these.
			floor.sharedMaterial.SetTexture("_PaintMaskTex", null);
			floor.sharedMaterial.SetTexture("_PaintBumpTex", null);
			// The kill zone under the ground: whoever falls off the arena (a sumo ring-out) is killed there.
			GameObject killZone = SceneFiller.Child(null, "KillZone");
			killZone.transform.position = new Vector3(0f, -5f, 0f);
			BoxCollider zone = killZone.AddComponent<BoxCollider>();
			zone.isTrigger = true;
			zone.size = new Vector3(200f, 1f, 200f);
			SceneFiller.Add<KillActorZone>(killZone, ("_ignoreTypes", new string[0]));
			GameObject path = SceneFiller.Child(null, "CashCloudPath");
			path.AddComponent<BezierSpline>();
			SceneFiller.Add<CashCloudPath>(path);
			ArenaHazards.Build(arena);
		}

		/// <summary>A UI child on a RectTransform with the component, its fields filled as the scene holds them.</summary>
		static T Widget<T>(GameObject parent, string name, params (string field, object value)[] values) where T : Component
		{
			return SceneFiller.Add<T>(SceneFiller.Ui(parent, name), values);
		}

		static WidgetTeamScore TeamScore(GameObject parent, string name)
		{
			GameObject go = SceneFiller.Ui(parent, name);
			SceneFiller.Add<ScaleTween>(go);
			return SceneFiller.Add<WidgetTeamScore>(go);
		}

		/// <summary>The camera's blur for the pause menu and the rigidbody the unlock screen shakes.</summary>
		[SetsUp(typeof(CameraManager))]
		static void SetUpCameraManager(CameraManager camera)
		{
			if (!camera.GetComponent<Rigidbody>())
			{
				camera.gameObject.AddComponent<Rigidbody>().isKinematic = true;
			}
			if (!(UIBlur)SceneFiller.Get(camera, "_uiBlur"))
			{
				SceneFiller.Set(camera, "_uiBlur", SceneFiller.Add<UIBlur>(SceneFiller.Child(camera.gameObject, "UIBlur")));
			}
		}

		[SetsUp(typeof(PanelGameMode))]
		static void SetUpGameMode(PanelGameMode panel)
		{
			var anchors = new RectTransform[8];
			for (int i = 0; i < anchors.Length; i++)
			{
				anchors[i] = SceneFiller.Child(panel.gameObject, "TeamScoreAnchor" + i).AddComponent<RectTransform>();
			}
			SceneFiller.Set(panel, "_teamScoreTemplate", TeamScore(panel.gameObject, "TeamScoreTemplate"));
			SceneFiller.Set(panel, "_teamScoreAnchors", anchors);
			SceneFiller.Set(panel, "_timerWidget", Widget<WidgetTextDisplay>(panel.gameObject, "Timer"));
			SceneFiller.Set(panel, "_timeRunningOutScaleTween", Widget<ScaleTween>(panel.gameObject, "TimeRunningOut"));
		}

		[SetsUp(typeof(PanelGameOver))]
		static void SetUpGameOver(PanelGameOver panel)
		{
			SceneFiller.Set(panel, "_winnerText", Widget<WidgetTextDisplay>(panel.gameObject, "WinnerText"));
			SceneFiller.Set(panel, "_winnerScoreWidget", TeamScore(panel.gameObject, "WinnerScore"));
			SceneFiller.Set(panel, "_scoreWidgetTemplate", TeamScore(panel.gameObject, "ScoreTemplate"));
		}

		/// <summary>The continue prompt, and the fill: a low, medium and full meter sound (1, 1.5 and 2 s) and its curves.</summary>
		[SetsUp(typeof(PanelUnlockProgress))]
		static void SetUpUnlockProgress(PanelUnlockProgress panel)
		{
			SceneFiller.Set(panel, "_continueTween", Widget<ScaleTween>(panel.gameObject, "Continue"));
			// The meter's fill sounds, low to full, each with its clip.
			SceneFiller.Set(panel, "_fillMeterClips", new[] { 1f, 1.5f, 2f }.Select(s => AudioClip.Create("FillMeter", (int)(s * 44100), 1, 44100, false)).ToArray());
			SceneFiller.Set(panel, "_fillMeterSounds", new[] { GameSound.SFX_UI_FillMeter_Low, GameSound.SFX_UI_FillMeter_Medium, GameSound.SFX_UI_FillMeter_Full });
			SceneFiller.Set(panel, "_progressFillCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
			SceneFiller.Set(panel, "_fillTimeScaleCurve", AnimationCurve.Linear(0f, 0.5f, 1f, 1f));
		}

		/// <summary>The loot box stage (a prefab), the smash bar and instruction tweens, and one trophy per arena.</summary>
		[SetsUp(typeof(PanelUnlockReward))]
		static void SetUpUnlockReward(PanelUnlockReward panel)
		{
			GameObject stage = GameObject.CreatePrefab("UnlockRewardPayload");
			GameObject box = SceneFiller.Child(stage, "LootBox");
			box.AddComponent<Animator>();
			SceneFiller.Add<ScaleTween>(box);
			SceneFiller.Add<UnlockRewardPayload>(stage, ("_lootBoxAnim", box.GetComponent<Animator>()));
			SceneFiller.Set(panel, "_unlockScreenPayloadPrefab", stage.GetComponent<UnlockRewardPayload>());
			SceneFiller.Set(panel, "_smashBarTween", Widget<ScaleTween>(panel.gameObject, "SmashBar"));
			SceneFiller.Set(panel, "_smashInstructionTween", Widget<ScaleTween>(panel.gameObject, "SmashInstruction"));
			foreach (GameScenes arena in Arenas.Concat(BiomeArenas))
			{
				Resources.Register("ArenaDioramas/" + arena + "Trophy", GameObject.CreatePrefab(arena + "Trophy"));
			}
		}

		/// <summary>The next-match menu: the rematch button and the three shuffle buttons are wired as in the scene.</summary>
		[SetsUp(typeof(PanelNextMatchOptions))]
		static void SetUpNextMatch(PanelNextMatchOptions panel)
		{
			var rematch = (Button)SceneFiller.Get(panel, "_rematchButton");
			rematch.name = "RematchButton";
			rematch.onClick.AddListener(panel.OnClickRematch);
			var shuffle = (VerticalLayoutGroup)SceneFiller.Get(panel, "_shuffleLayout");
			ShuffleButton(shuffle.gameObject, "ShuffleAllButton", panel.OnClickShuffleAll);
			ShuffleButton(shuffle.gameObject, "ShuffleTeamsButton", panel.OnClickShuffleTeams);
			ShuffleButton(shuffle.gameObject, "ShuffleModeButton", panel.OnClickShuffleMode);
			((Button)SceneFiller.Get(panel, "_buttonTemplate")).name = "NextMatchButton";
		}

		static void ShuffleButton(GameObject parent, string name, UnityEngine.Events.UnityAction action)
		{
			GameObject go = SceneFiller.Ui(parent, name);
			SceneFiller.Child(go, "Text").AddComponent<TextMeshProUGUI>().text = name;
			go.AddComponent<Button>().onClick.AddListener(action);
		}

		[SetsUp(typeof(PanelPauseMenu))]
		static void SetUpPauseMenu(PanelPauseMenu panel)
		{
			if (!panel.GetComponent<RawImage>())
			{
				panel.gameObject.AddComponent<RawImage>();
			}
			((Button)SceneFiller.Get(panel, "_buttonTemplate")).name = "PauseButton";
			SceneFiller.Set(panel, "_infoWidgetTemplate", Widget<WidgetPausePlayerInfo>(panel.gameObject, "InfoTemplate"));
			SceneFiller.Set(panel, "_resizeHideMBs", new MonoBehaviour[0]);
		}

		[SetsUp(typeof(PanelGameNotifications))]
		static void SetUpGameNotifications(PanelGameNotifications panel)
		{
			SceneFiller.Set(panel, "_offscreenWidgetTemplate", Widget<WidgetOffscreenIndicator>(panel.gameObject, "OffscreenTemplate"));
		}

		[SetsUp(typeof(PanelInstructions))]
		static void SetUpInstructions(PanelInstructions panel)
		{
			SceneFiller.Child(panel.gameObject, "Layout").AddComponent<VerticalLayoutGroup>();
		}

		/// <summary>Each arena's payloads, as the Managers scene lists them.</summary>
		[SetsUp(typeof(SSCStateManager))]
		static void SetUpStateManager(SSCStateManager stateManager)
		{
			Type dataType = typeof(SSCStateManager).GetNestedType("ArenaPayloadData", BindingFlags.NonPublic);
			var existing = (Array)SceneFiller.Get(stateManager, "_arenaPayloadData");
			var entries = new List<object>();
			if (existing != null)
			{
				entries.AddRange(existing.Cast<object>());
			}
			// The mode prefabs the Tweakables asset holds (PlayerSetup makes them).
			var modes = (Tweakables.GameModeVars)SceneFiller.Get(HostScenes.Tweakables, "_gameModes");
			GameObject ball = modes.soccerBallPrefab;
			Flag flag = modes.flagPrefab.GetComponent<Flag>();
			foreach (GameScenes arena in Arenas.Concat(BiomeArenas))
			{
				object data = Activator.CreateInstance(dataType, true);
				SceneFiller.Set(data, "scene", arena);
				SceneFiller.Set(data, "spawnPayload", SpawnPayload(arena));
				SceneFiller.Set(data, "modePayloads", new ArenaModePayload[]
				{
					LobbyPayload(arena),
					SoccerPayload(arena, false, ball),
					SoccerPayload(arena, true, ball),
					SumoPayload(arena),
					FlagPayload(arena, false, flag),
					FlagPayload(arena, true, flag),
					CoinzPayload(arena),
					PaintPayload(arena, modes.paintBallPrefab.GetComponent<PaintBall>()),
				});
				entries.Add(data);
			}
			Array array = Array.CreateInstance(dataType, entries.Count);
			for (int i = 0; i < entries.Count; i++)
			{
				array.SetValue(entries[i], i);
			}
			SceneFiller.Set(stateManager, "_arenaPayloadData", array);
		}

		/// <summary>Eight spawn points on a ring (teams take neighbouring points) and the arena camera.</summary>
		static ArenaSpawnPayload SpawnPayload(GameScenes arena)
		{
			GameObject root = GameObject.CreatePrefab(arena + "_SpawnPayload");
			var points = new SpawnPoint[8];
			for (int i = 0; i < points.Length; i++)
			{
				float angle = i * Mathf.PI * 2f / points.Length;
				points[i] = Point(root, "Spawn" + i, new Vector3(Mathf.Cos(angle) * 6f, 0.5f, Mathf.Sin(angle) * 6f), null);
			}
			var camera = root.AddComponent<CameraSettingsData>();
			return SceneFiller.Add<ArenaSpawnPayload>(root, ("_spawnPoints", points), ("_camSettingsData", camera));
		}

		static SpawnPoint Point(GameObject parent, string name, Vector3 position, MonoBehaviour prefab)
		{
			GameObject go = SceneFiller.Child(parent, name);
			go.transform.localPosition = position;
			go.AddComponent<BoxCollider>().isTrigger = true;
			go.AddComponent<ActorSensor>();
			return SceneFiller.Add<SpawnPoint>(go, ("_spawnPrefab", prefab));
		}

		/// <summary>The lobby: a ModeSelectTrigger per match mode and the arena-change trigger.</summary>
		static ArenaModeSelectPayload LobbyPayload(GameScenes arena)
		{
			GameObject root = GameObject.CreatePrefab(arena + "_ModeSelectPayload");
			for (int i = 0; i < Modes.Length; i++)
			{
				GameObject trigger = SceneFiller.Child(root, Modes[i] + "ModeSelect");
				trigger.transform.localPosition = new Vector3(-8f + i * 4f, 0f, 8f);
				trigger.AddComponent<BoxCollider>().isTrigger = true;
				SceneFiller.Add<ModeSelectTrigger>(trigger, ("_modeToLoad", Modes[i]));
			}
			GameObject arenaSelect = SceneFiller.Child(root, "ArenaSelect");
			GameObject arenaTrigger = SceneFiller.Child(arenaSelect, "ArenaSelectTrigger");
			arenaTrigger.transform.localPosition = new Vector3(0f, 0f, -8f);
			arenaTrigger.AddComponent<BoxCollider>().isTrigger = true;
			SceneFiller.Add<ArenaSelectTrigger>(arenaTrigger);
			return SceneFiller.Add<ArenaModeSelectPayload>(root);
		}

		static T ModePayload<T>(GameObject root, bool bigMatch, int maxTeams, float gameTime, List<GenericSpawner> spawners) where T : GameModePayload
		{
			return SceneFiller.Add<T>(root, ("_isBigMatch", bigMatch), ("_maxTeamCount", maxTeams), ("_gameTime", gameTime),
				("_modeDescriptionTerm", "ModeDescription/" + typeof(T).Name.Replace("Payload", "")), ("_spawnsOnStart", spawners),
				("_poolPayload", null));
		}

		/// <summary>A ball spawner in the middle (a scored ball comes back) and a goal at each end; a goal scores for its own team.</summary>
		static SoccerPayload SoccerPayload(GameScenes arena, bool bigMatch, GameObject ball)
		{
			GameObject root = GameObject.CreatePrefab(arena + (bigMatch ? "_Soccer4v4Payload" : "_SoccerPayload"));
			GameObject spawner = SceneFiller.Child(root, "BallSpawner");
			var ballSpawner = SceneFiller.Add<BallSpawner>(spawner, ("_actorPrefab", ball.GetComponent<Ball>()), ("_respawnOnActorDestroyed", true));
			Goal(root, "RedGoal", TeamID.Red, new Vector3(12f, 0f, 0f));
			Goal(root, "BlueGoal", TeamID.Blue, new Vector3(-12f, 0f, 0f));
			return ModePayload<SoccerPayload>(root, bigMatch, 2, 90f, new List<GenericSpawner> { ballSpawner });
		}

		static BallGoal Goal(GameObject parent, string name, TeamID team, Vector3 position)
		{
			GameObject go = SceneFiller.Child(parent, name);
			go.transform.localPosition = position;
			go.AddComponent<BoxCollider>().isTrigger = true;
			PlayerSetup.Model(go);
			return SceneFiller.Add<BallGoal>(go, ("_teamID", team));
		}


		static SumoPayload SumoPayload(GameScenes arena)
		{
			GameObject root = GameObject.CreatePrefab(arena + "_SumoPayload");
			return ModePayload<SumoPayload>(root, false, 8, 90f, new List<GenericSpawner>());
		}

		/// <summary>A flag spawner with its flag goal per team slot (two, or four for the four-team payload); a flag comes back once killed.</summary>
		static CaptureTheFlagPayload FlagPayload(GameScenes arena, bool fourTeams, Flag flag)
		{
			GameObject root = GameObject.CreatePrefab(arena + (fourTeams ? "_CTF4Payload" : "_CTFPayload"));
			var spawners = new List<GenericSpawner>();
			int count = fourTeams ? 4 : 2;
			for (int i = 0; i < count; i++)
			{
				float angle = i * Mathf.PI * 2f / count;
				GameObject go = SceneFiller.Child(root, "FlagSpawner" + i);
				go.transform.localPosition = new Vector3(Mathf.Cos(angle) * 10f, 0f, Mathf.Sin(angle) * 10f);
				PlayerSetup.Model(go);
				GameObject goal = SceneFiller.Child(go, "FlagGoal");
				goal.AddComponent<BoxCollider>().isTrigger = true;
				PlayerSetup.Model(goal);
				SceneFiller.Add<FlagGoal>(goal);
				spawners.Add(SceneFiller.Add<FlagSpawner>(go, ("_actorPrefab", flag), ("_respawnOnActorDestroyed", true)));
			}
			return ModePayload<CaptureTheFlagPayload>(root, fourTeams, 4, 90f, spawners);
		}


		static CoinzPayload CoinzPayload(GameScenes arena)
		{
			GameObject root = GameObject.CreatePrefab(arena + "_CoinzPayload");
			return ModePayload<CoinzPayload>(root, false, 8, 90f, new List<GenericSpawner>());
		}

		/// <summary>The paint manager and a paint ball spawner.</summary>
		static PaintPayload PaintPayload(GameScenes arena, PaintBall paintBall)
		{
			GameObject root = GameObject.CreatePrefab(arena + "_PaintPayload");
			SceneFiller.Add<PaintManager>(SceneFiller.Child(root, "PaintManager"));
			var spawner = SceneFiller.Add<PaintBallSpawner>(SceneFiller.Child(root, "PaintBallSpawner"), ("_actorPrefab", paintBall));
			return ModePayload<PaintPayload>(root, false, 4, 90f, new List<GenericSpawner> { spawner });
		}
	}
}
