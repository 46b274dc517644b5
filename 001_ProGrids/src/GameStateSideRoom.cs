/*
 * Base state for side rooms. OnEnterState takes the level, the skip flag and the root state type
 * from play-mode params, or from prefs when the menu is skipped. SideRoomSetupRoutine sets up
 * teams and players and loads the level as the active scene. It then instantiates the scene's
 * spawn payload, spawns the players, hooks the spawn and death events, collects respawn points and
 * sets up the camera. Tutorial subclasses call it and then run their own script. OnExitState
 * undoes the listeners, pause lens and notifications panel, and clears teams and player infos. A
 * tracked player who dies respawns at the nearest respawn point.
 */
using System.Collections;
using System.Collections.Generic;
using LinqTools;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameStateSideRoom : GameStatePlayMode
{
    /// <summary>
    /// Instance of the scene's spawn payload. It provides team spawns, and respawned players are
    /// parented back under it.
    /// </summary>
    protected ArenaSpawnPayload _spawnPayload;
    /// <summary>
    /// Filled in SideRoomSetupRoutine with only the RespawnPoint entries among the spawn points,
    /// and searched on every death.
    /// </summary>
    protected List<RespawnPoint> _respawnPoints = new List<RespawnPoint>();

    public override GameStateType GetAssociatedGameStateType()
    {
        return GameStateType.SideRoom;
    }

    public override void OnEnterState(GameStateParams gameStateParams = null)
    {
        base.OnEnterState(gameStateParams);

        var gameStatePlayModeParams = gameStateParams as GameStatePlayModeParams;
        // Params take priority. The skipMenu prefs are used only when none are given. Otherwise
        // the fields keep their current values.
        if (gameStatePlayModeParams)
        {
            _level = gameStatePlayModeParams.level;
            _skipPlayerSelect = gameStatePlayModeParams.skipPlayerSelect;
            _rootGameStateType = gameStatePlayModeParams.rootGameStateType;
        }
        else if (SausageSoccerPrefs.skipMenu)
        {
            _level = SausageSoccerPrefs.levelOverride;
            _skipPlayerSelect = true;
            _rootGameStateType = GameStateType.Overworld;
        }
    }

    protected IEnumerator SideRoomSetupRoutine()
    {
        yield return StartCoroutine(SetupTeams());
        yield return StartCoroutine(SetupPlayers());

        UIManager.GetPanel<PanelQuest>().gameObject.SetActive(true);

        yield return GetLoadSavePanel().Open(PanelLoadSave.OpenMode.Load);

        // enable the scene
        yield return GetLoadSavePanel().LoadScene(_level, LoadSceneMode.Single);
        // Making the loaded level the active scene means the objects instantiated next are created
        // in it.
        SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex((int)_level));

        // activate the gameplay UI
        UIManager.GetPanel<PanelGameNotifications>().gameObject.SetActive(true);

        var sideRoomPayloadPrefab = GameManager.GSM.GetSpawnPayloadFromScene(_level);
        if (sideRoomPayloadPrefab)
        {
            _spawnPayload = Instantiate(sideRoomPayloadPrefab);
        }

        var playerInfos = PlayerManager.GetPlayerInfos();
        _spawnPayload.SetupTeamSpawns(playerInfos);
        // Players spawn with Overworld as the state type, not this room's own type.
        _spawnedPlayers = PlayerManager.SpawnPlayersOnTeams(playerInfos, _spawnPayload.teamSpawnMap, GameStateType.Overworld);

        // try to snap the camera to the player immediately
        CameraManager.SnapToTarget();

        GameEvents.AddListener<GameEventPlayerSpawned>(OnPlayerSpawned);
        GameEvents.AddListener<GameEventPlayerKilled>(OnPlayerDeath);

        // Keeps only the spawn points that are RespawnPoints and casts them, so the death handler
        // can call RespawnPlayer.
        _respawnPoints = PlayerManager.GetSpawnPoints().Where(sp => sp is RespawnPoint).Select(sp => sp as RespawnPoint).ToList();

        // setup the camera
        yield return StartCoroutine(SetupCamera());
    }

    public override IEnumerator OnEnterStateRoutine()
    {
        yield return StartCoroutine(SideRoomSetupRoutine());
        yield return GetLoadSavePanel().Hide();
        GetPausePanel().pauseAllowedLens.AddRequest(new LensHandle<bool>(this, true));
    }

    protected override IEnumerator SetupCamera()
    {
        CameraManager.FollowSinglePlayer();
        yield return StartCoroutine(base.SetupCamera());
    }

    public override void OnExitState()
    {
        base.OnExitState();

        GetPausePanel().pauseAllowedLens.RemoveRequestsWithContext(this);
        UIManager.GetPanel<PanelGameNotifications>().gameObject.SetActive(false);

        GameEvents.RemoveListener<GameEventPlayerSpawned>(OnPlayerSpawned);
        GameEvents.RemoveListener<GameEventPlayerKilled>(OnPlayerDeath);
        Trash.TakeOut();

        GameManager.ClearTeams();
        // Player infos are cached before they are cleared.
        PlayerManager.CachePlayerInfos();
        PlayerManager.ClearPlayerInfos();
    }

    protected void OnPlayerSpawned(GameEventPlayerSpawned inEvent)
    {
        CameraManager.FollowSinglePlayer();
    }

    protected void OnPlayerDeath(GameEventPlayerKilled inEvent)
    {
        var player = inEvent.GetPlayer();
        // Deaths of players this state did not spawn are ignored.
        if (_spawnedPlayers.Contains(player))
        {
            _spawnedPlayers.Remove(player);

            // Starts at infinity, so the first point always wins. For example, points 5 and 3
            // units away leave the one at 3.
            var closestRespawnDistance = float.PositiveInfinity;
            RespawnPoint closestRespawnPoint = null;

            for (int i = 0; i < _respawnPoints.Count; i++)
            {
                var distance = Vector3.Distance(_respawnPoints[i].transform.position, inEvent.GetPlayer().transform.position);
                if (distance < closestRespawnDistance)
                {
                    closestRespawnDistance = distance;
                    closestRespawnPoint = _respawnPoints[i];
                }
            }

            closestRespawnPoint.RespawnPlayer(player);

            // HACK: Parent the player back under the arena payload.
            player.transform.parent.SetParent(_spawnPayload.transform, true);

            // Removing and re-adding keeps the player tracked, now at the end of the list.
            _spawnedPlayers.Add(player);
        }
    }
}
