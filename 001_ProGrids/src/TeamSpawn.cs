/*
 * Chooses a spawn point from a team's serialized list, either the first open one or a random open
 * one, falling back to any point.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TeamSpawn
{
    public SpawnPoint[] spawnPoints;

    public SpawnPoint GetOpenSpawnPoint()
    {
        // Returns the first open point in array order, or null when all are occupied.
        for ( int i = 0; i < spawnPoints.Length; i++ )
            if ( spawnPoints[ i ].IsOpen() )
                return spawnPoints[ i ];
        return null;
    }
    
    public void RespawnPlayer( Player player )
    {
        List<SpawnPoint> openSpawns = new List<SpawnPoint>();
        openSpawns.AddRange( spawnPoints );
        // Shuffling a copy leaves the serialized order intact while spreading respawns across the
        // open points.
        openSpawns.Shuffle();
        
        // spawn from first open spawn
        for ( int i = 0; i < openSpawns.Count; i++ )
        {
            if ( openSpawns[ i ].IsOpen() )
            {
                openSpawns[ i ].RespawnPlayer( player );
                return;
            }
        }
        
        // if none open, randomly pick one and respawn there
        var randomSpawn = spawnPoints[ Random.Range( 0, spawnPoints.Length ) ];
        // Reached only when no point is open, so the player respawns at an occupied point.
        randomSpawn.RespawnPlayer( player );
    }
}
