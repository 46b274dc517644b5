/*
 * Base spawner that calls Spawn on each spawn point in list order; Cleanup does nothing here.
 */
using System.Collections.Generic;
using UnityEngine;
using LinqTools;


public class GenericSpawner : EvreNix {
    [SerializeField]
    protected List<SpawnPoint> _spawnPoints = new List<SpawnPoint>();

    void Start() {
        // An empty inspector list is filled from child SpawnPoint components at Start.
        if (_spawnPoints.Count < 1) {
            _spawnPoints = GetComponentsInChildren<SpawnPoint>().ToList();
        }
    }

    public virtual void Spawn() {
        for(int i = 0; i < _spawnPoints.Count; i++) {
            _spawnPoints[i].Spawn();
        }
    }

    public virtual void Cleanup() {

    }


}
