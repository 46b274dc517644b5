using UnityEngine;
using System.Collections.Generic;
using System;
using LinqTools;

public class ArenaSpawnPayload : EvreNix
{

    [SerializeField]
    protected SpawnPoint[] _spawnPoints = new SpawnPoint[0];

    private Dictionary<TeamID, TeamSpawn> _teamSpawnMap = new Dictionary<TeamID, TeamSpawn>();
    public Dictionary<TeamID, TeamSpawn> teamSpawnMap { get { return _teamSpawnMap; } }

    [SerializeField]
    private CameraSettingsData _camSettingsData;

    public CameraSettingsData GetDefaultCamSettings()
    {
        return _camSettingsData;
    }

    /// <summary>
    /// For team based modes; ensures player spawn transforms are properly reset and
    /// sets up which players belong to what spawn location
    /// </summary>
    /// <param name="playerInfos"></param>
    public void SetupTeamSpawns(List<PlayerInfo> playerInfos)
    {
        _teamSpawnMap.Clear();

        // Sorting by player number makes each player's index inside its team stable across calls.
        List<PlayerInfo> orderedPlayerInfos = playerInfos.OrderBy(p => p.teamID).ThenBy(p => p.playerNumber).ToList();
        List<TeamID> orderedTeamIDs = orderedPlayerInfos.Select(p => p.teamID).ToList();
        HashSet<TeamID> uniqueTeamIDs = new HashSet<TeamID>(orderedTeamIDs);
        HashSet<SpawnPoint> assignedSpawns = new HashSet<SpawnPoint>();

        foreach (TeamID teamID in uniqueTeamIDs)
        {
            int spawnCount = orderedPlayerInfos.Count(pi => pi.teamID == teamID);
            _teamSpawnMap[teamID] = new TeamSpawn();
            _teamSpawnMap[teamID].spawnPoints = new SpawnPoint[spawnCount];

            for (int i = 0; i < spawnCount; i++)
            {
                //Set the actual spawn point, no magic here.
                if(i == 0) //If the team hasn't been assigned any spawns assign the remaining available team spawn
                {
                    // First throws when all spawns are taken, so _spawnPoints needs at least as
                    // many entries as players.
                    SpawnPoint selectedSpawn = _spawnPoints.First(sp => !assignedSpawns.Contains(sp));
                    _teamSpawnMap[teamID].spawnPoints[i] = selectedSpawn;
                    assignedSpawns.Add(selectedSpawn);
                }
                else
                {
                    //If it's an unaccounted team sort by the closest distance to insure team sorting
                    //and that there are no duplicates
                    SpawnPoint prevSpawn = _teamSpawnMap[teamID].spawnPoints[i - 1];
                    SpawnPoint selectedSpawn = _spawnPoints.Where(sp => !assignedSpawns.Contains(sp))
                                                           .OrderBy(sp => Vector3.Distance(sp.transform.position, prevSpawn.transform.position))
                                                           .First();
                    _teamSpawnMap[teamID].spawnPoints[i] = selectedSpawn;
                    assignedSpawns.Add(selectedSpawn);
                }
            }
        }
    }

    public TeamSpawn GetTeamSpawner(TeamID inTeamID)
    {
        // Returns null for a team with no entry, such as one absent from the last SetupTeamSpawns
        // call.
        return teamSpawnMap.FirstOrDefault(ts => ts.Key == inTeamID).Value;
    }
}
