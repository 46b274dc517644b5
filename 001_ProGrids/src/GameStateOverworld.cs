/*
 * Runs the overworld play mode. Entry first records the launch parameters, then a coroutine sets
 * up teams and players and loads the overworld scene. It places each spawned player at a saved
 * pose or at the entrance spawns for the level they came from, and it switches level triggers and
 * biome gates on or off from adventure progress or unlocked biomes. While the state is active,
 * each update respawns players who have strayed far from the lead player while off screen, and a
 * player-killed listener sends a dead player to the nearest respawn point. Exit undoes the camera,
 * UI, listener and pause changes and caches the player infos.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LinqTools;

public class GameStateOverworld : GameStatePlayMode
{
	/// <summary>
	/// Instance of the overworld payload prefab, made during entry. Its team spawn map places
	/// players, and it becomes the parent of respawned players' roots in OnPlayerDeath.
	/// </summary>
	private ArenaSpawnPayload _spawnPayload;
	protected GoToLevelTrigger[] _goToLevelTriggers;
	/// <summary>
	/// Set false at the start of the entry routine and true only once every spawned player has been
	/// positioned; GetFinishedSpawning exposes it.
	/// </summary>
	private bool _finishedSpawning;
	/// <summary>
	/// Filled near the end of entry with the spawn points that are RespawnPoint instances;
	/// OnPlayerDeath searches it for the nearest one.
	/// </summary>
	private List<RespawnPoint> _respawnPoints = new List<RespawnPoint>();

	#region Getters & Setters

	#region Native Getters & Setters

	public bool GetFinishedSpawning() { return _finishedSpawning; }

	#endregion

	#endregion

	public override GameStateType GetAssociatedGameStateType()
	{
		return GameStateType.Overworld;
	}

	#region Life Cycle

	/// <summary>
	/// Fields are set before the coroutine starts, so _fromLevel is ready when the routine picks
	/// entrance spawns.
	/// </summary>
	public override void OnEnterState(GameStateParams gameStateParams = null)
	{
		// Overworld comes from either Main Menu or Hub
		_fromLevel = GameScenes.EntranceHub;

		GameStatePlayModeParams playModeParams = gameStateParams as GameStatePlayModeParams;
		// The cast gives null when the params are absent or of another type, and the defaults
		// above are then kept.
		if(playModeParams)
		{
			_fromLevel = playModeParams.fromLevel;
			_skipPlayerSelect = playModeParams.skipPlayerSelect;
			_rootGameStateType = playModeParams.rootGameStateType;
			_showMenuLabel = playModeParams.allowShowLabel;
		}

		// Overworld is always in this scene
		_level = GameScenes.Overworld;

		// The camera body is made non-kinematic for the overworld and set back to kinematic in
		// OnExitState.
		CameraManager.instance.rigidbody.isKinematic = false;
		// Infos are cleared so that SetupPlayers fills them again from the cache, presets or
		// player select.
		PlayerManager.ClearPlayerInfos();

		StartCoroutine(OnEnterStateRoutine());
	}

	public override IEnumerator OnEnterStateRoutine()
	{
		_finishedSpawning = false;

		if(SausageSoccerPrefs.adventureMode)
		{
			UIManager.GetPanel<PanelPlayerSelect>().SetMaxSlots(4);
		}

		// Teams are registered before players are set up, and both finish before any scene load;
		// SetupPlayers may wait on a pushed player-select state.
		yield return StartCoroutine(SetupTeams());
		yield return StartCoroutine(SetupPlayers());

		UIManager.GetPanel<PanelQuickLoad>().gameObject.SetActive(false);

		// Once the finale has been entered, the state stack is cleared, the finale is pushed and
		// the rest of this routine is skipped.
		if(AdventureManager.GetEnteredFinale())
		{
			GameManager.GSM.ClearGameStates();
			GameManager.GSM.PushGameState<GameStateAdventureFinale>(new AdventureFinaleParams(false));
			yield break;
		}

		// From here on this state is its own root, so GetRootGameStateType returns Overworld.
		_rootGameStateType = GameStateType.NONE;

		PlayerManager.ClearNPCAI();

		UIManager.GetPanel<PanelQuest>().gameObject.SetActive(true);

		// The load panel opens before the single-mode scene swap so that it covers the load. It is
		// hidden only after the camera is set up.
		yield return GetLoadSavePanel().Open(PanelLoadSave.OpenMode.Load);

		yield return GetLoadSavePanel().LoadScene(GameScenes.Overworld, UnityEngine.SceneManagement.LoadSceneMode.Single);

		// Making the loaded scene active means that objects instantiated below are created in it.
		UnityEngine.SceneManagement.SceneManager.SetActiveScene(
			UnityEngine.SceneManagement.SceneManager.GetSceneByBuildIndex((int)GameScenes.Overworld));

		CameraManager.GetHistoryRender().enabled = true;
		UIManager.GetPanel<PanelGameNotifications>().gameObject.SetActive(true);

		//Make sure the hat cart doesn't spawn for adventure tutorial
		HatSelectTrigger hatSeletTrigger = Object.FindObjectOfType<HatSelectTrigger>();
		// The hat cart shows outside adventure mode, and in adventure mode only once the tutorial
		// flag is true.
		hatSeletTrigger.GetHatCartRoot().SetActive(!SausageSoccerPrefs.adventureMode || AdventureManager.Progress.GetBool("HasFinishedTutorial"));

		// Spawn Overworld Specific Scene Objects
		ArenaSpawnPayload overworldPayloadPrefab = GameManager.GSM.GetSpawnPayloadFromScene(GameScenes.Overworld);
		// The payload is instantiated only when the scene has a payload prefab.
		if(overworldPayloadPrefab)
		{
			_spawnPayload = Instantiate(overworldPayloadPrefab);
		}

		List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();

		//overworld spawnsSet
		_spawnPayload.SetupTeamSpawns(playerInfos);

		//hub spawnsSet
		EntranceSpawnsTag entranceSpawnSet = null;
		// The first entrance spawn set whose level matches _fromLevel is kept. If none matches,
		// the variable stays null.
		List<EntranceSpawnsTag> entranceSpawnSets = TagManager.GetTagList<EntranceSpawnsTag>();
		for(int i = 0; i < entranceSpawnSets.Count; i++)
		{
			if(entranceSpawnSets[i].GetLevel() != _fromLevel)
				continue;

			entranceSpawnSet = entranceSpawnSets[i];
			break;
		}

		// Spawn Players
		_spawnedPlayers = PlayerManager.SpawnPlayersOnTeams(playerInfos, _spawnPayload.teamSpawnMap, GameStateType.Overworld);
		for (int i = 0; i < _spawnedPlayers.Count; i++)
		{
			Transform spTrans = _spawnedPlayers[i].GetPhysics().transform;
			// A saved overworld pose takes priority over the entrance spawn and is cleared after
			// use, so the next entry uses the entrance unless a new pose is stored. Other players
			// take the entrance spawn point at their own list index, so the third player gets
			// point 2.
			if(_spawnedPlayers[i].GetInfo().lastOverworldPose != null)
			{
				PoseInfo poseInfo = _spawnedPlayers[i].GetInfo().lastOverworldPose.Value;
				spTrans.SetPositionAndRotation(poseInfo.position, poseInfo.rotation);

				_spawnedPlayers[i].GetInfo().lastOverworldPose = null;
			}
			else
			{
				Transform entranceTrans = entranceSpawnSet.GetSpawnPoints()[i].transform;
				spTrans.SetPositionAndRotation(entranceTrans.position, entranceTrans.rotation);
			}

			_spawnedPlayers[i].GetPayload().GetHistoryParticle().gameObject.SetActive(true);
		}

		_finishedSpawning = true;

		// Every trigger is found here, including inactive ones, and then only ArenaModeSelect and
		// SideRoom triggers are switched on.
		_goToLevelTriggers = Object.FindObjectsOfType<GoToLevelTrigger>();

		for (int i = 0; i < _goToLevelTriggers.Length; i++)
		{
			GameStateType gameStateType = _goToLevelTriggers[i].GetGameState();
			bool active = gameStateType == GameStateType.ArenaModeSelect || gameStateType == GameStateType.SideRoom;
			_goToLevelTriggers[i].gameObject.SetActive(active);
		}

		List<BiomeGate> biomeGates = TagManager.GetTagList<BiomeGate>();
		// Gates are sorted by ascending biome value so that the per-day loop below can open them
		// by index.
		biomeGates.Sort((BiomeGate b1, BiomeGate b2) => { return b1.GetBiome().CompareTo(b2.GetBiome()); });

		bool finishedTutorial = false;
		if (SausageSoccerPrefs.adventureMode)
		{
			AdventureManager.TryCacheTrackerWeights();

			// A skip-menu start with an overridden season day above 0 marks the tutorial done.
			// Otherwise the flag is created as false only when missing, so an existing value is
			// kept.
			if(SausageSoccerPrefs.skipMenu &&
			   SausageSoccerPrefs.overrideSeasonDay &&
			   SausageSoccerPrefs.seasonDay > 0)
			{
				AdventureManager.Progress.Set("HasFinishedTutorial", true);
			}
			else if(!AdventureManager.Progress.HasKey("HasFinishedTutorial"))
			{
				AdventureManager.Progress.Set("HasFinishedTutorial", false);
			}

			if(AdventureManager.Progress.GetBool("HasFinishedTutorial"))
			{
				finishedTutorial = true;
				AdventureManager.GetLocationTag(QuestLocation.AdventureTutorial).gameObject.SetActive(false);
				// A new quest day starts when no quest is active. Otherwise the existing quests,
				// hidden by OnExitState, are shown again.
				if (AdventureManager.GetActiveQuestMap().Count == 0)
				{
					AdventureManager.StartQuestDay();
				}
				else
				{
					AdventureManager.SetQuestsHidden(false);
				}
			}
			else
			{
				// Until the tutorial is finished, this pass overrides the earlier one, and only
				// AdventureTutorial triggers stay active.
				for (int i = 0; i < _goToLevelTriggers.Length; i++)
				{
					GameStateType gameStateType = _goToLevelTriggers[i].GetGameState();
					bool active = gameStateType == GameStateType.AdventureTutorial;
					_goToLevelTriggers[i].gameObject.SetActive(active);
				}
			}

			// One gate opens per elapsed day, in sorted order; on day 3 the gates at indices 0, 1
			// and 2 are deactivated.
			for (int i = 1; i <= AdventureManager.GetCurrentDay(); i++)
			{
				biomeGates[i - 1].gameObject.SetActive(false);
			}
		}
		else
		{
			// Each unlocked biome deactivates the first gate with the same biome.
			List<Biome> unlockedBiomes = PlatformServices.GetGameSave().GetUnlockedBiomes();
			for (int i = 0; i < unlockedBiomes.Count; i++)
			{
				for (int j = 0; j < biomeGates.Count; j++)
				{
					if(unlockedBiomes[i] == biomeGates[j].GetBiome())
					{
						biomeGates[j].gameObject.SetActive(false);
						break;
					}
				}
			}
		}

		// Both listeners are removed in OnExitState.
		GameEvents.AddListener<GameEventPlayerSpawned>(OnPlayerSpawned);
		GameEvents.AddListener<GameEventPlayerKilled>(OnPlayerDeath);

		_respawnPoints =
			PlayerManager.GetSpawnPoints()
				.Where(sp => sp is RespawnPoint)
				.Select(sp => (sp as RespawnPoint))
				.ToList();

		// Wait for safety
		yield return null;

		// Setup Camera
		yield return StartCoroutine(SetupCamera());

		// Wait for final setup
		yield return new WaitForSecondsRealtime(1f);

		// Hide Overworld UMM Screen
		GetLoadSavePanel().Hide();

		// Pausing is allowed only after loading finishes. The request is keyed to this state and
		// removed on exit.
		GetPausePanel().pauseAllowedLens.AddRequest(new LensHandle<bool>(this, true));

		// Toast Adventure Day
		if(finishedTutorial && _showMenuLabel)
		{
			// The toast shows only after the tutorial and when the label is allowed. The
			// placeholder becomes the day number, for example "Adventure Day 4".
			PanelModeLabel panelModeLabel = UIManager.GetPanel<PanelModeLabel>();
			panelModeLabel.gameObject.SetActive(true);
			string str = LocUtils.Translate("Adventure Day {ADVENTUREDAY}");
			str = str.Replace("{ADVENTUREDAY}", AdventureManager.GetCurrentDay().ToString());
			panelModeLabel.ToastLabel(str);
		}
	}

	/// <summary>
	/// The tweakable distance is squared once so that it can be compared with sqrMagnitude; 20
	/// becomes 400. Players are checked only while the camera's spawn point is open and a lead
	/// player exists. A player is respawned only when it is beyond that distance and its mesh is
	/// not visible, and the lead player and players already respawning are skipped.
	/// </summary>
	public override void OnUpdateState()
	{
		// Check if player is more than X meters away from the leading player to be respawned
		float respawnSqrX = Tweakables.Player.overworldDistFromLeadToRespawn;
		respawnSqrX *= respawnSqrX;
		if(CameraManager.GetSpawnPoint().IsOpen() &&
		   PlayerManager.HasLeadPlayer())
		{
			Player leadPlayer = PlayerManager.GetLeadPlayer();
			for (int i = 0; i < _spawnedPlayers.Count; i++)
			{
				Player spawnedPlayer = _spawnedPlayers[i];
				if (spawnedPlayer == leadPlayer ||
					spawnedPlayer.GetPhysics().IsInState(PhysicsStateType.Respawn))
					continue;

				float sqrMag = (spawnedPlayer.transform.position - leadPlayer.transform.position).sqrMagnitude;
				if (sqrMag > respawnSqrX &&
					!spawnedPlayer.GetSkinnedMeshRenderer().isVisible)
				{
					// Respawn that dude!
					int spawnedPlayerIdx = _spawnedPlayers.IndexOf(spawnedPlayer);
					_spawnedPlayers.Remove(spawnedPlayer);
					spawnedPlayer.Kill(true);
					CameraManager.GetSpawnPoint().RespawnPlayer(spawnedPlayer);
					_spawnedPlayers.Insert(spawnedPlayerIdx, spawnedPlayer);
				}
			}
		}

		// The base update still runs, which checks for pause input.
		base.OnUpdateState();
	}

	/// <summary>
	/// The current biome group's music fades out while an unlock reward is shown, and
	/// OnUnpauseState transitions it back when that state is left. Other states leave the music
	/// untouched.
	/// </summary>
	public override void OnPauseState(GameStateType toStateType)
	{
		if (toStateType == GameStateType.UnlockReward)
		{
			BiomeCullingGroup biomeCullingGroup = BiomeCullingGroup.GetCurrentGroup();
			if(biomeCullingGroup)
			{
				BiomeMusicTransition biomeMusicTransition =
					biomeCullingGroup.GetComponent<BiomeMusicTransition>();
				if (biomeMusicTransition)
				{
					biomeMusicTransition.FadeOutAll();
				}
			}
		}
	}

	public override void OnUnpauseState(GameStateType fromStateType)
	{
		if (fromStateType == GameStateType.UnlockReward)
		{
			BiomeCullingGroup biomeCullingGroup = BiomeCullingGroup.GetCurrentGroup();
			if (biomeCullingGroup)
			{
				BiomeMusicTransition biomeMusicTransition =
					biomeCullingGroup.GetComponent<BiomeMusicTransition>();
				if (biomeMusicTransition)
				{
					biomeMusicTransition.TransitionTo();
				}
			}
		}
	}

	/// <summary>
	/// Infos are cached before being cleared so that a later state can reload them with
	/// LoadCachedPlayerInfos.
	/// </summary>
	public override void OnExitState()
	{
		base.OnExitState();

		CameraManager.instance.rigidbody.isKinematic = true;

		CameraManager.GetHistoryRender().enabled = false;

		CameraManager.ResetFaders();
		CameraManager.ClearFollowTargets();

		UIManager.GetPanel<PanelQuest>().gameObject.SetActive(false);

		GameEvents.RemoveListener<GameEventPlayerSpawned>(OnPlayerSpawned);
		GameEvents.RemoveListener<GameEventPlayerKilled>(OnPlayerDeath);

		GetPausePanel().pauseAllowedLens.RemoveRequestsWithContext(this);

		Trash.TakeOut();

		if (SausageSoccerPrefs.adventureMode)
		{
			AdventureManager.SetQuestsHidden(true);
		}

		GameManager.ClearTeams();
		PlayerManager.CachePlayerInfos();
		PlayerManager.ClearPlayerInfos();

		UIManager.GetPanel<PanelGameNotifications>().gameObject.SetActive(false);
	}

	#endregion

	protected override IEnumerator SetupCamera()
	{
		CameraManager.FollowSinglePlayer();

		yield return StartCoroutine(base.SetupCamera());
	}

	/// <summary>
	/// Each spawn event points the camera at a single player again.
	/// </summary>
	protected void OnPlayerSpawned(GameEventPlayerSpawned inEvent)
	{
		CameraManager.FollowSinglePlayer();
	}

	/// <summary>
	/// Only players in _spawnedPlayers are handled. The player goes to the RespawnPoint at the
	/// shortest straight-line distance, and its root is reparented under the payload while keeping
	/// its world position. It is then appended to the end of the list, so its index changes.
	/// </summary>
	protected void OnPlayerDeath(GameEventPlayerKilled inEvent)
	{
		Player deadPlayer = inEvent.GetPlayer();
		if (_spawnedPlayers.Contains(deadPlayer))
		{
			_spawnedPlayers.Remove(deadPlayer);

			// Find closest respawn
			float distance = Mathf.Infinity;
			RespawnPoint closestRespawn = null;
			for (int i = 0; i < _respawnPoints.Count; i++)
			{
				float newDistance = Vector3.Distance(_respawnPoints[i].transform.position, inEvent.GetPlayer().transform.position);
				if (newDistance < distance)
				{
					distance = newDistance;
					closestRespawn = _respawnPoints[i];
				}
			}

			// Respawn player
			closestRespawn.RespawnPlayer(deadPlayer);

			deadPlayer.transform.parent.SetParent(_spawnPayload.transform, true);

			_spawnedPlayers.Add(deadPlayer);
		}
	}
}
