/*
 * Spawn point above the spawner: half the prefab's Y scale plus half the mesh collider's bounds
 * height, or no collider term when there is no collider.
 */
using UnityEngine;

public class BallSpawner : ActorSpawner
{

    MeshCollider _meshCollider;

    protected override void Awake()
    {
        base.Awake();
        _meshCollider = GetComponent<MeshCollider>();
    }

    public override Vector3 GetSpawnPosition()
    {
        float ballRadius = _actorPrefab.transform.localScale.y / 2f;
        float spawnHeight = _meshCollider ? _meshCollider.bounds.extents.y : 0f;
        return transform.position + Vector3.up * (ballRadius + spawnHeight);
    }
}
