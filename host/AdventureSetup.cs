// The free hub and the adventure: the Overworld, the gym, hat shop and unlock hall side rooms, the day-end news show,
// the finale stage and the credits, each registered with the objects the code looks up there (hat cart, payloads,
// level, hat-roll, unlock-book and commentary triggers, quest location, entrance, biome gate and explore tags, respawn
// points); the spawn payloads these scenes add to SSCStateManager; AdventureManager's story-quest prefabs, chat lines
// and NPC friends; the adventure widgets in Tweakables; the quest, day-end and credits panels. Dialogue lines are
// one placeholder line per dialogue the scene would hold. Art is blank.
// The host also plays the physics part these jobs need (there is no physics here): `reach <object or character>
// [player]` puts a player at an object and sends its interact sensor the trigger message walking in would send; the
// rooms lay a floor (Physics.floor) and the bodies on it move at their velocity. `adventure` prints the scene, the day, the
// quests, the progress keys, the open dialogue and its choices, the day end's rows, the credits' hittable letters and
// words, the quest tasks, an open unlock book's entries, where the players and NPCs are (an NPC's quest location too),
// the commentary bubble and which biome gates are open; `seed <n>` seeds the engine's random numbers so a run's
// random picks (quest matches' modes, the finale's tie-breaker modes) repeat. The hub's toys and the gym's targets and
// bags are played with `collide <object> <other|pN> [speed]` (the collision two bodies report), `fling <body> vx vy vz`
// (a body's velocity) and `spin <toy> [turns]` (a toy on a joint swung full circles round its anchor); `leave <object>
// <other|pN>` sends the trigger exit of walking out. Pieces of ground at floor height with their own collider (the jump
// posts) become the floor while a player stands above one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
	public static class AdventureSetup
	{
		/// <summary>The characters each story quest places, quest giver first (the ones its code looks up).</summary>
		static readonly Dictionary<QuestType, CharacterType[]> QuestCharacters = new Dictionary<QuestType, CharacterType[]>
		{
			{ QuestType.Story_ArtIsSuffering, new[] { CharacterType.Peck, CharacterType.Spit } },
			{ QuestType.Story_BadWrap, new[] { CharacterType.Sniff, CharacterType.Flop } },
			{ QuestType.Story_BashfulBirthday, new[] { CharacterType.Peck, CharacterType.Piotr } },
			{ QuestType.Story_BuriedTreasure, new[] { CharacterType.Young, CharacterType.Spit } },
			{ QuestType.Story_CastAway, new[] { CharacterType.Remmy, CharacterType.Young } },
			{ QuestType.Story_ChallengeChaser, new[] { CharacterType.Young } },
			{ QuestType.Story_ExpertAdvice, new[] { CharacterType.Piotr, CharacterType.Jaws } },
			{ QuestType.Story_FashionBashin, new[] { CharacterType.Piotr, CharacterType.BonBon } },
			{ QuestType.Story_FuryWorry, new[] { CharacterType.Hedgie, CharacterType.Allie } },
			{ QuestType.Story_GottaSlowDown, new[] { CharacterType.Hedgie, CharacterType.Young } },
			{ QuestType.Story_HideAndScout, new[] { CharacterType.Scout, CharacterType.Remmy } },
			{ QuestType.Story_LostAndFound, new[] { CharacterType.Remmy, CharacterType.Sniff } },
			{ QuestType.Story_MakeoverTakeover, new[] { CharacterType.BonBon, CharacterType.Sniff } },
			{ QuestType.Story_MiseryLovesCompany, new[] { CharacterType.Piotr, CharacterType.Peck } },
			{ QuestType.Story_MixtapeMixup, new[] { CharacterType.Flop } },
			{ QuestType.Story_OutfitOutrun, new[] { CharacterType.BonBon, CharacterType.Young } },
			{ QuestType.Story_PeculiarPackage, new[] { CharacterType.Hedgie, CharacterType.Jaws } },
			{ QuestType.Story_PiotrsSecret, new[] { CharacterType.Remmy, CharacterType.Piotr } },
			{ QuestType.Story_ProblematicPoem, new[] { CharacterType.Spit, CharacterType.BonBon } },
			{ QuestType.Story_RaceHorse, new[] { CharacterType.Piotr, CharacterType.Young } },
			{ QuestType.Story_RapRevisionist, new[] { CharacterType.Flop, CharacterType.BonBon } },
			{ QuestType.Story_SadShopper, new[] { CharacterType.BonBon, CharacterType.Peck } },
			{ QuestType.Story_SchemeTeam, new[] { CharacterType.Remmy, CharacterType.Jaws } },
			{ QuestType.Story_SneakSuit, new[] { CharacterType.BonBon, CharacterType.Remmy } },
			{ QuestType.Story_SpitsPoem, new[] { CharacterType.Spit, CharacterType.Flop } },
			{ QuestType.Story_TheLastHotdog, new[] { CharacterType.Allie, CharacterType.Scout } },
		};

		/// <summary>The side rooms and the state their entrance in the hub leads to.</summary>
		static readonly (GameScenes level, GameStateType state, Vector3 position)[] HubDoors =
		{
			(GameScenes.Gym, GameStateType.GymTutorial, new Vector3(-20f, 0f, 10f)),
			(GameScenes.HatShop, GameStateType.SideRoom, new Vector3(20f, 0f, 10f)),
			(GameScenes.UnlockHall, GameStateType.SideRoom, new Vector3(0f, 0f, 25f)),
			(GameScenes.AQUARIUM, GameStateType.ArenaModeSelect, new Vector3(0f, 0f, -25f)),
			(GameScenes.Overworld, GameStateType.AdventureTutorial, new Vector3(5f, 0f, 0f)),
		};

		#region Hooks

		[RegistersScenes]
		static void Register()
		{
			SceneManager.RegisterScene(GameScenes.Overworld.ToString(), (int)GameScenes.Overworld, BuildOverworld);
			SceneManager.RegisterScene(GameScenes.Gym.ToString(), (int)GameScenes.Gym, BuildGym);
			SceneManager.RegisterScene(GameScenes.HatShop.ToString(), (int)GameScenes.HatShop, BuildHatShop);
			SceneManager.RegisterScene(GameScenes.UnlockHall.ToString(), (int)GameScenes.UnlockHall, BuildUnlockHall);
			SceneManager.RegisterScene(GameScenes.AdventureDayEndScene.ToString(), (int)GameScenes.AdventureDayEndScene, BuildDayEnd);
			SceneManager.RegisterScene(GameScenes.AdventureFinale.ToString(), (int)GameScenes.AdventureFinale, BuildFinale);
			SceneManager.RegisterScene(GameScenes.CreditsScene.ToString(), (int)GameScenes.CreditsScene, BuildCredits);

			EngineLoop.BeforeUpdate -= MoveBodies;
			EngineLoop.BeforeUpdate += MoveBodies;
			_spins.Clear();
			EngineLoop.BeforeUpdate -= SpinBodies;
			EngineLoop.BeforeUpdate += SpinBodies;

			Tilde.Console.instance.AddCommands(new Dictionary<string, Tilde.Console.CommandEntry>
			{
				{ "reach", new Tilde.Console.CommandEntry(Reach) },
				{ "adventure", new Tilde.Console.CommandEntry(Describe) },
				{ "seed", new Tilde.Console.CommandEntry(Seed) },
				{ "collide", new Tilde.Console.CommandEntry(Collide) },
				{ "fling", new Tilde.Console.CommandEntry(Fling) },
				{ "spin", new Tilde.Console.CommandEntry(Spin) },
				{ "leave", new Tilde.Console.CommandEntry(Leave) },
			});
		}

		/// <summary>The adventure widgets the triggers, quests and coin counters spawn; kept where another part set them.</summary>
		[SetsUp(typeof(Tweakables))]
		static void SetUpTweakables(Tweakables tweakables)
		{
			var ui = (GameUIVars)SceneFiller.Get(tweakables, "_ui");
			ui.interactPrefab = ui.interactPrefab ? ui.interactPrefab : InteractWidgetPrefab();
			ui.questNPCPrefab = ui.questNPCPrefab ? ui.questNPCPrefab : TextFollowPrefab("QuestNPCWidget");
			ui.textFollowPrefab = ui.textFollowPrefab ? ui.textFollowPrefab : TextFollowPrefab("TextFollowWidget");
			ui.hatCoinsPrefab = ui.hatCoinsPrefab ? ui.hatCoinsPrefab : HatCoinsPrefab();
			ui.hatSelectPrefab = ui.hatSelectPrefab ? ui.hatSelectPrefab : HatSelectPrefab();
			ui.unlockBookPrefab = ui.unlockBookPrefab ? ui.unlockBookPrefab : UnlockBookPrefab();
			if (!ui.physicsTextPrefab)
			{
				// A letter or word of the credits: its collider, its body (still until a hit sets it dynamic) and its text.
				GameObject text = UIPrefab("PhysicsText");
				text.AddComponent<BoxCollider>();
				Rigidbody body = text.AddComponent<Rigidbody>();
				body.isKinematic = true;
				SceneFiller.Add<DynamicOnHit>(text, ("_rbsToSetDynamic", new[] { body }));
				ui.physicsTextPrefab = text.AddComponent<TextMeshProUGUI>();
			}

			// Walking keeps full control until knock-back takes it away (the NPCs walk the hub with it).
			foreach (string field in new[] { "_player", "_entity" })
			{
				var entity = (EntityVars)SceneFiller.Get(tweakables, field);
				if (entity.involuntaryVelocityControlCurve.length == 0)
				{
					entity.involuntaryVelocityControlCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
				}
			}

			// The pickup the collectible race lays along its path.
			var common = (CommonVars)SceneFiller.Get(tweakables, "_common");
			if (!common.collectiblePrefab)
			{
				GameObject pickup = GameObject.CreatePrefab("CollectiblePickup");
				pickup.AddComponent<SphereCollider>().isTrigger = true;
				common.collectiblePrefab = SceneFiller.Add<CollectiblePickup>(pickup);
			}

			// The hub's song, whose length the biome tracks keep in step with.
			var audio = (AudioVars)SceneFiller.Get(tweakables, "_audio");
			if (!audio.overworldSong)
			{
				audio.overworldSong = AudioClip.Create("OverworldSong", 44100 * 38, 1, 44100, false);
			}

			var adventure = (AdventureVars)SceneFiller.Get(tweakables, "_adventure");
			if (!adventure.questTriggerPrefab)
			{
				GameObject trigger = GameObject.CreatePrefab("QuestStartTrigger");
				trigger.AddComponent<BoxCollider>().isTrigger = true;
				// Its own kinematic body, so the trigger is found from its collider when it rides on an NPC.
				trigger.AddComponent<Rigidbody>().isKinematic = true;
				adventure.questTriggerPrefab = SceneFiller.Add<QuestStartTrigger>(trigger);
			}
		}

		/// <summary>One story-quest prefab per quest type, the chat lines NPCs say and each NPC's friends.</summary>
		[SetsUp(typeof(AdventureManager))]
		static void SetUpAdventureManager(AdventureManager manager)
		{
			var quests = new List<StoryQuest>();
			foreach (KeyValuePair<QuestType, CharacterType[]> entry in QuestCharacters)
			{
				string className = entry.Key.ToString().Replace("Story_", "") + "Quest";
				Type type = typeof(StoryQuest).Assembly.GetType(className);
				GameObject prefab = GameObject.CreatePrefab(className);
				var quest = (StoryQuest)SceneFiller.Add(prefab, type,
					("_questType", entry.Key),
					("_characterSetups", entry.Value.Select(c => new Quest.CharacterSetup { character = c }).ToArray()));
				Lines(quest, entry.Value[0], 0);
				quests.Add(quest);
			}
			SceneFiller.Set(manager, "_storyQuests", quests.ToArray());

			CharacterType[] npcs = QuestCharacters.Values.SelectMany(c => c).Distinct().ToArray();
			var cache = ScriptableObject.CreateInstance<ChatDialogueCache>();
			cache.name = "ChatDialogueCache";
			cache.hintChatDialogues.Add(Chat("Hint", CharacterType.None));
			SceneFiller.Set(cache, "_characterChatDialogues", npcs.Select(c =>
			{
				var entry = new ChatDialogueCache.CharacterChatDialogues { enumType = c };
				entry.dialogues.Add(Chat(c + " chat", c));
				return entry;
			}).ToList());
			SceneFiller.Set(cache, "_biomeChatDialogues", Enum.GetValues(typeof(Biome)).Cast<Biome>().Select(b =>
			{
				var entry = new ChatDialogueCache.BiomeChatDialogues { enumType = b };
				entry.dialogues.Add(Chat(b + " chat", CharacterType.None));
				return entry;
			}).ToList());
			SceneFiller.Set(manager, "_chatDialogueCache", cache);

			SceneFiller.Set(manager, "_npcFriends", npcs.Select(c =>
			{
				var friends = new AdventureManager.NPCFriends { enumType = c };
				friends.friends.AddRange(npcs.Where(f => f != c).Take(2));
				return friends;
			}).ToList());
		}

		/// <summary>
		/// The spawn payloads of the hub and its side rooms, appended to the arenas' entries (the arena setup fills
		/// the array for the arenas).
		/// </summary>
		[SetsUp(typeof(SSCStateManager))]
		static void SetUpStateManager(SSCStateManager manager)
		{
			Type dataType = typeof(SSCStateManager).GetNestedType("ArenaPayloadData", BindingFlags.NonPublic);
			var current = (Array)SceneFiller.Get(manager, "_arenaPayloadData") ?? Array.CreateInstance(dataType, 0);
			var scenes = new[] { GameScenes.Overworld, GameScenes.Gym, GameScenes.HatShop, GameScenes.UnlockHall };
			var all = Array.CreateInstance(dataType, current.Length + scenes.Length);
			Array.Copy(current, all, current.Length);
			for (int i = 0; i < scenes.Length; i++)
			{
				object data = Activator.CreateInstance(dataType, true);
				dataType.GetField("scene").SetValue(data, scenes[i]);
				dataType.GetField("spawnPayload").SetValue(data, SpawnPayloadPrefab(scenes[i]));
				dataType.GetField("modePayloads").SetValue(data, new ArenaModePayload[0]);
				all.SetValue(data, current.Length + i);
			}
			SceneFiller.Set(manager, "_arenaPayloadData", all);
		}

		/// <summary>
		/// The hub's camera parts: the spawn point riding with the camera where it looks, its focus at the settings'
		/// distance in front of it (a straggler respawns there in view), and the top-down history camera the hub switches on.
		/// </summary>
		[SetsUp(typeof(CameraManager))]
		static void SetUpCameraManager(CameraManager camera)
		{
			if (!camera.GetComponentInChildren<SpawnPoint>(true))
			{
				SpawnPoint<SpawnPoint>(camera.gameObject, "CameraSpawnPoint", Vector3.zero).transform.localPosition = Vector3.forward * camera.cameraSettings.distance;
			}
			if (!camera.GetComponentInChildren<HistoryRender>(true))
			{
				GameObject history = SceneFiller.Child(camera.gameObject, "HistoryCamera");
				history.AddComponent<Camera>().orthographic = true;
				history.AddComponent<HistoryRender>().enabled = false;
			}
		}

		/// <summary>An NPC's chat trigger is talked to again and again (a later talk repeats the chat).</summary>
		[SetsUp(typeof(ChatTrigger))]
		static void SetUpChatTrigger(ChatTrigger chat)
		{
			chat.allowMultipleUses = true;
		}

		/// <summary>The task list (one anchor template with the task widget in a vertical layout) and the quest-complete pane.</summary>
		[SetsUp(typeof(PanelQuest))]
		static void SetUpPanelQuest(PanelQuest panel)
		{
			GameObject layout = SceneFiller.Child(panel.gameObject, "TaskLayout");
			layout.AddComponent<RectTransform>();
			layout.AddComponent<VerticalLayoutGroup>();
			GameObject anchor = SceneFiller.Child(layout, "TaskAnchor");
			RectTransform anchorRect = anchor.AddComponent<RectTransform>();
			GameObject task = SceneFiller.Child(anchor, "WidgetQuestTask");
			task.AddComponent<RectTransform>();
			SceneFiller.Add<WidgetQuestTask>(task, ("_colorSets", new[]
			{
				new WidgetQuestTask.ColorSet { background = Color.yellow, pattern = Color.white },
				new WidgetQuestTask.ColorSet { background = Color.cyan, pattern = Color.white },
			}));
			SceneFiller.Set(panel, "_taskAnchorTemplate", anchorRect);
			Tweens(panel, "_questCompletePane", "_progressText");
			var pane = (Component)SceneFiller.Get(panel, "_questCompletePane");
			SceneFiller.Set(panel, "_questCompleteTextTween", SceneFiller.Add<ScaleTween>(SceneFiller.Child(pane.gameObject, "QuestCompleteText")));
			foreach (string star in new[] { "_topStar", "_bottomStar" })
			{
				((Component)SceneFiller.Get(panel, star)).gameObject.AddComponent<Shadow>();
			}
		}

		/// <summary>The stat rows' reveal tweens and the curve the counters tick up along (0 to 1).</summary>
		[SetsUp(typeof(PanelDayEnd))]
		static void SetUpPanelDayEnd(PanelDayEnd panel)
		{
			SceneFiller.Set(panel, "_tickUpStatCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
			Tweens(panel, "_islandExploredProgressText", "_matchesPlayedProgressText", "_stuffUnlockedProgressText", "_winRatingProgressText");
			foreach (string field in new[] { "_islandExploredTween", "_matchesPlayedTween", "_stuffUnlockedTween", "_winRatingTween", "_continueButtonTween" })
			{
				SceneFiller.Set(panel, field, SceneFiller.Add<ScaleTween>(SceneFiller.Child(panel.gameObject, field.TrimStart('_'))));
			}
		}

		/// <summary>The credit panes (a layout of a title and a few lines) and the spawn points the players drop in at.</summary>
		[SetsUp(typeof(PanelCredits))]
		static void SetUpPanelCredits(PanelCredits panel)
		{
			GameObject panes = SceneFiller.Child(panel.gameObject, "CreditPanes");
			RectTransform panesRect = panes.AddComponent<RectTransform>();
			GameObject pane = SceneFiller.Child(panes, "Pane");
			pane.AddComponent<RectTransform>();
			pane.AddComponent<VerticalLayoutGroup>();
			var title = SceneFiller.Child(pane, "Title").AddComponent<TextMeshProUGUI>();
			title.text = "Credits";
			var lines = SceneFiller.Child(pane, "Lines").AddComponent<TextMeshProUGUI>();
			lines.text = "Thanks for playing\nSee you next season";
			// The title breaks into hittable letters, the lines into hittable words.
			SceneFiller.Set(panel, "_perCharPhysicsTexts", new[] { title });
			SceneFiller.Set(panel, "_perWordPhysicsTexts", new[] { lines });
			SceneFiller.Set(panel, "_creditPanesRoot", panesRect);
			SceneFiller.Set(panel, "_spawnPoints", Enumerable.Range(0, 4)
				.Select(i => SpawnPoint<SpawnPoint>(panel.gameObject, "CreditsSpawn" + i, new Vector3(i * 2f, 0f, 0f))).ToArray());
			SceneFiller.Set(panel, "_songClip", AudioClip.Create("CreditsSong", 44100 * 30, 1, 44100, false));
		}

		#endregion

		#region Scenes

		/// <summary>
		/// The hub: the hat cart, the entrance sets (one per level the hub is entered from), the doors to the side
		/// rooms and arenas, one gate and one wander path per biome, the explore zones, a quest location with its
		/// sub-locations for every hub and biome location, respawn points, the tutorial payload and the hub activities.
		/// </summary>
		static void BuildOverworld()
		{
			Floor();
			GameObject root = SceneFiller.Child(null, "Overworld");
			HatCart(root, new Vector3(10f, 0f, 0f));

			var entrances = new[] { GameScenes.EntranceHub, GameScenes.Gym, GameScenes.HatShop, GameScenes.UnlockHall, GameScenes.Overworld };
			for (int i = 0; i < entrances.Length; i++)
			{
				GameObject set = SceneFiller.Child(root, "Entrance" + entrances[i]);
				set.transform.position = new Vector3(i * 3f, 0f, -3f);
				// One point per player slot, eight in two rows.
				Transform[] points = Enumerable.Range(0, 8).Select(j => SceneFiller.Child(set, "Spawn" + j).transform).ToArray();
				for (int j = 0; j < points.Length; j++)
				{
					points[j].localPosition = new Vector3(j % 4, 0f, -(j / 4));
				}
				SceneFiller.Add<EntranceSpawnsTag>(set, ("_level", entrances[i]), ("_spawnPoints", points));
			}

			foreach (var door in HubDoors)
			{
				Door(root, "To" + door.level + "_" + door.state, door.position, door.level, door.state);
			}

			foreach (Biome biome in new[] { Biome.Jungle, Biome.Sea, Biome.Desert, Biome.Hollywood })
			{
				GameObject gate = SceneFiller.Child(root, biome + "Gate");
				gate.transform.position = new Vector3((int)biome * 30f, 0f, 50f);
				gate.AddComponent<BoxCollider>();
				SceneFiller.Add<BiomeGate>(gate, ("_biome", biome));
			}

			// Each biome's wander path (its spline runs along the biome's strip of the hub).
			foreach (Biome biome in Enum.GetValues(typeof(Biome)).Cast<Biome>())
			{
				GameObject path = SceneFiller.Child(root, biome + "Path");
				path.transform.position = new Vector3((int)biome * 12f - 42f, 0f, 30f);
				path.AddComponent<BezierSpline>();
				SceneFiller.Add<BiomeSplineTag>(path, ("_biome", biome));
			}

			var trackers = new[] { ExploreTracker.HubFront, ExploreTracker.HubCenter, ExploreTracker.JungleEntrance, ExploreTracker.SeaEntrance };
			for (int i = 0; i < trackers.Length; i++)
			{
				GameObject zone = SceneFiller.Child(root, "Explore" + trackers[i]);
				zone.transform.position = new Vector3(i * 10f, 0f, 60f);
				zone.AddComponent<BoxCollider>().size = new Vector3(10f, 4f, 10f * (i + 1));
				SceneFiller.Add<ExploreTrackerZone>(zone, ("_tracker", trackers[i]));
			}

			int index = 0;
			foreach (QuestLocation location in Enum.GetValues(typeof(QuestLocation)).Cast<QuestLocation>())
			{
				if (location == QuestLocation.None || location.ToString().Contains("Tutorial") && location != QuestLocation.AdventureTutorial)
				{
					continue;
				}
				Vector3 position;
				if (location == QuestLocation.AdventureTutorial)
				{
					position = new Vector3(3f, 0f, 8f);
				}
				else if (location == QuestLocation.HubGym)
				{
					position = new Vector3(-17f, 0f, 8f);
				}
				else
				{
					position = new Vector3((index % 8) * 12f - 42f, 0f, 20f + (index / 8) * 12f);
					index++;
				}
				LocationTag(root, location, position);
			}

			for (int i = 0; i < 3; i++)
			{
				SpawnPoint<RespawnPoint>(root, "RespawnPoint" + i, new Vector3(i * 20f, 0f, 0f));
			}

			Lines(SceneFiller.Add<AdventureTutorialPayload>(SceneFiller.Child(root, "AdventureTutorialPayload")), CharacterType.Scout, 0);

			HubActivities(root);
			HubRidesAndAmbience(root);
		}

		/// <summary>
		/// The gym: the hat cart, Scout's two spots, the tutorial's pieces (the spots, the stomp button, the targets and
		/// the punching bags, each counting toward its step), the highlights and the exit to the hat shop.
		/// </summary>
		static void BuildGym()
		{
			Floor();
			GameObject root = SceneFiller.Child(null, "Gym");
			HatCart(root, new Vector3(8f, 0f, 0f));
			SideRoomSpots(root);
			LocationTag(root, QuestLocation.GymTutorialTargetGame, new Vector3(0f, 0f, 10f));
			LocationTag(root, QuestLocation.GymTutorialPunchingBags, new Vector3(10f, 0f, 10f));
			GymPiece(root, "TargetGameSpot", new Vector3(0f, 0f, 10f), "GymGoToTargetGame", true);
			GymPiece(root, "PunchingBagsSpot", new Vector3(10f, 0f, 10f), "GymGoToPunchingBags", true);
			for (int i = 0; i < 2; i++)
			{
				GymPiece(root, "GymTarget" + i, new Vector3(-2f + i * 4f, 1f, 14f), "GymHitTargets", false);
				GymPiece(root, "PunchingBag" + i, new Vector3(8f + i * 4f, 1f, 13f), "GymHitPunchingBags", false);
			}
			// The stomp button sets its key when pressed.
			PoundButton stomp = PoundButton(root, "StompButton", "StompSensor", new Vector3(-4f, 0f, 10f));
			PressEvent(stomp).AddListener(SceneFiller.Add<GymProgressOnHit>(stomp.gameObject, ("_progressKey", "GymStompButton")).SetProgress);
			GoToLevelTrigger exit = Door(root, "GymExit", new Vector3(0f, 0f, -8f), GameScenes.HatShop, GameStateType.HatShopTutorial);
			var payload = SceneFiller.Add<GymTutorialPayload>(SceneFiller.Child(root, "GymTutorialPayload"), ("_exitTrigger", exit));
			Lines(payload, CharacterType.Scout, 0);
			exit.gameObject.SetActive(false);
		}

		/// <summary>
		/// The hat shop: the hat cart, the roll machine, Scout's spot and the exit (on to the unlock hall in the
		/// tutorial; a second door leads back to the hub).
		/// </summary>
		static void BuildHatShop()
		{
			Floor();
			GameObject root = SceneFiller.Child(null, "HatShop");
			HatCart(root, new Vector3(6f, 0f, 0f));
			SideRoomSpots(root);
			LocationTag(root, QuestLocation.HatShopTutorial, new Vector3(0f, 0f, 8f));

			GameObject roll = SceneFiller.Child(root, "HatRollTrigger");
			roll.transform.position = new Vector3(-6f, 0f, 0f);
			roll.AddComponent<BoxCollider>().isTrigger = true;
			var rollTrigger = SceneFiller.Add<HatRollTrigger>(roll);
			SceneFiller.Set(rollTrigger, "allowMultipleUses", true);
			Tweens(rollTrigger, "_lootBox");
			Lines(rollTrigger, CharacterType.None, 0);

			GoToLevelTrigger exit = Door(root, "HatShopExit", new Vector3(0f, 0f, -8f), GameScenes.UnlockHall, GameStateType.UnlockHallTutorial);
			Door(root, "HatShopToHub", new Vector3(4f, 0f, -8f), GameScenes.Overworld, GameStateType.Overworld);
			Lines(SceneFiller.Add<HatShopTutorialPayload>(SceneFiller.Child(root, "HatShopTutorialPayload"), ("_exitTrigger", exit)), CharacterType.Scout, 0);
		}

		/// <summary>The unlock hall: a book for hats, characters and costumes, Scout's spot and the door back to the hub.</summary>
		static void BuildUnlockHall()
		{
			Floor();
			GameObject root = SceneFiller.Child(null, "UnlockHall");
			SideRoomSpots(root);
			LocationTag(root, QuestLocation.UnlockHallTutorial, new Vector3(0f, 0f, 8f));
			// The books the widget lists: hats, characters and costumes.
			UnlockType[] types = { UnlockType.Hat, UnlockType.Character, UnlockType.Skin };
			for (int i = 0; i < types.Length; i++)
			{
				// The book model (it flies to the camera while open): its cover and its pages, whose second
				// material shows the page the book's camera renders; the trigger rides on it.
				GameObject book = SceneFiller.Child(root, types[i] + "Book");
				book.transform.position = new Vector3(-6f + i * 4f, 0f, 4f);
				var cover = SceneFiller.Child(book, "Cover").AddComponent<SkinnedMeshRenderer>();
				var pages = SceneFiller.Child(book, "Pages").AddComponent<SkinnedMeshRenderer>();
				pages.sharedMaterials = new[] { new Material((Shader)null), new Material((Shader)null) };
				GameObject trigger = SceneFiller.Child(book, types[i] + "BookTrigger");
				trigger.AddComponent<BoxCollider>().isTrigger = true;
				GameObject canvas = SceneFiller.Child(trigger, "BookCanvas");
				canvas.AddComponent<RectTransform>();
				SceneFiller.Add<UnlockBookTrigger>(trigger, ("_bookCanvas", canvas.AddComponent<Canvas>()), ("_unlockType", types[i]),
					("_parentBook", cover), ("_childBook", pages));
			}
			Door(root, "UnlockHallExit", new Vector3(0f, 0f, -8f), GameScenes.Overworld, GameStateType.Overworld);
		}

		/// <summary>The living room with the news show: camera poses, the news cameras, Dirk's spot and the show's lines.</summary>
		static void BuildDayEnd()
		{
			Floor();
			GameObject root = SceneFiller.Child(null, "AdventureDayEnd");
			GameObject news = SceneFiller.Child(root, "WidgetTVNews");
			news.AddComponent<RectTransform>();
			news.AddComponent<Canvas>();
			var headline = SceneFiller.Child(news, "Headline").AddComponent<TextMeshProUGUI>();
			headline.gameObject.AddComponent<ScaleTween>();
			var tv = SceneFiller.Add<WidgetTVNews>(news, ("_headlineText", headline));
			Camera[] cams = Enumerable.Range(0, 3).Select(i => SceneFiller.Child(root, "NewsCam" + i).AddComponent<Camera>()).ToArray();
			var payload = SceneFiller.Add<AdventureDayEndPayload>(SceneFiller.Child(root, "AdventureDayEndPayload"),
				("_widgetTVNews", tv), ("_newsCams", cams),
				("_dayIntroDialogues", Enumerable.Range(0, AdventureManager.DaysInSeason + 1).Select(i => new AdventureDayEndPayload.DayIntroDialogue()).ToArray()));
			Lines(payload, CharacterType.Dirk, 0);
		}

		/// <summary>The finale stage: the podium and tie-breaker poses, the camera sets, the award lines and the curtains.</summary>
		static void BuildFinale()
		{
			Floor();
			GameObject root = SceneFiller.Child(null, "AdventureFinaleStage");
			var weights = Enum.GetValues(typeof(CharacterType)).Cast<CharacterType>().Where(c => c != CharacterType.None)
				.Select(c => new FinaleNPCAwardWeights { enumType = c }).ToList();
			var payload = SceneFiller.Add<AdventureFinalePayload>(SceneFiller.Child(root, "AdventureFinalePayload"), ("_npcAwardWeights", weights));
			string[] awards = { "_athleticismAward", "_sportsmanshipAward", "_curiosityAward", "_styleAward" };
			for (int i = 0; i < awards.Length; i++)
			{
				SceneFiller.Set(SceneFiller.Get(payload, awards[i]), "_awardType", (AwardType)i);
			}
			Lines(payload, CharacterType.Dirk, 0);
		}

		/// <summary>The credits play on PanelCredits; the scene itself only holds the floor and a respawn point.</summary>
		static void BuildCredits()
		{
			Floor();
			SpawnPoint<RespawnPoint>(null, "RespawnPoint", new Vector3(0f, 0f, -2f));
		}

		#endregion

		#region Scene pieces

		/// <summary>
		/// The hub's activities: a commentary bubble, a dig spot and the hat-coin toys (hoop, target game, collectible
		/// race, jump pad, coin post, swing, tetherball).
		/// </summary>
		static void HubActivities(GameObject root)
		{
			// The commentary bubbles sit under the commentary root, which shows them only while the setting is on.
			GameObject commentaryRoot = SceneFiller.Child(root, "CommentaryRoot");
			GameObject bubbles = SceneFiller.Child(commentaryRoot, "Commentary");
			SceneFiller.Add<CommentaryRoot>(commentaryRoot, ("_commentaryGO", bubbles));
			GameObject commentary = SceneFiller.Child(bubbles, "CommentaryTrigger");
			commentary.transform.position = new Vector3(-10f, 0f, 0f);
			commentary.AddComponent<BoxCollider>().isTrigger = true;
			GameObject bubble = SceneFiller.Child(commentary, "Bubble");
			var bubbleRenderer = bubble.AddComponent<MeshRenderer>();
			var shell = SceneFiller.Child(bubble, "Shell").AddComponent<MeshRenderer>();
			var glow = SceneFiller.Child(bubble, "Glow").AddComponent<ParticleSystemRenderer>();
			foreach (Renderer renderer in new Renderer[] { bubbleRenderer, shell, glow })
			{
				renderer.sharedMaterial = new Material((Shader)null);
			}
			SceneFiller.Add<CommentaryTrigger>(commentary, ("allowMultipleUses", true), ("_commentarySound", FirstSound("SFX_Commentary_")),
				("_bubble", bubble.transform), ("_bubbleTween", SceneFiller.Add<ScaleTween>(bubble)),
				("_bubbleRenderer", bubbleRenderer), ("_bubbleShellRenderer", shell), ("_bubbleGlowVFX", glow));

			// The dig spot is dug three times, so it stays usable after each dig.
			GameObject dig = SceneFiller.Child(root, "DigTrigger");
			dig.transform.position = new Vector3(-15f, 0f, 0f);
			dig.AddComponent<BoxCollider>().isTrigger = true;
			SceneFiller.Add<DigTrigger>(dig, ("allowMultipleUses", true), ("_dirtPile", SceneFiller.Child(dig, "DirtPile").transform));

			// The basketball hoop (a trigger the ball drops through) and its ball.
			GameObject hoop = SceneFiller.Child(root, "BasketballHoop");
			hoop.transform.position = new Vector3(-20f, 3f, -10f);
			hoop.AddComponent<BoxCollider>().isTrigger = true;
			SceneFiller.Add<BasketballHoop>(hoop);
			HubBall<BallPhysics>(root, "Basketball", new Vector3(-20f, 4f, -10f));

			// The target game: three targets and a ball for each (a ball is spent on the target it breaks).
			GameObject targetGame = SceneFiller.Child(root, "BallTargetGame");
			targetGame.transform.position = new Vector3(-30f, 0f, -10f);
			BallTarget[] targets = Enumerable.Range(0, 3).Select(i =>
			{
				GameObject target = SceneFiller.Child(targetGame, "BallTarget" + i);
				target.transform.localPosition = new Vector3(i * 2f, 1f, 4f);
				target.AddComponent<BoxCollider>();
				return SceneFiller.Add<BallTarget>(target);
			}).ToArray();
			SceneFiller.Add<BallTargetGame>(targetGame, ("_ballTargets", targets), ("_autoRestart", true));
			for (int i = 0; i < targets.Length; i++)
			{
				// Up in the air, where a hit sends it (a ball on the ground forgets its hitter).
				HubBall<Ball>(root, "TargetBall" + i, new Vector3(-30f + i * 2f, 3f, -8f));
			}

			// The collectible race: a pound button that starts the race, and the path its pickups are laid along.
			GameObject race = SceneFiller.Child(root, "CollectibleRace");
			race.transform.position = new Vector3(-40f, 0f, -10f);
			GameObject path = SceneFiller.Child(race, "RacePath");
			var spline = path.AddComponent<BezierSpline>();
			spline.transform.localPosition = new Vector3(0f, 0f, 5f);
			PoundButton button = PoundButton(race, "PoundButton", "PoundSensor", race.transform.position);
			var raceGame = SceneFiller.Add<CollectibleRace>(race, ("_collectiblePath", spline));
			PressEvent(button).AddListener(raceGame.StartRace);

			// A jump pad (a trigger that throws whoever enters it 10 up).
			GameObject pad = SceneFiller.Child(root, "JumpPad");
			pad.transform.position = new Vector3(-45f, 0f, -10f);
			pad.AddComponent<BoxCollider>().isTrigger = true;
			SceneFiller.Add<JumpPad>(pad);

			// A coin post paying 3, 2, then 1 coin for hits.
			GameObject post = SceneFiller.Child(root, "CoinPost");
			post.transform.position = new Vector3(-25f, 0f, -15f);
			var postCollider = post.AddComponent<BoxCollider>();
			post.AddComponent<Rigidbody>().isKinematic = true;
			SceneFiller.Add<CoinHit>(post, ("_hitCoins", new[] { 3, 2, 1 }), ("_onlyHitColliders", new List<Collider> { postCollider }));

			// The swing (hanging 2 below its bar, two ropes) and the tetherball (1.5 out from its pole), each counting
			// its plays.
			Toy<SwingPhysics>(root, "Swing", new Vector3(-35f, 1f, -15f), new Vector3(-35f, 3f, -15f), 2, ToyType.Swingset);
			GameObject tetherball = Toy<TetherballPhysics>(root, "Tetherball", new Vector3(-38.5f, 1.5f, -15f), new Vector3(-40f, 1.5f, -15f), 1, ToyType.Tetherball);
			SceneFiller.Set(tetherball.GetComponent<TetherballPhysics>(), "_numWrapsToWin", 2);
		}

		/// <summary>
		/// The hub's rides, stat pieces and ambience: the player cannon, a low-gravity zone switched by a pound button,
		/// three jump posts (ground of their own, see GroundUnderPlayers), two breakable buildings, a band of three
		/// instruments, and a biome's ambience, music and culling triggers.
		/// </summary>
		static void HubRidesAndAmbience(GameObject root)
		{
			// The cannon: a trigger sphere on a joint the rider is connected to.
			GameObject cannon = SceneFiller.Child(root, "PlayerCannon");
			cannon.transform.position = new Vector3(-10f, 0f, -40f);
			cannon.AddComponent<SphereCollider>().isTrigger = true;
			cannon.AddComponent<Rigidbody>().isKinematic = true;
			cannon.AddComponent<ConfigurableJoint>();
			SceneFiller.Add<PlayerCannon>(cannon);

			// The low-gravity zone (off until its button is pounded: component and collider start off) and its button.
			GameObject zone = SceneFiller.Child(root, "LowGravityZone");
			zone.transform.position = new Vector3(-20f, 0f, -40f);
			zone.AddComponent<BoxCollider>().size = new Vector3(8f, 10f, 8f);
			zone.GetComponent<BoxCollider>().isTrigger = true;
			zone.GetComponent<BoxCollider>().enabled = false;
			Transform vfx = SceneFiller.Child(zone, "LowGravVFX").transform;
			vfx.localScale = new Vector3(8f, 10f, 8f);
			var lowGravity = SceneFiller.Add<LowGravityTrigger>(zone, ("_soundOnLocation", SceneFiller.Child(zone, "SoundOn")),
				("_soundOffLocation", SceneFiller.Child(zone, "SoundOff")), ("_lowGravVFX", vfx));
			lowGravity.enabled = false;
			PressEvent(PoundButton(root, "MoonButton", "MoonSensor", new Vector3(-26f, 0f, -40f), ("_multiPress", true))).AddListener(lowGravity.ToggleButton);

			// Three jump posts: flat tops at floor height, each the ground a player stands on above it.
			var posts = new List<Transform>();
			for (int i = 0; i < 3; i++)
			{
				GameObject post = SceneFiller.Child(root, "JumpPost" + i);
				post.transform.position = new Vector3(-30f - i * 3f, 0f, -40f);
				var top = post.AddComponent<BoxCollider>();
				top.size = new Vector3(1.5f, 0.1f, 1.5f);
				_grounds.Add(top);
				posts.Add(post.transform);
			}
			SceneFiller.Add<JumpPostsAchievement>(SceneFiller.Child(root, "JumpPostsAchievement"), ("_posts", posts));

			// Two breakable buildings as the arenas build them (a kinematic body on the root takes the collisions).
			var buildings = new List<BreakableBuilding>();
			for (int i = 0; i < 2; i++)
			{
				BreakableBuilding building = ArenaHazards.Building(root, "HubBuilding" + i, new Vector3(-42f - i * 6f, 0f, -40f), 2);
				building.gameObject.AddComponent<Rigidbody>().isKinematic = true;
				buildings.Add(building);
			}
			SceneFiller.Add<BreakBuildingsAchievement>(SceneFiller.Child(root, "BreakBuildingsAchievement"), ("_buildings", buildings));

			// The band: a drum, a piano key and a cymbal.
			Hittable Instrument(string name, float x)
			{
				GameObject go = SceneFiller.Child(root, name);
				go.transform.position = new Vector3(x, 0f, -46f);
				go.AddComponent<BoxCollider>();
				return SceneFiller.Add<Hittable>(go);
			}
			SceneFiller.Add<StartBandAchievement>(SceneFiller.Child(root, "StartBandAchievement"),
				("_drumHittables", new List<Hittable> { Instrument("Drum", -10f) }),
				("_pianoHittables", new List<Hittable> { Instrument("PianoKey", -13f) }),
				("_otherInstrumentHittables", new List<Hittable> { Instrument("Cymbal", -16f) }));

			// The jungle's ambience, its music and its culling group (a tree and a rock under its root), and the
			// hub's culling group beside it.
			GameObject ambience = SceneFiller.Child(root, "JungleAmbience");
			ambience.transform.position = new Vector3(30f, 0f, 45f);
			ambience.AddComponent<BoxCollider>().isTrigger = true;
			SceneFiller.Add<AmbienceTrigger>(ambience, ("_sound", GameSound.SFX_OW_Jungle_Ambience));
			GameObject music = SceneFiller.Child(root, "JungleMusic");
			music.transform.position = new Vector3(30f, 0f, 46f);
			music.AddComponent<BoxCollider>().isTrigger = true;
			SceneFiller.Add<BiomeMusicTransition>(music, ("_biomeMusic", GameSound.Music_OverworldJungle));
			foreach (Biome biome in new[] { Biome.Hub, Biome.Jungle })
			{
				GameObject group = SceneFiller.Child(root, biome + "Culling");
				group.transform.position = new Vector3((int)biome * 30f, 0f, 47f);
				group.AddComponent<BoxCollider>().isTrigger = true;
				GameObject biomeRoot = SceneFiller.Child(group, biome + "Props");
				foreach (string prop in new[] { "Tree", "Rock" })
				{
					GameObject go = SceneFiller.Child(biomeRoot, biome + prop);
					go.AddComponent<BoxCollider>();
					go.AddComponent<Rigidbody>();
					SceneFiller.Add<BiomeCullable>(go);
				}
				SceneFiller.Add<BiomeCullingGroup>(group, ("_biomeRoot", biomeRoot.transform));
			}
		}

		/// <summary>A hub ball: a body with a sphere collider and the ball's physics (and the ball actor, for T = Ball).</summary>
		static GameObject HubBall<T>(GameObject root, string name, Vector3 position) where T : Component
		{
			GameObject ball = SceneFiller.Child(root, name);
			ball.transform.position = position;
			ball.AddComponent<Rigidbody>();
			ball.AddComponent<SphereCollider>();
			SceneFiller.Add<BallPhysics>(ball);
			SceneFiller.Add<T>(ball);
			return ball;
		}

		/// <summary>A toy on a joint (its seat hangs from the joint's anchor), with its ropes and its play counter.</summary>
		static GameObject Toy<T>(GameObject root, string name, Vector3 position, Vector3 anchor, int ropes, ToyType toy) where T : BallPhysics
		{
			GameObject go = SceneFiller.Child(root, name);
			go.transform.position = position;
			go.AddComponent<Rigidbody>();
			go.AddComponent<SphereCollider>();
			go.AddComponent<ConfigurableJoint>().connectedAnchor = anchor;
			if (ropes == 1)
			{
				go.AddComponent<LineRenderer>();
			}
			else
			{
				for (int i = 0; i < ropes; i++)
				{
					SceneFiller.Child(go, "Rope" + i).AddComponent<LineRenderer>();
				}
			}
			SceneFiller.Add<T>(go);
			SceneFiller.Add<ToyProgressOnHit>(go, ("_toyType", toy));
			return go;
		}

		static DialogueWrapper Chat(string line, CharacterType speaker)
		{
			return new DialogueWrapper { dialogue = new[] { new DialogueChunk(line, speaker) } };
		}

		static GameSound FirstSound(string prefix)
		{
			return Enum.GetValues(typeof(GameSound)).Cast<GameSound>().FirstOrDefault(s => s.ToString().StartsWith(prefix, StringComparison.Ordinal));
		}

		static void HatCart(GameObject root, Vector3 position)
		{
			GameObject cart = SceneFiller.Child(root, "HatSelectTrigger");
			cart.transform.position = position;
			cart.AddComponent<BoxCollider>().isTrigger = true;
			// Hats are changed at the cart again and again.
			SceneFiller.Add<HatSelectTrigger>(cart, ("allowMultipleUses", true), ("_hatCartRoot", SceneFiller.Child(cart, "HatCart")), ("_ignoreColliders", new Collider[0]));
		}

		/// <summary>A pound button: its top first, then the sensor a pounding player enters.</summary>
		static PoundButton PoundButton(GameObject parent, string name, string sensorName, Vector3 position, params (string field, object value)[] values)
		{
			GameObject button = SceneFiller.Child(parent, name);
			button.transform.position = position;
			SceneFiller.Child(button, "ButtonTop");
			GameObject sensor = SceneFiller.Child(button, sensorName);
			sensor.AddComponent<BoxCollider>().isTrigger = true;
			SceneFiller.Add<PlayerSensor>(sensor);
			return SceneFiller.Add<PoundButton>(button, values);
		}

		/// <summary>What a pound button calls when pressed.</summary>
		static UnityEngine.Events.UnityEvent PressEvent(PoundButton button)
		{
			return (UnityEngine.Events.UnityEvent)SceneFiller.Get(button, "_onPressEvent");
		}

		/// <summary>A piece of the gym tutorial counting toward a key: a spot (a trigger) or a target or bag (a solid).</summary>
		static void GymPiece(GameObject root, string name, Vector3 position, string key, bool spot)
		{
			GameObject go = SceneFiller.Child(root, name);
			go.transform.position = position;
			go.AddComponent<BoxCollider>().isTrigger = spot;
			SceneFiller.Add<GymProgressOnHit>(go, ("_progressKey", key));
		}

		static GoToLevelTrigger Door(GameObject root, string name, Vector3 position, GameScenes level, GameStateType state)
		{
			GameObject door = SceneFiller.Child(root, name);
			door.transform.position = position;
			door.AddComponent<BoxCollider>().isTrigger = true;
			return SceneFiller.Add<GoToLevelTrigger>(door, ("_levelToLoad", level), ("_gameState", state));
		}

		/// <summary>A side room's respawn point (its players spawn from the room's spawn payload).</summary>
		static void SideRoomSpots(GameObject root)
		{
			SpawnPoint<RespawnPoint>(root, "RespawnPoint", new Vector3(0f, 0f, -2f));
		}

		/// <summary>A quest location with its Left, Right and Player1..4 sub-locations around it.</summary>
		static QuestLocationTag LocationTag(GameObject root, QuestLocation location, Vector3 position)
		{
			GameObject tag = SceneFiller.Child(root, location.ToString());
			tag.transform.position = position;
			foreach (QuestSubLocation sub in Enum.GetValues(typeof(QuestSubLocation)).Cast<QuestSubLocation>().Where(s => s != QuestSubLocation.Random))
			{
				GameObject go = SceneFiller.Child(tag, sub.ToString());
				go.transform.localPosition = new Vector3(-3f + (int)sub, 0f, sub == QuestSubLocation.Left || sub == QuestSubLocation.Right ? 0f : -2f);
				SceneFiller.Add<QuestSubLocationTag>(go, ("_subLocation", sub));
			}
			return SceneFiller.Add<QuestLocationTag>(tag, ("_location", location));
		}

		static T SpawnPoint<T>(GameObject parent, string name, Vector3 position) where T : SpawnPoint
		{
			GameObject go = SceneFiller.Child(parent, name);
			go.transform.position = position;
			go.AddComponent<BoxCollider>().isTrigger = true;
			return SceneFiller.Add<T>(go);
		}

		/// <summary>A room's spawn payload prefab: eight spawn points in a row (one per player) and the room's camera settings.</summary>
		static ArenaSpawnPayload SpawnPayloadPrefab(GameScenes scene)
		{
			GameObject prefab = GameObject.CreatePrefab(scene + "SpawnPayload");
			SpawnPoint[] points = Enumerable.Range(0, 8).Select(i => SpawnPoint<SpawnPoint>(prefab, "Spawn" + i, new Vector3(i * 1.5f, 0f, 0f))).ToArray();
			return SceneFiller.Add<ArenaSpawnPayload>(prefab, ("_spawnPoints", points));
		}

		#endregion

		#region Widget prefabs

		static GameObject UIPrefab(string name)
		{
			GameObject prefab = GameObject.CreatePrefab(name);
			prefab.AddComponent<RectTransform>();
			return prefab;
		}

		static WidgetInteract InteractWidgetPrefab()
		{
			GameObject prefab = UIPrefab("WidgetInteract");
			prefab.AddComponent<WidgetFollowTarget>();
			return SceneFiller.Add<WidgetInteract>(prefab);
		}

		static WidgetTextFollowTarget TextFollowPrefab(string name)
		{
			GameObject prefab = UIPrefab(name);
			prefab.AddComponent<CameraDistanceScale>();
			SceneFiller.Child(prefab, "Text").AddComponent<TextMeshProUGUI>();
			return SceneFiller.Add<WidgetTextFollowTarget>(prefab);
		}

		static WidgetHatCoins HatCoinsPrefab()
		{
			GameObject prefab = UIPrefab("WidgetHatCoins");
			prefab.AddComponent<CameraDistanceScale>();
			GameObject coin = SceneFiller.Child(prefab, "Coin");
			coin.AddComponent<ScaleTween>();
			SceneFiller.Child(coin, "Sparkle").AddComponent<ParticleSystem>();
			GameObject plusOne = SceneFiller.Child(prefab, "PlusOne");
			plusOne.AddComponent<TextMeshProUGUI>();
			var widget = SceneFiller.Add<WidgetHatCoins>(prefab, ("_coinTemplate", coin), ("_plusOneTemplate", plusOne));
			Tweens(widget, "_coinRoot", "_plusTotalText");
			SceneFiller.Set(widget, "_plusTotalTween", ((Component)SceneFiller.Get(widget, "_plusTotalText")).GetComponent<ScaleTween>());
			SceneFiller.Set(widget, "_distanceScaler", prefab.GetComponent<CameraDistanceScale>());
			return widget;
		}

		static WidgetHatSelect HatSelectPrefab()
		{
			GameObject prefab = UIPrefab("WidgetHatSelect");
			GameObject option = SceneFiller.Child(prefab, "HatOption");
			option.AddComponent<RectTransform>();
			var template = SceneFiller.Add<WidgetHatOption>(option);
			GameObject slots = SceneFiller.Child(prefab, "HatSlots");
			RectTransform slotLayout = slots.AddComponent<RectTransform>();
			for (int i = 0; i < 12; i++)
			{
				GameObject slot = SceneFiller.Child(slots, "Slot" + i);
				slot.AddComponent<RectTransform>();
				slot.transform.localPosition = new Vector3((i % 6) * 100f, -(i / 6) * 100f, 0f);
			}
			return SceneFiller.Add<WidgetHatSelect>(prefab, ("_hatOptionTemplate", template), ("_hatSlotLayout", slotLayout));
		}

		static WidgetUnlockBook UnlockBookPrefab()
		{
			GameObject prefab = UIPrefab("WidgetUnlockBook");
			SceneFiller.Child(prefab, "BookCamera").AddComponent<Camera>();
			GameObject scroll = SceneFiller.Child(prefab, "Scroll");
			scroll.AddComponent<RectTransform>();
			scroll.AddComponent<ScrollRect>();
			GameObject slot = SceneFiller.Child(prefab, "Slot");
			slot.AddComponent<RectTransform>();
			var template = SceneFiller.Add<WidgetUnlockBookSlot>(slot);
			var book = SceneFiller.Add<WidgetUnlockBook>(prefab, ("_slotTemplate", template));
			// Switched off in the prefab: the trigger switches it on once it has handed the widget its book.
			book.enabled = false;
			return book;
		}

		/// <summary>Puts a ScaleTween on the objects of the named fields, as the code looks one up there.</summary>
		static void Tweens(Component component, params string[] fields)
		{
			foreach (string field in fields)
			{
				var target = (Component)SceneFiller.Get(component, field);
				if (target && !target.GetComponent<ScaleTween>())
				{
					target.gameObject.AddComponent<ScaleTween>();
				}
			}
		}

		/// <summary>
		/// Gives every empty dialogue of the object (and of the serializable objects it holds) one line, named after
		/// the field, spoken by the given character.
		/// </summary>
		static void Lines(object target, CharacterType speaker, int depth)
		{
			if (target == null || depth > 3)
			{
				return;
			}
			for (Type t = target.GetType(); t != null && t.Assembly == typeof(Quest).Assembly; t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsStatic || !(field.IsPublic || field.IsDefined(typeof(SerializeField), true)))
					{
						continue;
					}
					object value = field.GetValue(target);
					if (field.FieldType == typeof(DialogueChunk[]))
					{
						var chunks = (DialogueChunk[])value;
						if (chunks == null || chunks.Length == 0)
						{
							field.SetValue(target, new[] { new DialogueChunk(t.Name + "." + field.Name.TrimStart('_'), speaker) });
						}
					}
					else if (value is Array array && field.FieldType.GetElementType().IsDefined(typeof(SerializableAttribute), false) && !field.FieldType.GetElementType().IsValueType)
					{
						foreach (object item in array)
						{
							Lines(item, speaker, depth + 1);
						}
					}
					else if (value != null && !(value is UnityEngine.Object) && field.FieldType.IsClass && field.FieldType.IsDefined(typeof(SerializableAttribute), false)
						&& field.FieldType.Assembly == typeof(Quest).Assembly)
					{
						Lines(value, speaker, depth + 1);
					}
				}
			}
		}

		#endregion

		#region Physics part

		/// <summary>The room's floor: the ground the players and NPCs stand and walk on.</summary>
		static void Floor()
		{
			GameObject floor = SceneFiller.Child(null, "Floor");
			floor.AddComponent<BoxCollider>().size = new Vector3(1000f, 0.1f, 1000f);
			Physics.floor = floor.GetComponent<Collider>();
			_roomFloor = Physics.floor;
			_grounds.Clear();
		}

		/// <summary>The room's floor, and the pieces of ground at floor height with their own collider (the jump posts).</summary>
		static Collider _roomFloor;

		static readonly List<BoxCollider> _grounds = new List<BoxCollider>();

		/// <summary>
		/// The ground a downward ray finds this frame: the piece of ground under a human player's body (its collider is
		/// what the player's ground check hits and stands on), else the room's floor. One floor serves every body, so
		/// the pieces lie at floor height.
		/// </summary>
		static Collider GroundUnderPlayers()
		{
			foreach (Player player in PlayerManager.GetSpawnedPlayers().Where(p => p.GetInfo().IsHuman()))
			{
				Vector3 position = player.GetPhysics().transform.position;
				BoxCollider ground = _grounds.FirstOrDefault(g => g && Mathf.Abs(position.x - g.transform.position.x) <= g.size.x * 0.5f
					&& Mathf.Abs(position.z - g.transform.position.z) <= g.size.z * 0.5f);
				if (ground)
				{
					return ground;
				}
			}
			return _roomFloor;
		}

		/// <summary>
		/// While a room with a floor is loaded, the players' and NPCs' bodies move at the velocity their movement code
		/// gives them (the walk, jump and fall a physics engine would play): above the floor a body with gravity on
		/// falls at Physics.gravity; the floor is the lowest they go, and landing on it stops their fall.
		/// </summary>
		static void MoveBodies()
		{
			if (!Physics.floor)
			{
				return;
			}
			if (_roomFloor)
			{
				Physics.floor = GroundUnderPlayers();
			}
			float height = Physics.floor.transform.position.y;
			float dt = Time.deltaTime;
			foreach (PlayerPhysics body in UnityEngine.Object.FindObjectsOfType<PlayerPhysics>())
			{
				Rigidbody rigidbody = body.GetComponent<Rigidbody>();
				if (!rigidbody || rigidbody.isKinematic)
				{
					continue;
				}
				Vector3 velocity = rigidbody.velocity;
				Vector3 position = body.transform.position;
				if (rigidbody.useGravity && position.y > height)
				{
					velocity += Physics.gravity * dt;
				}
				position += velocity * dt;
				if (position.y <= height)
				{
					position.y = height;
					velocity.y = Mathf.Max(velocity.y, 0f);
				}
				body.transform.position = position;
				if (velocity != rigidbody.velocity)
				{
					rigidbody.velocity = velocity;
				}
			}
		}

		/// <summary>
		/// reach &lt;object or NPC character&gt; [player]: puts the player (1 = the first spawned) beside the named object
		/// or NPC, and, if an interact trigger is there, sends the player's interact sensor the trigger message that
		/// walking into its collider would send.
		/// </summary>
		static string Reach(string[] args)
		{
			if (args.Length == 0)
			{
				return "reach <object or character> [player]";
			}
			int number = args.Length > 1 ? int.Parse(args[1], CultureInfo.InvariantCulture) : 1;
			Player player = HumanPlayer(number);
			if (!player)
			{
				return "no player " + number;
			}

			Transform target = null;
			CharacterType character;
			if (Enum.TryParse(args[0], true, out character))
			{
				PlayerNPCInput npc = PlayerManager.GetNPC(character, true);
				target = npc ? npc.transform : null;
			}
			if (!target)
			{
				GameObject go = Program.FindNamed(args[0]);
				target = go ? go.transform : null;
			}
			if (!target)
			{
				return "nothing named " + args[0];
			}

			// Walking away leaves the triggers the player stood in.
			InteractTriggerSensor sensor = player.GetPayload().GetComponentInChildren<InteractTriggerSensor>();
			if (sensor)
			{
				foreach (InteractTrigger left in sensor.GetSensed().Distinct().ToList())
				{
					if (left.GetComponent<Collider>())
					{
						sensor.gameObject.SendMessage("OnTriggerExit", left.GetComponent<Collider>(), SendMessageOptions.DontRequireReceiver);
					}
				}
			}

			Transform body = player.GetPhysics().transform;
			body.position = target.position + new Vector3(0.5f, 0f, 0.5f);

			InteractTrigger trigger = target.GetComponentsInChildren<InteractTrigger>().FirstOrDefault(t => t.CanBeUsed(null))
				?? target.GetComponentInChildren<InteractTrigger>();
			if (trigger && trigger.isActiveAndEnabled && trigger.GetComponent<Collider>())
			{
				if (sensor)
				{
					sensor.gameObject.SendMessage("OnTriggerEnter", trigger.GetComponent<Collider>(), SendMessageOptions.DontRequireReceiver);
				}
				return "player " + number + " at " + trigger.name + " (" + trigger.GetInteractionName() + ")";
			}
			return "player " + number + " at " + target.name;
		}

		/// <summary>
		/// adventure: the active scene, the day, the quests of the day (started, done), the progress keys, the day end's rows, the credits' hittable letters and words, each player's place, hat and
		/// hat coins, the commentary bubble, the biome gates and the NPCs.
		/// </summary>
		static string Describe(string[] args)
		{
			var lines = new List<string>();
			lines.Add("scene " + SceneManager.GetActiveScene().name + ", day " + AdventureManager.GetCurrentDay() + ", quests today: "
				+ string.Join(", ", AdventureManager.GetActiveQuestMap().Keys) + "; in progress: "
				+ (AdventureManager.QuestInProgress ? AdventureManager.QuestInProgress.GetQuestType().ToString() : "none")
				+ "; done today: " + string.Join(", ", AdventureManager.GetQuestTypesCompleteToday()));
			var values = (IDictionary)SceneFiller.Get(AdventureManager.Progress, "_values");
			lines.Add("progress: " + string.Join(", ", values.Keys.Cast<string>().OrderBy(k => k).Select(k => k + "=" + values[k])));
			PanelDialogue dialogue = UIManager.GetPanel<PanelDialogue>();
			if (dialogue.gameObject.activeInHierarchy)
			{
				lines.Add("dialogue: " + string.Join(" | ", dialogue.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).Where(t => t.Length > 0)));
			}
			PanelDayEnd dayEnd = UIManager.GetPanel<PanelDayEnd>();
			if (dayEnd.gameObject.activeInHierarchy)
			{
				lines.Add("day end: " + string.Join(" ", new[] { "_islandExploredProgressText", "_matchesPlayedProgressText", "_stuffUnlockedProgressText", "_winRatingProgressText" }
					.Select(f => ((TextMeshProUGUI)SceneFiller.Get(dayEnd, f)).text)));
			}
			PanelCredits credits = UIManager.GetPanel<PanelCredits>();
			if (credits.gameObject.activeInHierarchy)
			{
				lines.Add("credits: " + string.Join(" ", ((List<TextMeshProUGUI>)SceneFiller.Get(credits, "_creditPhysicsTexts"))
					.Select(t => t.text + (t.GetComponent<Rigidbody>().isKinematic ? "" : " (hit)"))));
			}
			var tasks = (IEnumerable<QuestTask>)SceneFiller.Get(TaskManager.instance, "_activeTasks");
			lines.Add("tasks: " + string.Join(", ", tasks.Select(t => SceneFiller.Get(t, "_text") + (t.IsFinished() ? " (done)" : ""))));
			foreach (Player player in PlayerManager.GetSpawnedPlayers())
			{
				PlayerInfo info = player.GetInfo();
				lines.Add((info.IsHuman() ? "player " : "npc ") + info.character + " at " + player.GetPhysics().transform.position
					+ (info.IsHuman() ? " (" + Enum.GetValues(typeof(PhysicsStateType)).Cast<PhysicsStateType>().FirstOrDefault(t => player.GetPhysics().IsInState(t)) + ")" : "")
					+ (info.saveData ? ", hat " + info.hat + ", hat coins " + info.saveData.hatCoins + ", hats unlocked " + info.saveData.GetUnlockedHats().Count() : ""));
			}
			foreach (WidgetUnlockBook book in UnityEngine.Object.FindObjectsOfType<WidgetUnlockBook>().Where(b => b.enabled))
			{
				lines.Add("unlock book " + ((TextMeshProUGUI)SceneFiller.Get(book, "_pageName")).text + ": " + string.Join(", ",
					((IEnumerable<WidgetUnlockBookSlot>)SceneFiller.Get(book, "_activeSlots")).Select(slot => ((TextMeshProUGUI)SceneFiller.Get(slot, "_name")).text)));
			}
			lines.Add("explored " + (AdventureManager.GetExploreProgress() * 100f).ToString("0", CultureInfo.InvariantCulture) + "%, OverworldFullyExplored "
				+ PlatformServices.GetGameSave().GetGlobalStat(GameStats.OverworldFullyExplored));
			GameObject hub = GameObject.Find("Overworld");
			if (hub)
			{
				GameSave save = PlatformServices.GetGameSave();
				lines.Add("stats: JumpBetweenAllPosts " + save.GetGlobalStat(GameStats.JumpBetweenAllPosts) + ", DestroyAllTinyTokyoBuildings "
					+ save.GetGlobalStat(GameStats.DestroyAllTinyTokyoBuildings) + ", StartedBand " + save.GetGlobalStat(GameStats.StartedBand)
					+ " (achievements " + (PlatformServices.CurrentPlatform.SupportsAchievements() ? "on" : "off") + ")");
				PlayerCannon cannon = hub.GetComponentInChildren<PlayerCannon>();
				LowGravityTrigger lowGravity = hub.GetComponentInChildren<LowGravityTrigger>(true);
				lines.Add("cannon tilt " + (cannon ? cannon.transform.eulerAngles.ToString() : "-") + ", low gravity "
					+ (lowGravity && lowGravity.enabled ? "on" : "off") + ", players' gravity mod "
					+ string.Join(" ", PlayerManager.GetSpawnedPlayers().Where(p => p.GetInfo().IsHuman())
						.Select(p => ((float)p.GetPhysics().gravityModLens).ToString("0.00", CultureInfo.InvariantCulture)))
					+ ", shown culling group " + (BiomeCullingGroup.GetCurrentGroup() ? BiomeCullingGroup.GetCurrentGroup().name : "none"));
				CommentaryTrigger bubble = hub.GetComponentInChildren<CommentaryTrigger>(true);
				lines.Add("commentary bubble " + (!bubble.gameObject.activeInHierarchy ? "hidden" : bubble.CanBeUsed(null) ? "shown, usable" : "shown, used up")
					+ ", last played " + CommentaryTrigger._lastPlayedSound);
				BiomeGate[] gates = hub.GetComponentsInChildren<BiomeGate>(true);
				lines.Add("biome gates: " + string.Join(", ", gates.Select(g => g.GetBiome() + (g.gameObject.activeSelf ? " closed" : " open"))));
			}
			foreach (PlayerNPCInput npc in AdventureManager.GetActiveNPCs())
			{
				lines.Add("npc " + npc.GetPlayer().GetInfo().character + " at " + npc.transform.position + " " + npc.location + (npc.IsGoingToTarget() ? " (walking)" : ""));
			}
			return string.Join("\n", lines);
		}

		/// <summary>
		/// collide &lt;object&gt; &lt;other or pN&gt; [speed]: the collision physics would report when the two bodies meet (pN is
		/// player N's sausage body): each side gets OnCollisionEnter with the other's collider, one contact between them
		/// and the given closing speed (default 5).
		/// </summary>
		static string Collide(string[] args)
		{
			if (args.Length < 2)
			{
				return "collide <object> <other or pN> [speed]";
			}
			Collider first = BodyCollider(args[0]);
			Collider second = BodyCollider(args[1]);
			if (!first || !second)
			{
				return "nothing with a collider named " + (first ? args[1] : args[0]);
			}
			float speed = args.Length > 2 ? float.Parse(args[2], CultureInfo.InvariantCulture) : 5f;
			Vector3 direction = (first.transform.position - second.transform.position).normalized;
			Vector3 point = (first.transform.position + second.transform.position) * 0.5f;
			var toFirst = new Collision(second, direction * speed, new ContactPoint(point, direction, first, second));
			var toSecond = new Collision(first, -direction * speed, new ContactPoint(point, -direction, second, first));
			// The message goes to the body's object (the collider's, for a collider without a body).
			(first.attachedRigidbody ? first.attachedRigidbody.gameObject : first.gameObject).SendMessage("OnCollisionEnter", toFirst, SendMessageOptions.DontRequireReceiver);
			(second.attachedRigidbody ? second.attachedRigidbody.gameObject : second.gameObject).SendMessage("OnCollisionEnter", toSecond, SendMessageOptions.DontRequireReceiver);
			return args[0] + " hit " + args[1];
		}

		/// <summary>The collider of an active object by name, or of player N's sausage body (what a player hits with) for "pN".</summary>
		static Collider BodyCollider(string name)
		{
			Player player = NamedPlayer(name);
			if (player)
			{
				PlayerSausage sausage = UnityEngine.Object.FindObjectsOfType<PlayerSausage>().FirstOrDefault(s => s.GetPlayer() == player);
				return sausage ? sausage.GetComponentInChildren<Collider>() : null;
			}
			GameObject go = Program.FindNamed(name);
			return go ? go.GetComponentInChildren<Collider>() : null;
		}

		/// <summary>Human player N (1 = the first spawned), or null.</summary>
		static Player HumanPlayer(int number)
		{
			return PlayerManager.GetSpawnedPlayers().Where(p => p.GetInfo().IsHuman()).ElementAtOrDefault(number - 1);
		}

		/// <summary>The human player a "pN" names, or null for another name.</summary>
		static Player NamedPlayer(string name)
		{
			int number;
			return name.StartsWith("p", StringComparison.Ordinal) && int.TryParse(name.Substring(1), out number) ? HumanPlayer(number) : null;
		}

		/// <summary>fling &lt;object&gt; &lt;vx&gt; &lt;vy&gt; &lt;vz&gt;: gives a body the velocity it flies at (a ball dropping through a hoop).</summary>
		static string Fling(string[] args)
		{
			Collider collider = args.Length == 4 ? BodyCollider(args[0]) : null;
			if (!collider || !collider.attachedRigidbody)
			{
				return "fling <body> <vx> <vy> <vz>";
			}
			float[] v = args.Skip(1).Select(a => float.Parse(a, CultureInfo.InvariantCulture)).ToArray();
			collider.attachedRigidbody.velocity = new Vector3(v[0], v[1], v[2]);
			return args[0] + " flies at " + collider.attachedRigidbody.velocity;
		}

		/// <summary>Bodies swinging round their joint's anchor: the body, the turns left (in degrees) and the step per frame.</summary>
		static readonly List<(Transform body, Vector3 anchor, bool aroundPole, float degreesLeft)> _spins = new List<(Transform, Vector3, bool, float)>();

		const float SpinStep = 20f;

		/// <summary>
		/// spin &lt;toy&gt; [turns]: swings a toy on a joint (the swing, the tetherball) full circles round its joint's anchor,
		/// SpinStep degrees a frame, as a hard hit would send it: the swing over its bar, the tetherball round its pole.
		/// </summary>
		static string Spin(string[] args)
		{
			Collider collider = args.Length > 0 ? BodyCollider(args[0]) : null;
			ConfigurableJoint joint = collider ? collider.GetComponent<ConfigurableJoint>() : null;
			if (!joint)
			{
				return "spin <toy on a joint> [turns]";
			}
			float turns = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 1f;
			_spins.Add((joint.transform, joint.connectedAnchor, joint.GetComponent<TetherballPhysics>(), turns * 360f));
			return args[0] + " spins " + turns + " turns";
		}

		static void SpinBodies()
		{
			for (int i = _spins.Count - 1; i >= 0; i--)
			{
				var spin = _spins[i];
				if (!spin.body || spin.degreesLeft <= 0f)
				{
					_spins.RemoveAt(i);
					continue;
				}
				Vector3 offset = spin.body.position - spin.anchor;
				// The swing turns round the bar (the x axis), the tetherball round its pole (the y axis).
				Quaternion step = Quaternion.AngleAxis(SpinStep, spin.aroundPole ? Vector3.up : Vector3.right);
				spin.body.position = spin.anchor + step * offset;
				_spins[i] = (spin.body, spin.anchor, spin.aroundPole, spin.degreesLeft - SpinStep);
			}
		}

		/// <summary>
		/// leave &lt;object&gt; &lt;other or pN&gt;: the OnTriggerExit physics sends the object's trigger when the other
		/// walks out of it (pN is player N's body).
		/// </summary>
		static string Leave(string[] args)
		{
			GameObject go = args.Length == 2 ? Program.FindNamed(args[0]) : null;
			// A player walks out with the body it walked in with (PlayerPhysics's collider), not the sausage it hits with.
			Player player = args.Length == 2 ? NamedPlayer(args[1]) : null;
			Collider other = player ? player.GetPhysics().GetComponent<Collider>() : args.Length == 2 ? BodyCollider(args[1]) : null;
			if (!go || !other)
			{
				return "leave <object> <other or pN>";
			}
			go.SendMessage("OnTriggerExit", other, SendMessageOptions.DontRequireReceiver);
			return args[1] + " left " + args[0];
		}

		/// <summary>seed &lt;int&gt;: seeds the engine's random numbers, so a run's random picks (quests, finale modes) repeat.</summary>
		static string Seed(string[] args)
		{
			if (args.Length < 1)
			{
				return "seed <int>";
			}
			UnityEngine.Random.InitState(int.Parse(args[0], CultureInfo.InvariantCulture));
			return "seed " + args[0];
		}

		#endregion
	}
}
