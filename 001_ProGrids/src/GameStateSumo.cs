/*
 * Stock-based variant of the match: each team starts with a shared score of lives, each death
 * costs its team one, and the match ends when one team alone has players left. SetupPayload sets
 * the starting score and OnPlayerDeath respawns players while their team's score is positive,
 * otherwise checking for a winner. OnUpdateState replaces the base one without calling it, so the
 * clock is hidden and only counts down.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LinqTools;

public class GameStateSumo : GameStateGameMode
{
    public override GameStateType GetAssociatedGameStateType()
    {
        return GameStateType.Sumo;
    }

    protected override IEnumerator SetupUI()
    {
        yield return StartCoroutine(base.SetupUI());

        // Replaces the Timed setting made by the base SetupUI.
        GetModePanel().SetClockVisibility(PanelGameMode.ClockVisibility.Hidden);
    }

    protected override IEnumerator SetupPayload()
    {
        yield return StartCoroutine(base.SetupPayload());

        // Set the score to biggest size * stock count.
        int biggestTeamSize = 0;
        // Example: three red players and one blue with stockCount 3 gives biggest team size 3, so
        // every team starts at 9.
        List<PlayerInfo> infos = PlayerManager.GetPlayerInfos();
        for (int i = 0; i < infos.Count; ++i)
        {
            int teamSize = infos.Count(pi => pi.teamID == infos[i].teamID);
            if (teamSize > biggestTeamSize)
            {
                biggestTeamSize = teamSize;
            }
        }

        for (int i = 0; i < _teams.Count; ++i)
        {
            // stockCount is read from the payload prefab, not the spawned instance.
            _teams[i].ChangeScore(biggestTeamSize * (GetArenaModePayloadPrefab() as SumoPayload).stockCount);
        }
    }

    public override void OnUpdateState()
    {
        // The base OnUpdateState is not called, so no overtime or time-based game over runs here.
        CheckForPause();

        if (_startedMatch)
        {
            _modeTimeRemaining -= Time.deltaTime;
            _modeTimeRemaining = Mathf.Max(0.0f, _modeTimeRemaining);

            GetModePanel().GetTimerWidget().UpdateDisplayText(Mathf.CeilToInt(_modeTimeRemaining));
        }
    }

    protected override void OnPlayerDeath(GameEventPlayerKilled inEvent)
    {
        // Respawn the player
        Player player = inEvent.GetPlayer();
        if (_spawnedPlayers.Contains(player))
        {
            _spawnedPlayers.Remove(player);
            // Once a team's score is 0 or below, each further death of its players removes them
            // without respawn while teammates play on.
            GameManager.GetTeam(player.GetInfo().teamID).ChangeScore(-1);

            if (GameManager.GetTeam(player.GetInfo().teamID).currentScore > 0)
            {
                // Unlike the base handler, the respawned player is not reparented under the
                // payload.
                TeamSpawn spawn = GetArenaModePayload().arenaSpawnPayload.GetTeamSpawner(player.GetInfo().teamID);
                spawn.RespawnPlayer(player);
                _spawnedPlayers.Add(player);
            }
            else
            {
                // Check for victory
                List<TeamID> teamsWithAlivePlayers = new List<TeamID>();
                // Collects the distinct teams still in _spawnedPlayers; with nobody left the count
                // is 0 and no winner is declared.
                for (int i = 0; i < _spawnedPlayers.Count; ++i)
                {
                    if (!teamsWithAlivePlayers.Contains(_spawnedPlayers[i].GetInfo().teamID))
                    {
                        teamsWithAlivePlayers.Add(_spawnedPlayers[i].GetInfo().teamID);
                    }
                }
                if (teamsWithAlivePlayers.Count == 1)
                {
                    // Exactly one team remains, so _spawnedPlayers[0] belongs to it; the winner
                    // goes first and other teams keep their GetTeamList order.
                    GetModePanel().gameObject.SetActive(false);
                    // Winner declared!
                    TeamID winningTeamID = _spawnedPlayers[0].GetInfo().teamID;

                    List<Team> teamList = GameManager.GetTeamList().ToList();
                    Team winningTeam = teamList.First(t => t.teamID == winningTeamID);
                    teamList.Remove(winningTeam);
                    teamList.Insert(0, winningTeam);
                    _matchResults.rankedTeams = teamList;
                    
                    // Same 0..1 scale as the base mode but from half to twice gameTime: gameTime
                    // 120 gives 60..240, so finishing after 150 seconds yields 0.5.
                    float matchValue = Mathf.InverseLerp(GetGameModePayload().gameTime / 2.0f, GetGameModePayload().gameTime * 2.0f, Time.time - _modeStartTime);
                    _matchResults.matchXP = GetMatchXP(matchValue);
                    DeregisterTeamsFromScoreboard();
                    GameSounds.PostEvent2D(GameSound.SFX_Mode_MatchFinished);

                    // Only the first remaining player's input is locked here.
                    _spawnedPlayers[0].GetInput().bottomControlLens.AddRequest(new LensHandle<bool>(this, false));
                    GameManager.GSM.PushGameState<GameStateGameOver>(new GameStateGameOverParams { matchResults = _matchResults });
                }
                else
                {
                    // The eliminated player is passed to PlayerManager.RegisterSpawnedPlayer
                    // instead of being respawned.
                    PlayerManager.RegisterSpawnedPlayer(player);
                }
            }
        }
    }

    protected override ArenaModePayload SpawnArenaModePayload()
    {
        return Instantiate(GetArenaModePayloadPrefab() as SumoPayload) as SumoPayload;
    }
}
