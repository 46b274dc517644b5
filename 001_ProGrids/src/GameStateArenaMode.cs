/*
 * Abstract base for arena play states. It reads the level and player-select options from play-mode
 * params on entry and starts that level's arena music. On exit it stops the countdown sound, both
 * arena music tracks and the camera faders. Subclasses supply the arena payload through
 * SpawnArenaModePayload, which is created lazily and then reused, and supply the UI through
 * SetupUI. SetupTeams caps team creation at the payload's maxTeamCount, so the payload must be
 * obtainable before teams are set up. SetupInstructions may show the tutorial panel and start
 * CheckForLearnedSkills, which polls every frame until no instruction is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public abstract class GameStateArenaMode : GameStatePlayMode
{
	protected PanelInstructions _panelInstructions;
	private ArenaModePayload _arenaModePayload;
	protected List<Team> _teams = new List<Team>();

	/// <summary>
	/// The truth test fetches the panel again whenever the cached reference is null or reports
	/// false, so a destroyed panel is looked up anew.
	/// </summary>
	protected PanelInstructions GetInstructionsPanel()
	{
		if (!_panelInstructions)
		{
			_panelInstructions = UIManager.GetPanel<PanelInstructions>();
		}
		return _panelInstructions;
	}

	protected abstract ArenaModePayload SpawnArenaModePayload();

	protected abstract IEnumerator SetupUI();

	/// <summary>
	/// The payload is spawned on the first call and the same instance is returned afterwards; it is
	/// respawned only if the cached reference tests false.
	/// </summary>
	public ArenaModePayload GetArenaModePayload()
	{
		if (!_arenaModePayload)
		{
			_arenaModePayload = SpawnArenaModePayload();
		}
		return _arenaModePayload;
	}

	/// <summary>
	/// The `as` cast yields null when the payload is not a GameModePayload.
	/// </summary>
	protected GameModePayload GetGameModePayload()
	{
		return GetArenaModePayload() as GameModePayload;
	}

	/// <summary>
	/// The prefab is looked up by this state's associated type together with the current _level, so
	/// _level must already be set.
	/// </summary>
	protected virtual ArenaModePayload GetArenaModePayloadPrefab()
	{
		GameStateType associatedGameStateType = GetAssociatedGameStateType();
		return GameManager.GSM.GetPayloadFromModeAndScene(associatedGameStateType, _level, false);
	}

	protected virtual GameModePayload GetGameModePayloadPrefab()
	{
		return GetArenaModePayloadPrefab() as GameModePayload;
	}

	/// <summary>
	/// Params of another type, or null, keep the previous _level, _skipPlayerSelect and
	/// _rootGameStateType, and music still starts for whatever _level then holds.
	/// </summary>
	public override void OnEnterState(GameStateParams gameStateParams = null)
	{
		if (gameStateParams is GameStatePlayModeParams)
		{
			GameStatePlayModeParams gameStatePlayModeParams = gameStateParams as GameStatePlayModeParams;
			_level = gameStatePlayModeParams.level;
			_skipPlayerSelect = gameStatePlayModeParams.skipPlayerSelect;
			_rootGameStateType = gameStatePlayModeParams.rootGameStateType;
		}
		GameSounds.PostMusicEvent(GameSounds.GetArenaMusic(_level));
	}

	public override void OnExitState()
	{
		base.OnExitState();
		_spawnedPlayers.Clear();
		GameSounds.PostEvent2D(GameSound.SFX_UI_Countdown, Fabric.EventAction.StopSound);
		GameSounds.PostMusicEvent(GameSounds.GetArenaMusic(_level), Fabric.EventAction.StopSound);
		GameSounds.PostMusicEvent(GameSounds.GetArenaMusicFast(_level), Fabric.EventAction.StopSound);
		CameraManager.ResetFaders();
	}

	/// <summary>
	/// The cap is checked after each enum value, None included. For example, with maxTeamCount 2
	/// the None value is skipped, the first two other values are registered, and the loop then
	/// breaks.
	/// </summary>
	protected override IEnumerator SetupTeams()
	{
		GameManager.ClearTeams();
		_teams.Clear();
		foreach (TeamID teamID in Enum.GetValues(typeof(TeamID)))
		{
			if (teamID != TeamID.None)
			{
				_teams.Add(GameManager.RegisterTeam(new Team(teamID)));
			}
			GameModePayload gameModePayload = GetGameModePayload();
			if (_teams.Count >= gameModePayload.maxTeamCount)
			{
				break;
			}
		}
		yield break;
	}

	/// <summary>
	/// Calls Spawn on the cached payload, creating the payload first if no instance exists yet.
	/// </summary>
	protected virtual IEnumerator SetupPayload()
	{
		GetArenaModePayload().Spawn();
		yield break;
	}

	/// <summary>
	/// Only players with an input device are counted. If there are none, or all have pounded,
	/// jumped and dashed, the panel stays hidden and no polling starts.
	/// </summary>
	protected virtual void SetupInstructions()
	{
		if (SausageSoccerPrefs.enableTutorialUI)
		{
			bool anyNotPounded = false;
			bool anyNotJumped = false;
			bool anyNotDashed = false;
			List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
			for (int i = 0; i < playerInfos.Count; i++)
			{
				PlayerInfo playerInfo = playerInfos[i];
				if (playerInfo.HasInputDevice())
				{
					if (!playerInfo.hasPounded)
					{
						anyNotPounded = true;
					}
					if (!playerInfo.hasJumped)
					{
						anyNotJumped = true;
					}
					if (!playerInfo.hasDashed)
					{
						anyNotDashed = true;
					}
				}
			}
			if (anyNotDashed || anyNotJumped || anyNotPounded)
			{
				GetInstructionsPanel().gameObject.SetActive(true);
				StartCoroutine(CheckForLearnedSkills());
			}
		}
	}

	/// <summary>
	/// A skill counts as learned only when every player with an input device has done it. Turning
	/// the tutorial preference off mid-loop marks all three as learned, so the shown instructions
	/// are dismissed.
	/// </summary>
	protected IEnumerator CheckForLearnedSkills()
	{
		while (true)
		{
			bool anyNotPounded = false;
			bool anyNotJumped = false;
			bool anyNotDashed = false;
			List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
			for (int i = 0; i < playerInfos.Count; i++)
			{
				PlayerInfo playerInfo = playerInfos[i];
				if (!playerInfo.HasInputDevice())
				{
					continue;
				}
				if (!playerInfo.hasPounded)
				{
					anyNotPounded = true;
				}
				if (!playerInfo.hasJumped)
				{
					anyNotJumped = true;
				}
				if (!playerInfo.hasDashed)
				{
					anyNotDashed = true;
				}
			}
			if (!SausageSoccerPrefs.enableTutorialUI)
			{
				anyNotPounded = false;
				anyNotJumped = false;
				anyNotDashed = false;
			}
			// Each Learned call happens only while its instruction is shown, so it fires once per
			// instruction, as long as the call clears the matching flag.
			if (GetInstructionsPanel().poundInstructionShown && !anyNotPounded)
			{
				GetInstructionsPanel().LearnedPound();
			}
			if (GetInstructionsPanel().jumpInstructionShown && !anyNotJumped)
			{
				GetInstructionsPanel().LearnedJump();
			}
			if (GetInstructionsPanel().dashInstructionShown && !anyNotDashed)
			{
				GetInstructionsPanel().LearnedDash();
			}
			// The loop ends only when all three instructions are no longer shown; until then it
			// waits one frame per pass.
			if (!GetInstructionsPanel().poundInstructionShown && !GetInstructionsPanel().jumpInstructionShown && !GetInstructionsPanel().dashInstructionShown)
			{
				break;
			}
			yield return null;
		}
	}
}
