/*
 * Base for play states. It records whether player select may be skipped, registers one team per
 * TeamID except None, fills player infos from the cache, from presets or through a pushed
 * player-select state, and applies the level payload's camera settings. Subclasses call
 * SetupTeams, SetupPlayers and SetupCamera from their entry routines. Losing app focus while this
 * state is active and pausing is allowed pushes the pause menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fabric;

public abstract class GameStatePlayMode : SSCGameState
{
	protected bool _skipPlayerSelect;
	protected bool _showMenuLabel;
	/// <summary>
	/// Filled by subclasses when players spawn, and read by their update and death handling.
	/// </summary>
	protected List<Player> _spawnedPlayers = new List<Player>();

	protected GameScenes _level = GameScenes.EntranceHub;
	protected GameScenes _fromLevel = GameScenes.EntranceHub;

	protected GameStatePlayMode()
	{}

	#region Getters & Setters

	#region Native Getters & Setters

	public GameScenes GetLevelToLoad() { return _level; }

	#endregion

	#endregion

	#region Life Cycle

	public override void OnEnterState(GameStateParams gameStateParams = null)
	{
		base.OnEnterState(gameStateParams);

		GameStatePlayModeParams playModeParams = gameStateParams as GameStatePlayModeParams;
		if(playModeParams)
		{
			_skipPlayerSelect = playModeParams.skipPlayerSelect;
		}
	}

	public override void OnExitState()
	{
		base.OnExitState();
		CameraManager.ClearFollowTargets();
	}

	#endregion

	protected virtual IEnumerator SetupTeams()
	{
		foreach (TeamID id in Enum.GetValues(typeof(TeamID)))
		{
			if (id == TeamID.None)
				continue;

			GameManager.RegisterTeam(new Team(id));
		}

		yield break;
	}

	/// <summary>
	/// With skip-menu on, a cache wins, and presets load only when no infos exist. Otherwise: if
	/// skipping is off, player select is pushed; if skipping is on and players are loaded, nothing
	/// happens; if skipping is on and players are not loaded, the cache loads when present and
	/// player select is pushed when it is not.
	/// </summary>
	protected virtual IEnumerator SetupPlayers()
	{
		if(SausageSoccerPrefs.skipMenu)
		{
			if (PlayerManager.HasPlayerCache())
				PlayerManager.LoadCachedPlayerInfos();
			else if (PlayerManager.GetPlayerInfos().Count == 0)
				LoadPresetPlayerInfos();

			UIManager.GetPanel<PanelQuickLoad>().gameObject.SetActive(false);
		}
		else if (!PlayerManager.PlayersLoaded() || !_skipPlayerSelect)
		{
			if(!PlayerManager.HasPlayerCache() || !_skipPlayerSelect)
			{
				// No Player Cache, Spawn Player Select Screen
				GameManager.GSM.PushGameState<GameStatePlayerSelect>(
					new SSCGameStateParams() { rootGameStateType = GetRootGameStateType() });
				// The routine waits on this state's own type, so setup continues after the pushed
				// player-select state gives way.
				yield return new WaitForGameState(GetAssociatedGameStateType());
			}
			else
			{
				// Load Cache
				PlayerManager.LoadCachedPlayerInfos();
				UIManager.GetPanel<PanelQuickLoad>().gameObject.SetActive(false);
			}
		}
	}

	protected virtual IEnumerator SetupCamera()
	{
		// Load the arena data, initalize fight cam settings
		ArenaSpawnPayload payload = GameManager.GSM.GetSpawnPayloadFromScene(_level);

		// cam settings in payload prefab root
		if (payload.GetDefaultCamSettings())
			CameraManager.instance.cameraSettings = new CameraSettings(payload.GetDefaultCamSettings().settings);

		// The camera snaps to its target after any payload settings are applied.
		CameraManager.SnapToTarget();
		yield break;
	}

	private void OnApplicationFocus(bool inFocus)
	{
		// The lens converts to bool, so the focus loss pushes the pause menu only while pausing is
		// allowed.
		if (!inFocus && UIManager.GetPanel<PanelPauseMenu>().pauseAllowedLens && GameManager.GSM.IsInState(GetAssociatedGameStateType()))
		{
			GameManager.GSM.PushGameState(GameStateType.PauseMenu);
		}
	}
}
