/*
 * Spawns one actor from a prefab under the object pool's transform, raised above the spawner by a
 * height offset, then plays a smoke effect and sound and invokes OnSpawn. Awake subscribes to
 * actor-killed events so a killed actor can be replaced when respawn is enabled. The spawner can
 * also be moved, and it reports itself unmovable after a Move until the next FixedUpdate clears
 * the flag.
 */
using UnityEngine;

public class ActorSpawner : GenericSpawner,IMovable {

    [SerializeField]
    protected Actor _actorPrefab;
    [SerializeField]
    private float _heightOffset;
    [SerializeField]
    protected float _relativeCameraWeight = 4f;

    [SerializeField]
    private bool _respawnOnActorDestroyed;


    protected Actor _spawnedActor;

    public System.Action<ActorSpawner, Actor> OnSpawn = (ActorSpawner a, Actor b) => { };

 
    
    protected virtual void Awake() {
        GameEvents.AddListener<GameEventActorKilled>(OnActorDestroyed);
    }

    public override void Spawn() {
        SpawnActor();
    }

    public virtual Vector3 GetSpawnPosition() {
        return transform.position + Vector3.up * _heightOffset;
    }

    public virtual Actor SpawnActor() {
        // Only the latest actor is kept, so a second call replaces the reference and respawn and
        // Cleanup then act on the newest actor.
        _spawnedActor = _actorPrefab.Spawn(ObjectPool.instance.transform);
        _spawnedActor.transform.position = GetSpawnPosition();
        // A weight of zero or less skips camera registration.
        if(_relativeCameraWeight > 0f) {
            CameraManager.RegisterFollowActor(_spawnedActor, _relativeCameraWeight);
        }
        Tweakables.VFX.genericExplosion.Spawn(ObjectPool.instance.transform, GetSpawnPosition() + Vector3.up * 0.4f);
        GameSounds.PostEvent(GameSound.SFX_Misc_SmokePoof, gameObject);
        OnSpawn.Invoke(this, _spawnedActor);
        return _spawnedActor;
    }

    

    protected void OnActorDestroyed(GameEventActorKilled inEvent) {
        // The reference check keeps kills of other actors from causing a respawn.
        if(_respawnOnActorDestroyed && inEvent.GetActor() == _spawnedActor) {
            SpawnActor();
        }
    }

    bool _movedThisFrame;
    void FixedUpdate() {
        _movedThisFrame = false;
    }

    public bool IsNull() {
        // Unity's overloaded == makes this true for a destroyed component as well as an inactive
        // object.
        return this == null || !gameObject.activeInHierarchy;
    }

    public bool CanBeMoved() {
        return !_movedThisFrame;
    }

    public void Move(Vector3 offset) {
        transform.position += offset;
        _movedThisFrame = true;
    }

    public Transform GetTransform() {
        return transform;
    }


    public override void Cleanup() {
        if (_spawnedActor && _spawnedActor.gameObject.activeSelf) {
            _spawnedActor.Recycle();
        }
    }

    void OnDestroy() {
        // The check keeps removal from touching GameEvents once that singleton no longer exists.
        if (Singleton<GameEvents>.DoesExist()) {
            GameEvents.RemoveListener<GameEventActorKilled>(OnActorDestroyed);
        }
    }
}
