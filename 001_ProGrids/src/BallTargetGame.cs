/*
 * Treats a set of BallTargets as one game. While enabled it subscribes to each target's break
 * callback and counts the breaks. Once every target is broken it starts a fireworks sequence,
 * which ends by paying coins to the ball's last dash hitter. If auto restart is set, a timed
 * Restart then reactivates the targets and zeroes the count.
 */
using System.Collections;
using UnityEngine;

public class BallTargetGame : EvreNix
{
    [SerializeField]
    private BallTarget[] _ballTargets;
    [SerializeField]
    private bool _autoRestart;
    [SerializeField]
    private int _hatCoins = 5;

    [SerializeField]
    private float _restartWaitTime = 4f;
    
    [SerializeField]
    private int _numFireworks = 3;
    [SerializeField]
    private float _fireworkRange = 1f;
    [SerializeField]
    private float _fireworkIntervalTime = 0.4f;

    /// <summary>
    /// Breaks since the last Restart, compared against the target count to detect a win.
    /// </summary>
    private int _numHit;
    
    //*******************************************************************************
    // GENERAL
    //*******************************************************************************

    private void OnEnable()
    {
        for ( int i = 0; i < _ballTargets.Length; i++ )
            _ballTargets[ i ].BreakTargetCallback += OnBreakTarget;
    }

    protected virtual void OnBreakTarget( Ball ball )
    {
        // Equality rather than >= makes the win fire once; with 3 targets it triggers on the third
        // break and not again until Restart.
        if ( ++_numHit == _ballTargets.Length )
            WinGame( ball );
    }

    private void WinGame( Ball ball )
    {
        // The hitter is captured at the winning break and passed into the coroutine, so the reward
        // goes to that player after the fireworks finish.
        var lastHitter = ball.GetComponent<BallPhysics>().lastDashHitter;
        StartCoroutine( FireworksRoutine( lastHitter ) );
        if ( _autoRestart )
            StartCoroutine( RestartGameRoutine() );
    }
    
    private IEnumerator FireworksRoutine( Player lastHitter )
    {
        for ( int i = 0; i < _numFireworks; i++ )
        {
            var spawnPos = transform.position + Random.insideUnitSphere * _fireworkRange;
            Tweakables.VFX.fireworks.Random().Spawn( ObjectPool.instance.transform, spawnPos );
            
            var startTime = Time.time;
            // Polls Time.time every frame; with 3 fireworks spaced 0.4 s apart the sequence runs
            // about 1.2 s before coins are handed out.
            while ( Time.time < startTime + _fireworkIntervalTime )
                yield return null;
        }

        // give coins to the last player who hit the ball
        if ( _hatCoins > 0 && lastHitter )
        {
            lastHitter.ChangeHatCoinsFast( _hatCoins );
        }
    }
    
    //*******************************************************************************
    // RESTART
    //*******************************************************************************
    
    public void Restart()
    {
        for ( int i = 0; i < _ballTargets.Length; i++ )
            _ballTargets[ i ].gameObject.SetActive( true );
        // The count must be zeroed along with the reactivation, or the next win check would never
        // match.
        _numHit = 0;
    }

    private IEnumerator RestartGameRoutine()
    {
        var startTime = Time.time;
        while ( Time.time < startTime + _restartWaitTime )
            yield return null;
        Restart();
    }

    private void OnDisable()
    {
        // Mirrors OnEnable, so a disabled game stops receiving breaks and re-enabling does not
        // stack duplicate handlers.
        for ( int i = 0; i < _ballTargets.Length; i++ )
            _ballTargets[ i ].BreakTargetCallback -= OnBreakTarget;
    }
}
