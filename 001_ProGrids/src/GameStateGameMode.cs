/*
 * Runs a timed arena match as a game state. OnEnterState reads optional params and starts
 * OnEnterStateRoutine, which sets up teams (with an optional team-select detour) and players,
 * loads the level scene, builds UI and payload, freezes objectives, shows the countdown and only
 * then sets _startedMatch. OnUpdateState counts _modeTimeRemaining down, switches to overtime at
 * zero and, once first place is untied, ranks teams, computes XP and pushes the game-over state.
 * Dead players respawn through the payload's team spawners, and OnExitState undoes listeners,
 * panels, teams, player infos and objectives.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using LinqTools;

public abstract class GameStateGameMode : GameStateArenaMode
{
    /// <summary>
    /// When one frame's decrement moves the remaining time from above this value to below it,
    /// OnUpdateState starts TimeRunningOutRoutine; both comparisons are strict, so a frame landing
    /// exactly on 20 does not trigger it.
    /// </summary>
    private static readonly float _speedUpMusicTime = 20.0f;

    private static readonly IntRange _matchXPRange = new IntRange(1200, 2500);

    /// <summary>
    /// Seconds of pre-match countdown that OnEnterStateRoutine passes to ShowCountdownRoutine.
    /// </summary>
    protected float _gameStartCountdownTime = 5.0f;
    /// <summary>
    /// Defaults to true, so TeamSelectRoutine does nothing unless GameStateGameModeParams sets it
    /// to false.
    /// </summary>
    protected bool _skipTeamSelect = true;
    /// <summary>
    /// Filled at match end with ranked teams and XP for the game-over state; OnEnterState takes the
    /// params' instance or makes a fresh one, and OnExitState sets it to null.
    /// </summary>
    protected MatchResults _matchResults = new MatchResults();

    // Timer cache.
    protected PanelGameMode _modeUIPanel;
    /// <summary>
    /// Set false on entering the state and true after the countdown; OnUpdateState runs the clock
    /// only while it is true.
    /// </summary>
    protected bool _startedMatch = false;
    /// <summary>
    /// Time.time when the match starts; the XP calculation uses the time elapsed since then,
    /// overtime included.
    /// </summary>
    protected float _modeStartTime;
    protected float _modeTimeRemaining = 0.0f;
    /// <summary>
    /// Keeps the overtime clock switch to once per match, since the zero-time branch repeats every
    /// frame while first place is tied.
    /// </summary>
    protected bool _startedOvertime = false;

    // Countdown cache.
    private PanelCountdown _countdownPanel;
    /// <summary>
    /// Objectives this state hid for team select, so they are reactivated afterwards or in
    /// OnExitState.
    /// </summary>
    private List<Actor> _actorsSetInactive = new List<Actor>();

    // The quest calling this mode. Null if in singleplayer or multiplayer.
    public Quest ownerQuest;

    /// <summary>
    /// Looks the panel up once and caches it; the Unity null check refetches it if the cached panel
    /// was destroyed.
    /// </summary>
    public virtual PanelGameMode GetModePanel()
    {
        if (!_modeUIPanel)
        {
            _modeUIPanel = UIManager.GetPanel<PanelGameMode>();
        }

        return _modeUIPanel;
    }

    public bool GetStartedMatch()
    {
        return _startedMatch;
    }

    public void SetTimeRemaining(float inTimeRemaining)
    {
        _modeTimeRemaining = inTimeRemaining;
    }

    public void AddTimeRemaining(float inAddTime)
    {
        _modeTimeRemaining += inAddTime;
    }
    
    /// <summary>
    /// Rounds the IntRange.Lerp result up to the next multiple of 25: 1830 gives 1830 / 25 = 73.2,
    /// rounded up to 74, times 25 = 1850; an exact multiple stays unchanged.
    /// </summary>
    public static int GetMatchXP(float matchValue)
    {
        return Mathf.CeilToInt(_matchXPRange.Lerp(matchValue) / 25.0f) * 25;
    }

    protected override IEnumerator SetupPlayers()
    {
        // Quick-start path for skipMenu outside the adventure finale and overworld: prefers cached
        // player infos, uses presets only when no infos exist, then rebalances teams.
        if (SausageSoccerPrefs.skipMenu && !IsRootGameStateType(GameStateType.AdventureFinale) &&
            !IsRootGameStateType(GameStateType.Overworld))
        {
            if (PlayerManager.HasPlayerCache())
            {
                PlayerManager.LoadCachedPlayerInfos();
            }
            else if (PlayerManager.GetPlayerInfos().Count == 0)
            {
                LoadPresetPlayerInfos();
            }

            // Ensure no players are playing solo when quick starting modes.
            List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
            // Players are assigned one at a time, each to whatever team GameManager reports as
            // least populated at that moment.
            for (int i = 0; i < playerInfos.Count; ++i)
            {
                playerInfos[i].teamID = GameManager.GetLeastPopulatedTeam().teamID;
            }
        }
        else if (!PlayerManager.PlayersLoaded() && PlayerManager.HasPlayerCache())
        {
            // Outside quick start, cached infos are restored only when no players are loaded yet.
            PlayerManager.LoadCachedPlayerInfos();
        }

        yield break;
    }

    protected override IEnumerator SetupUI()
    {
        // Shows the remaining time rounded up before the panel appears; OnEnterStateRoutine
        // refreshes it once the real game time is known.
        GetModePanel().GetTimerWidget().UpdateDisplayText(Mathf.CeilToInt(_modeTimeRemaining));
        GetModePanel().gameObject.SetActive(true);

        // Set up team widgets.
        _teams.Clear();
        // _teams gets every registered team with at least one player, in team-list order; the
        // Contains check stops a team being added once per member.
        List<Team> teamList = GameManager.GetTeamList();
        List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
        for (int i = 0; i < teamList.Count; ++i)
        {
            for (int j = 0; j < playerInfos.Count; ++j)
            {
                if (teamList[i].teamID == playerInfos[j].teamID && !_teams.Contains(teamList[i]))
                {
                    _teams.Add(teamList[i]);
                }
            }
        }

        // Teams with no players are removed from the list GetTeamList returned; i-- steps back so
        // the element shifted into the freed slot is still checked.
        for (int i = 0; i < teamList.Count; ++i)
        {
            if (!_teams.Contains(teamList[i]))
            {
                teamList.Remove(teamList[i--]);
            }
        }

        GetModePanel().SetupTeamWidgets(_teams);

        GetModePanel().ResetScores();
        // Timed clock by default; the sumo mode hides it after calling this.
        GetModePanel().SetClockVisibility(PanelGameMode.ClockVisibility.Timed);

        UIManager.GetPanel<PanelGameNotifications>().gameObject.SetActive(true);

        // Subscribes each widget to its team's score changes; DeregisterTeamsFromScoreboard must
        // undo this or the callbacks accumulate.
        RegisterTeamsToScoreboard();

        yield break;
    }

    protected override IEnumerator SetupTeams()
    {
        yield return StartCoroutine(base.SetupTeams());
        yield return StartCoroutine(TeamSelectRoutine());
    }

    protected IEnumerator TeamSelectRoutine()
    {
        // Runs only when params asked for team select and menus are not skipped.
        if (_skipTeamSelect == false && !SausageSoccerPrefs.skipMenu)
        {
            // Only objectives active right now are hidden and recorded, so only those are shown
            // again afterwards.
            List<Actor> actors = GameManager.GetActiveObjectivesList();
            for (int i = 0; i < actors.Count; ++i)
            {
                if (actors[i] != null && actors[i].gameObject.activeInHierarchy)
                {
                    actors[i].gameObject.SetActive(false);
                    _actorsSetInactive.Add(actors[i]);
                }
            }

            GameManager.GSM.PushGameState<GameStateTeamSelect>();
            // Waits on WaitForGameState for this mode's own state type before restoring the
            // objectives.
            yield return new WaitForGameState(GetAssociatedGameStateType());

            for (int i = 0; i < _actorsSetInactive.Count; ++i)
            {
                // Objectives destroyed during team select are skipped.
                if (_actorsSetInactive[i] != null)
                {
                    _actorsSetInactive[i].gameObject.SetActive(true);
                }
            }
            _actorsSetInactive.Clear();
        }
    }

    protected override IEnumerator SetupPayload()
    {
        yield return StartCoroutine(base.SetupPayload());

        List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
        // Team spawn points are prepared from the player infos before players are spawned onto
        // teamSpawnMap.
        GetArenaModePayload().arenaSpawnPayload.SetupTeamSpawns(playerInfos);
        _spawnedPlayers = PlayerManager.SpawnPlayersOnTeams(playerInfos, GetArenaModePayload().arenaSpawnPayload.teamSpawnMap,
                                                            GetAssociatedGameStateType());

        for (int i = 0; i < _spawnedPlayers.Count; ++i)
        {
            Player player = _spawnedPlayers[i];
            // Each player gets a bottomControlLens request of false with this state as context;
            // ShowCountdownRoutine removes all requests with this context when the countdown ends.
            player.GetInput().bottomControlLens.AddRequest(new LensHandle<bool>(this, false));
        }
    }

    public override void OnEnterState(GameStateParams gameStateParams = null)
    {
        base.OnEnterState(gameStateParams);

        // Reset on every entry, since the same state object can be entered again.
        _startedMatch = false;
        _startedOvertime = false;

        // The localisation key is "GameStateType/" plus the enum name, e.g.
        // "GameStateType/Soccer".
        string gameStateString = LocUtils.Translate(string.Format("GameStateType/{0}",
            GetAssociatedGameStateType().ToString()));
        UIManager.GetPanel<PanelTeamSelect>().SetModeText(gameStateString);
        _countdownPanel = UIManager.GetPanel<PanelCountdown>();

        // The level override applies only in quick start and for values above
        // GameScenes.MODE_TEMPLATE; params read below still replace it.
        if (SausageSoccerPrefs.skipMenu && SausageSoccerPrefs.levelOverride > GameScenes.MODE_TEMPLATE)
        {
            _level = SausageSoccerPrefs.levelOverride;
        }

        GameStateGameModeParams gameModeParams = gameStateParams as GameStateGameModeParams;
        // Without params, the existing field values stay in effect.
        if (gameModeParams)
        {
            _level = gameModeParams.level;
            _rootGameStateType = gameModeParams.rootGameStateType;
            _skipPlayerSelect = gameModeParams.skipPlayerSelect;
            _skipTeamSelect = gameModeParams.skipTeamSelect;
            _matchResults = gameModeParams.matchResults;

            ownerQuest = gameModeParams.ownerQuest;
        }

        // Params may carry a null MatchResults and a previous OnExitState nulls the field, so a
        // fresh instance is made here.
        if (_matchResults == null)
        {
            _matchResults = new MatchResults();
        }

        StartCoroutine(OnEnterStateRoutine());
    }

    public override IEnumerator OnEnterStateRoutine()
    {
        yield return StartCoroutine(SetupTeams());
        yield return StartCoroutine(SetupPlayers());

        yield return GetLoadSavePanel().Open(PanelLoadSave.OpenMode.Load);
        // Single mode replaces the loaded scenes; the new scene is then made active by using
        // _level's numeric value as its build index.
        yield return GetLoadSavePanel().LoadScene(_level, LoadSceneMode.Single);

        SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex((int)_level));

        GetQuickLoadPanel().gameObject.SetActive(false);

        // Added here and removed in OnExitState; because the handlers are virtual, a subclass's
        // overrides are what receive the events.
        GameEvents.AddListener<GameEventPlayerSpawned>(OnPlayerSpawned);
        GameEvents.AddListener<GameEventPlayerKilled>(OnPlayerDeath);

        // Make objectives unmoveable during setup.
        yield return StartCoroutine(SetupUI());
        yield return StartCoroutine(SetupPayload());

        // Every objective with a rigidbody stays kinematic through camera setup and countdown,
        // with its previous flag saved; Dictionary.Add throws if one actor appears twice in the
        // list.
        Dictionary<Actor, bool> actorToWasKinematicMap = new Dictionary<Actor, bool>();
        List<Actor> actors = GameManager.GetActiveObjectivesList();
        for (int i = 0; i < actors.Count; ++i)
        {
            if (actors[i].rigidbody != null)
            {
                actorToWasKinematicMap.Add(actors[i], actors[i].rigidbody.isKinematic);
                actors[i].rigidbody.isKinematic = true;
            }
        }

        yield return StartCoroutine(SetupCamera());
        // This kind of seems dumb, but we've had bugs about Dispose being sometimes called before hide and it caused a null reference.
        yield return GetLoadSavePanel().Hide();

        // Update party mode stats.
        int numHumanPlayers = 0;
        // Matches with eight or more human players add one to the PartyModeMatches stat.
        List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
        for (int i = 0; i < playerInfos.Count; ++i)
        {
            if (playerInfos[i].IsHuman())
            {
                ++numHumanPlayers;
            }
        }

        if (numHumanPlayers >= 8)
        {
           PlatformServices.GetGameSave().UpdateStat(GameStats.PartyModeMatches, 1);
        }

        // Pausing is enabled by a request tied to this state, removed in OnExitState.
        GetPausePanel().pauseAllowedLens.AddRequest(new LensHandle<bool>(this, true));
        SetupInstructions();

        // A positive gameTimeOverride replaces the payload's gameTime for the clock, but match XP
        // still uses the payload's gameTime.
        if (SausageSoccerPrefs.gameTimeOverride > 0)
        {
            _modeTimeRemaining = SausageSoccerPrefs.gameTimeOverride;
        }
        else
        {
            _modeTimeRemaining = GetGameModePayload().gameTime;
        }

        GetModePanel().GetTimerWidget().UpdateDisplayText(Mathf.CeilToInt(_modeTimeRemaining));
        _countdownPanel.SetDescription(LocUtils.Translate(GetGameModePayload().GetModeDescriptionTerm()));
        yield return StartCoroutine(ShowCountdownRoutine(_gameStartCountdownTime));

        // Restores each saved kinematic flag, skipping actors destroyed meanwhile.
        foreach (KeyValuePair<Actor, bool> pair in actorToWasKinematicMap)
        {
            if (pair.Key != null)
            {
                pair.Key.rigidbody.isKinematic = pair.Value;
            }
        }

        // _modeStartTime is taken only now, so setup and countdown do not count towards elapsed
        // time for XP.
        _startedMatch = true;
        _modeStartTime = Time.time;
        GameEvents.Dispatch(GameEventMatchStarted.Create(GetAssociatedGameStateType(), this));
    }

    public override void OnUpdateState()
    {
        base.OnUpdateState();

        if (_startedMatch)
        {
            float previousRemainingTime = _modeTimeRemaining;
            _modeTimeRemaining -= Time.deltaTime;
            // Clamped at zero so the overtime branch sees exactly 0 and the display never goes
            // negative.
            _modeTimeRemaining = Mathf.Max(0.0f, _modeTimeRemaining);

            if (previousRemainingTime > _speedUpMusicTime && _modeTimeRemaining < _speedUpMusicTime)
            {
                StartCoroutine(TimeRunningOutRoutine());
            }

            // The display rounds up, so 0.2 seconds left shows 1.
            GetModePanel().GetTimerWidget().UpdateDisplayText(Mathf.CeilToInt(_modeTimeRemaining));

            if (_modeTimeRemaining <= 0.0f)
            {
                if (!_startedOvertime)
                {
                    _startedOvertime = true;
                    GetModePanel().SetClockVisibility(PanelGameMode.ClockVisibility.Overtime);
                }

                // While first place is tied, the clock stays at 0 in overtime and this check
                // repeats each frame until a score breaks the tie.
                if (!GameManager.IsFirstPlaceTied())
                {
                    GetModePanel().gameObject.SetActive(false);
                    DeregisterTeamsFromScoreboard();

                    _matchResults.rankedTeams = GameManager.GetTeamList().OrderByDescending(team => team.currentScore).ToList();
                    
                    // Maps elapsed time onto 0..1 between gameTime and twice gameTime, clamped:
                    // gameTime 180 with 270 seconds elapsed gives 0.5, and a match ending without
                    // overtime gives 0.
                    float matchValue = Mathf.InverseLerp(GetGameModePayload().gameTime, GetGameModePayload().gameTime * 2.0f, Time.time - _modeStartTime);
                    _matchResults.matchXP = GetMatchXP(matchValue);
                    
                    GameSounds.PostEvent2D(GameSound.SFX_Mode_MatchFinished);

                    List<Player> players = PlayerManager.GetSpawnedPlayers();
                    for (int i = 0; i < players.Count; ++i)
                    {
                        // Input is locked again for every spawned player, with this state as
                        // context, before game over is pushed.
                        players[i].GetInput().bottomControlLens.AddRequest(new LensHandle<bool>(this, false));
                    }
                    
                    GameManager.GSM.PushGameState<GameStateGameOver>(new GameStateGameOverParams {matchResults = _matchResults});
                }
            }
        }
    }
    
    private IEnumerator TimeRunningOutRoutine()
    {
        GameSounds.PostMusicEvent(GameSounds.GetArenaMusic(_level), Fabric.EventAction.StopSound);
        GameSounds.PostEvent2D(GameSound.SFX_Mode_TimeRunningOut);
        GetModePanel().ShowTimeRunningOut();
        // Waits the running-out clip's length less 1.3 seconds before switching to the fast arena
        // track.
        yield return new WaitForSeconds(Tweakables.Audio.timeRunningOutSFX.length - 1.3f);

        GameSounds.PostMusicEvent(GameSounds.GetArenaMusicFast(_level));
    }

    public override void OnPauseState(GameStateType toStateType)
    {
        // Pausing
        if (toStateType == GameStateType.PauseMenu)
        {
            // The pause menu halves music volume through a request tied to this state;
            // OnUnpauseState removes it when returning from the pause menu.
            GameSounds.musicVolumeLens.AddRequest(new LensHandle<float>(this, 0.5f));
        }
        else if (toStateType == GameStateType.TeamSelect)
        {
            // Team select stops the arena music; OnUnpauseState restarts it when coming back from
            // team select.
            GameSounds.PostMusicEvent(GameSounds.GetArenaMusic(_level), Fabric.EventAction.StopSound);
        }
    }

    public override void OnUnpauseState(GameStateType fromStateType)
    {
        // Unpausing
        if (fromStateType == GameStateType.PauseMenu)
        {
            GameSounds.musicVolumeLens.RemoveRequestsWithContext(this);
        }
        else if (fromStateType == GameStateType.TeamSelect)
        {
            GameSounds.PostMusicEvent(GameSounds.GetArenaMusic(_level));
        }
    }

    public override void OnExitState()
    {
        // Nulled so the next OnEnterState builds a new MatchResults unless params supply one.
        _matchResults = null;

        // Restores objectives still hidden if the state exits during team select.
        for (int i = 0; i < _actorsSetInactive.Count; ++i)
        {
            if (_actorsSetInactive[i] != null)
            {
                _actorsSetInactive[i].gameObject.SetActive(true);
            }
        }
        _actorsSetInactive.Clear();

        // The match-ended event goes out before listeners, teams, player infos and objectives are
        // cleared.
        GameEvents.Dispatch(GameEventMatchEnded.Create(GetAssociatedGameStateType(), this));

        GameEvents.RemoveListener<GameEventPlayerSpawned>(OnPlayerSpawned);
        GameEvents.RemoveListener<GameEventPlayerKilled>(OnPlayerDeath);

        Trash.TakeOut();

        UIManager.GetPanel<PanelGameNotifications>().gameObject.SetActive(false);
        GetModePanel().gameObject.SetActive(false);
        _countdownPanel.gameObject.SetActive(false);
        GameManager.ClearTeams();
        PlayerManager.ClearPlayerInfos();
        GameManager.ClearObjectives();
        GetArenaModePayload().Cleanup();
        GetPausePanel().pauseAllowedLens.RemoveRequestsWithContext(this);
        
        base.OnExitState();
    }

    protected IEnumerator ShowCountdownRoutine(float countdownTime)
    {
        _countdownPanel.gameObject.SetActive(true);
        bool playedCountdownSound = false;
        // With skipCountdowns set, only the start text is shown.
        if (!SausageSoccerPrefs.skipCountdowns)
        {
            float countdownTimer = 0.0f;
            while (countdownTimer < countdownTime)
            {
                // With countdownTime 5 the display steps 5, 4, 3, 2, 1; the sound plays once, on
                // the first frame showing 3, and not at all if a long frame jumps past 3.
                int timeRemaining = Mathf.CeilToInt(countdownTime - countdownTimer);
                
                if (timeRemaining == 3 && !playedCountdownSound)
                {
                    playedCountdownSound = true;
                    GameSounds.PostEvent2D(GameSound.SFX_UI_Countdown);
                }
                
                _countdownPanel.SetCountdownTime(timeRemaining);

                countdownTimer += Time.deltaTime;
                yield return null;
            }
        }

        _countdownPanel.ShowStartText(true);
        yield return new WaitForSeconds(1.0f);

        _countdownPanel.ShowStartText(false);

        _countdownPanel.gameObject.SetActive(false);
        // Removes the bottomControlLens requests added in SetupPayload; players without input are
        // skipped.
        for (int i = 0; i < _spawnedPlayers.Count; ++i)
        {
            if (_spawnedPlayers[i].GetInput())
            {
                _spawnedPlayers[i].GetInput().bottomControlLens.RemoveRequestsWithContext(this);
            }
        }
    }

    protected virtual void OnPlayerSpawned(GameEventPlayerSpawned inEvent)
    {
    } // Override to take any action when a player spawns.

    protected virtual void OnPlayerDeath(GameEventPlayerKilled inEvent)
    {
        // Respawn the player
        Player player = inEvent.GetPlayer();
        // Only players tracked in _spawnedPlayers respawn; removing and re-adding moves the player
        // to the end of the list.
        if (_spawnedPlayers.Contains(player))
        {
            _spawnedPlayers.Remove(player);
            TeamSpawn spawn = GetArenaModePayload().arenaSpawnPayload.GetTeamSpawner(player.GetInfo().teamID);
            spawn.RespawnPlayer(player);
            // The player's parent transform is moved under the payload, keeping its world
            // position.
            player.transform.parent.SetParent(GetArenaModePayload().transform, true);
            _spawnedPlayers.Add(player);
        }
    }
    
    protected virtual void RegisterTeamsToScoreboard()
    {
        for (int i = 0; i < _teams.Count; ++i)
        {
            WidgetTeamScore teamWidget = null;
            // Only teams with a widget in teamToScoreWidgetMap are subscribed.
            if (GetModePanel().teamToScoreWidgetMap.TryGetValue(_teams[i], out teamWidget))
            {
                _teams[i].ScoreChangedCallback += teamWidget.UpdateDisplayText;
            }
        }
    }
    
    protected virtual void DeregisterTeamsFromScoreboard()
    {
        for (int i = 0; i < _teams.Count; ++i)
        {
            WidgetTeamScore teamWidget = null;
            // Looks up the same widgets as registration, so unsubscribing matches only if the map
            // is unchanged.
            if (GetModePanel().teamToScoreWidgetMap.TryGetValue(_teams[i], out teamWidget))
            {
                _teams[i].ScoreChangedCallback -= teamWidget.UpdateDisplayText;
            }
        }
    }
}
