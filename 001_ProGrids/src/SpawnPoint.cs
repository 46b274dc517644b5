/*
 * Spawn point that registers itself with PlayerManager while enabled and counts as open when its
 * ActorSensor senses nothing. Spawn instantiates the prefab at the nearest ground hit below the
 * point, or at the point itself, and keeps each instance in a list exposed through GetSpawned.
 * RespawnPlayer sends a pooled RespawnBubble to carry the player here. It also registers the
 * player with the game, player, camera, notification and score managers and dispatches a spawned
 * event.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent( typeof( ActorSensor ) )]
public class SpawnPoint : EvreNix
{
    [SerializeField]
    protected MonoBehaviour _spawnPrefab;
    
    // grab ground if we stick to ground
    [SerializeField]
    private bool _stickToGround = true;
    private int _groundLayer;
    private float _stickToGroundDistance = 1f;
    /// <summary>
    /// Holds up to 10 hits; RaycastNonAlloc drops any beyond that.
    /// </summary>
    private RaycastHit[] _groundHits = new RaycastHit[ 10 ];

    protected ActorSensor _actorSensor;
    public bool IsOpen() { return _actorSensor.GetSensed().Count == 0; }
    
    protected List<MonoBehaviour> _spawned = new List<MonoBehaviour>();
    public List<MonoBehaviour> GetSpawned => _spawned;

    private void OnEnable()
    {
        if ( PlayerManager.DoesExist() )
            PlayerManager.instance.RegisterSpawnPoint( this );
    }

    private void Awake()
    {
        _actorSensor = GetComponent<ActorSensor>();
        // Ground detection only considers the Default layer.
        _groundLayer = LayerMask.GetMask("Default");
    }

    public virtual void Spawn()
    {
        // check ground below us
        int closestHit = 0;
        int numGroundHits = 0;
        if ( _stickToGround )
        {
            // The ray is 1 unit long and ignores triggers.
            numGroundHits = Physics.RaycastNonAlloc( transform.position, Vector3.down, _groundHits,
                _stickToGroundDistance, _groundLayer, QueryTriggerInteraction.Ignore );
            float closestSqrDist = Mathf.Infinity;
            // RaycastNonAlloc returns hits in no guaranteed order, so the nearest one is chosen by
            // squared distance.
            for ( int i = 0; i < numGroundHits; i++ )
            {
                float sqrDist = ( _groundHits[ i ].point - transform.position ).sqrMagnitude;
                if ( sqrDist < closestSqrDist )
                {
                    closestHit = i;
                    closestSqrDist = sqrDist;
                }
            }
        }
        
        // spawn
        MonoBehaviour context = Instantiate( _spawnPrefab );
        // With no hits, or with _stickToGround off, numGroundHits stays 0 and the prefab is placed
        // at the spawn point itself.
        context.GetComponent<Transform>().position = numGroundHits > 0 
            ? _groundHits[ closestHit ].point
            : this.transform.position;
        _spawned.Add( context );
    }

    public void RespawnPlayer( Player player )
    {
        RespawnBubble bubble = Tweakables.Common.respawnBubblePrefab
            .Spawn( ObjectPool.instance.transform).GetComponent<RespawnBubble>();
        // The bubble flies the player here over time; the registrations below happen immediately,
        // not on arrival.
        bubble.RespawnPlayer( player, this );
        
        GameManager.RegisterActor( player );
        PlayerManager.RegisterSpawnedPlayer( player );
        CameraManager.RegisterFollowActor( player,
            player.GetInfo().IsHuman() ? Tweakables.AI.humanCameraWeightMod : Tweakables.AI.aiCameraWeightMod );
        UIManager.GetPanel<PanelGameNotifications>().RegisterPlayer( player );
        ScoreManager.RegisterPlayer( player );

        GameEvents.Dispatch(GameEventPlayerSpawned.Create(player));
    }
    
    private void OnDisable()
    {
        if ( PlayerManager.DoesExist() )
            PlayerManager.instance.DeregisterSpawnPoint( this );
    }

    private void OnDrawGizmos()
    {
        // Drawing in local space makes the box and the ground line follow the point's position,
        // rotation and scale.
        Gizmos.matrix = this.transform.localToWorldMatrix;
        var box = collider as BoxCollider;
        if ( box )
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireCube( box.center, box.size );
            Gizmos.color = Gizmos.color.SetA(0.1f);
            Gizmos.DrawCube( box.center, box.size );
        }

        if ( _stickToGround )
        {
            Gizmos.color = Color.cyan;
            // Matches the length of the ground ray used in Spawn.
            Gizmos.DrawLine( Vector3.zero, Vector3.zero - Vector3.up * _stickToGroundDistance );
        }
    }
}
