/*
 * Scores a basket when a BallPhysics body enters the hoop trigger while moving downward. Every
 * spawned human player has the basket stat updated, those within _maxRewardDistance also receive
 * coins, and a short fireworks coroutine plays. A cooldown timestamp drops trigger entries that
 * arrive too soon after the previous one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BasketballHoop : EvreNix
{
    private float _lastBasketTime;
    [SerializeField]
    private int _rewardCoins = 3;
    [SerializeField]
    private float _maxRewardDistance = 15f;
    [SerializeField]
    private float _basketCooldownTime = 0.15f;

    [SerializeField]
    private int _numFireworks = 3;
    [SerializeField]
    private float _fireworkRange = 1f;
    [SerializeField]
    private float _fireworkIntervalTime = 0.25f;
    
    //*******************************************************************************
    // BASKET
    //*******************************************************************************
    
    private void OnTriggerEnter( Collider other )
    {
        // Any entry within _basketCooldownTime of the previous one is ignored, so several entries
        // in quick succession cannot each score.
        if ( Time.time < _lastBasketTime + _basketCooldownTime )
            return;
        
        BallPhysics ball = other.attachedRigidbody.GetComponent<BallPhysics>();
        if ( ball )
        {
            //verify that ball enters ontop of hoop
            var angle = Vector3.Dot( ball.rigidbody.velocity.normalized, -transform.up );
            if ( angle > 0.1f )
            {
                var players = PlayerManager.GetSpawnedPlayers();
                for ( int i = 0; i < players.Count; i++ )
                {
                    if ( players[ i ].GetInfo().IsHuman() )
                    {
                        players[ i ].GetInfo().UpdateStat( GameStats.BasketballInHoop );
                        // The stat is counted for every human, but coins go only to those near the
                        // hoop.
                        if ( Vector3.Distance( players[ i ].GetPhysics().transform.position, transform.position )
                            < _maxRewardDistance )
                            players[ i ].ChangeHatCoinsSlow( _rewardCoins );
                    }
                }

                StartCoroutine( FireworksRoutine() );
            }
            
        }
        // Set after every entry, scored or not, so even a rejected entry restarts the cooldown.
        _lastBasketTime = Time.time;
    }
    
    private IEnumerator FireworksRoutine()
    {
        for ( int i = 0; i < _numFireworks; i++ )
        {
            var spawnPos = transform.position + Random.insideUnitSphere * _fireworkRange;
            Tweakables.VFX.fireworks.Random().Spawn( ObjectPool.instance.transform, spawnPos );
            
            var startTime = Time.time;
            while ( Time.time < startTime + _fireworkIntervalTime )
                yield return null;
        }
    }
}
