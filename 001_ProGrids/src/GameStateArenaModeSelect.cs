/*
 * Mode-select arena state. On entry it clears player infos and, when entered without params, may
 * take the level from preferences. A coroutine then registers teams and players, loads the level
 * scene behind the load panel, and spawns the payload. After that it places players on team
 * spawns, sets up the camera and enables pausing. A killed player that is still tracked is
 * respawned at their team's spawner. Pausing records real time and stops the music; unpausing
 * restarts the music at the elapsed time, wrapped to the clip length. Exit caches player infos
 * before clearing them and the teams.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameStateArenaModeSelect : GameStateArenaMode
{
	private float _musicStartTime;
	private float _musicPauseTime;

	private bool _finishedLoading;

	public override GameStateType GetAssociatedGameStateType()
	{
		return GameStateType.ArenaModeSelect;
	}

	protected override IEnumerator SetupUI()
	{
		UIManager.GetPanel<PanelGameNotifications>().gameObject.SetActive(true);
		yield break;
	}

	/// <summary>
	/// Registers every non-None team with no payload cap, and leaves the base class's _teams list
	/// untouched.
	/// </summary>
	protected override IEnumerator SetupTeams()
	{
		foreach (TeamID teamID in Enum.GetValues(typeof(TeamID)))
		{
			if (teamID != TeamID.None)
			{
				GameManager.RegisterTeam(new Team(teamID));
			}
		}
		yield break;
	}

	/// <summary>
	/// False from the start of the entry routine until players are spawned and the camera is set
	/// up.
	/// </summary>
	public bool GetFinishedLoading()
	{
		return _finishedLoading;
	}

	public override void OnEnterState(GameStateParams gameStateParams = null)
	{
		base.OnEnterState(gameStateParams);
		PlayerManager.ClearPlayerInfos();
		if (gameStateParams == null)
		{
			// The override applies only with skipMenu on and a level that comes after Playground
			// in enum order; otherwise the level read by the base class stays.
			if (SausageSoccerPrefs.skipMenu && SausageSoccerPrefs.levelOverride > GameScenes.Playground)
			{
				_level = SausageSoccerPrefs.levelOverride;
			}
		}
		else
		{
			SSCGameStateParams sscParams = gameStateParams as SSCGameStateParams;
			// The truth test on the cast result means that params of another type leave
			// _showMenuLabel unchanged.
			if ((bool)sscParams)
			{
				_showMenuLabel = sscParams.allowShowLabel;
			}
		}
		// Reference point for the music offset computed in OnUnpauseState.
		_musicStartTime = Time.realtimeSinceStartup;
		StartCoroutine(OnEnterStateRoutine());
	}

	public override IEnumerator OnEnterStateRoutine()
	{
		_finishedLoading = false;
		yield return StartCoroutine(SetupTeams());
		yield return StartCoroutine(SetupPlayers());
		yield return GetLoadSavePanel().Open(PanelLoadSave.OpenMode.Load);
		yield return GetLoadSavePanel().LoadScene(_level, LoadSceneMode.Single);
		// The level scene becomes the active scene before the payload is instantiated below, so
		// new objects are created in that scene.
		SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex((int)_level));
		yield return StartCoroutine(SetupUI());
		yield return StartCoroutine(SetupPayload());
		SetupInstructions();
		List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
		// Team spawns must be built before SpawnPlayersOnTeams reads teamSpawnMap.
		GetArenaModePayload().arenaSpawnPayload.SetupTeamSpawns(playerInfos);
		_spawnedPlayers = PlayerManager.SpawnPlayersOnTeams(playerInfos, GetArenaModePayload().arenaSpawnPayload.teamSpawnMap, GameStateType.ArenaModeSelect);
		yield return StartCoroutine(SetupCamera());
		// Loading is reported finished before pausing and death handling are enabled, while the
		// load panel is still visible.
		_finishedLoading = true;
		GetPausePanel().pauseAllowedLens.AddRequest(new LensHandle<bool>(this, true));
		GameEvents.AddListener<GameEventPlayerKilled>(OnPlayerDeath);
		yield return GetLoadSavePanel().Hide();
		yield return new WaitForSeconds(0.7f);
		if (_showMenuLabel)
		{
			PanelModeLabel modeLabelPanel = UIManager.GetPanel<PanelModeLabel>();
			modeLabelPanel.gameObject.SetActive(value: true);
			yield return modeLabelPanel.ToastLabel(LocUtils.Translate("Mode Select"));
		}
	}

	public override void OnPauseState(GameStateType toStateType)
	{
		_musicPauseTime = Time.realtimeSinceStartup;
		GameSounds.PostMusicEvent(GameSounds.GetArenaMusic(_level), Fabric.EventAction.StopSound);
	}

	/// <summary>
	/// Example: music started at 10 s, pause at 250 s, clip 100 s long; the elapsed 240 s wraps to
	/// 40 s, so the music restarts and then seeks to 40 s.
	/// </summary>
	public override void OnUnpauseState(GameStateType fromStateType)
	{
		float musicTime = _musicPauseTime - _musicStartTime;
		float sceneSongClipDuration = Tweakables.Audio.GetSceneSongClip(_level).length;
		musicTime = Mathf.Repeat(musicTime, sceneSongClipDuration);
		GameSound arenaMusic = GameSounds.GetArenaMusic(_level);
		GameSounds.PostMusicEvent(arenaMusic);
		GameSounds.PostMusicEvent(arenaMusic, Fabric.EventAction.SetSeconds, musicTime);
	}

	public override void OnExitState()
	{
		// Removes the listener and pause request added by the entry routine, matched by this state
		// as their context.
		GameEvents.RemoveListener<GameEventPlayerKilled>(OnPlayerDeath);
		GetPausePanel().pauseAllowedLens.RemoveRequestsWithContext(this);
		UIManager.GetPanel<PanelGameNotifications>().gameObject.SetActive(value: false);
		Trash.TakeOut();
		// Player infos are cached before they are cleared so that a later state can load them
		// back.
		PlayerManager.CachePlayerInfos();
		GameManager.ClearTeams();
		PlayerManager.ClearPlayerInfos();
		GetArenaModePayload().Cleanup();
		base.OnExitState();
	}

	/// <summary>
	/// Pushes the pause menu when the window loses focus while the state machine reports this
	/// state's type.
	/// </summary>
	private void OnApplicationFocus(bool inFocus)
	{
		if (!inFocus && GameManager.GSM.IsInState(GetAssociatedGameStateType()))
		{
			GameManager.GSM.PushGameState(GameStateType.PauseMenu);
		}
	}

	/// <summary>
	/// Players not in _spawnedPlayers are ignored. A tracked player is removed, respawned at their
	/// team's spawner, re-parented under the payload with world position kept, and then tracked
	/// again.
	/// </summary>
	protected virtual void OnPlayerDeath(GameEventPlayerKilled inEvent)
	{
		Player player = inEvent.GetPlayer();
		if (!_spawnedPlayers.Contains(player))
		{
			return;
		}
		_spawnedPlayers.Remove(player);
		TeamSpawn teamSpawner = GetArenaModePayload().arenaSpawnPayload.GetTeamSpawner(player.GetInfo().teamID);
		teamSpawner.RespawnPlayer(player);
		player.transform.parent.SetParent(GetArenaModePayload().transform, worldPositionStays: true);
		_spawnedPlayers.Add(player);
	}

	/// <summary>
	/// Instantiates a copy of the prefab after casting it to ArenaModeSelectPayload.
	/// </summary>
	protected override ArenaModePayload SpawnArenaModePayload()
	{
		ArenaModeSelectPayload arenaModePayloadPrefab = GetArenaModePayloadPrefab() as ArenaModeSelectPayload;
		return UnityEngine.Object.Instantiate(arenaModePayloadPrefab);
	}
}
